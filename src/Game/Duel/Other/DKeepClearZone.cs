/*
 * Tracks whether tokens of players other than the ignored one stand inside a 2D trigger area.
 * Trigger enter and exit change a count, and the count sets a boolean. Only a change of that
 * boolean redraws the renderer and raises the event. While enabled, the zone is registered with
 * the game manager, which can then check all active zones.
 */
using System;
using UnityEngine;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Game.Duel.Player;

namespace Assets.Scripts.Game.Duel.Other
{
	/// <summary>
	/// Knows whether tokens are inside of it.
	/// </summary>
	public class DKeepClearZone:MonoBehaviourBase
	{
 		[SerializeField]
		DPlayer ignorePlayer;

		public event Action<DKeepClearZone> EventHasTokensInsideChanged;

		int _tokensInside;
		bool _hasTokensInside;

		DGameManager gameManager;

		void Awake()
		{
			gameManager = DGameManager.Instance;
			RefreshRenderer();
		}

		void OnEnable ()
		{
			gameManager.AddKeepClearZone(this);
		}

		void OnDisable()
		{
			gameManager.RemoveKeepClearZone(this);
		}

		/// <summary>
		/// With no inspector value, the ignored player falls back to the owner of a token above
		/// this zone in the hierarchy, so a zone carried by a token does not count that player's
		/// tokens.
		/// </summary>
		void Start()
		{
			if (ignorePlayer == null)
			{
				var parentToken = GetComponentInParent<DPlayerToken>();

				if (parentToken != null)
				{
					ignorePlayer = parentToken.Player;
				}
			}
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			if (IsRelevantToken(other))
			{
				TokensInside++;
			}
		}

		void OnTriggerExit2D(Collider2D other)
		{
			if (IsRelevantToken(other))
			{
				TokensInside--;
			}
		}

		bool IsRelevantToken(Collider2D other)
		{
			var token = other.GetComponent<DPlayerToken>();
			return token != null && token.Player != ignorePlayer;
		}

		int TokensInside
		{
			get { return _tokensInside; }

			set
			{
				if (_tokensInside != value)
				{
					_tokensInside = value;
					// Example: going from 1 to 0 turns HasTokensInside false, while going from 1
					// to 2 leaves it true and raises nothing.
					HasTokensInside = _tokensInside > 0;
				}
			}
		}

		public bool HasTokensInside
		{
			get { return _hasTokensInside; }

			set
			{
				if (_hasTokensInside != value)
				{
					_hasTokensInside = value;
					RefreshRenderer();

					if (EventHasTokensInsideChanged != null)
					{
						EventHasTokensInsideChanged(this);
					}
				}
			}
		}

		/// <summary>
		/// Awake calls this as well, so the renderer matches the initial false state before any
		/// trigger arrives.
		/// </summary>
		void RefreshRenderer()
		{
			renderer.enabled = HasTokensInside;
		}
	}
}
