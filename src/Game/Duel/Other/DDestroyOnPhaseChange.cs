/*
 * Destroys its own game object as soon as the duel's game manager enters the phase chosen in the
 * inspector; it listens to the manager's phase-change event from Awake until OnDestroy.
 */
using DG.Tweening;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Other
{
	public class DDestroyOnPhaseChange:MonoBehaviourBase
	{
		[SerializeField]
		DGameManager.Phase phase;

		DGameManager gameManager;

		void Awake()
		{
			gameManager = DGameManager.Instance;
			gameManager.EventPhaseChanged += OnPhaseChanged;
		}

		void OnDestroy()
		{
			gameManager.EventPhaseChanged -= OnPhaseChanged;
		}

		void OnPhaseChanged()
		{
			if (gameManager.CurrentPhase == phase)
			{
				Destroy(gameObject);
			}
		}
	}
}
