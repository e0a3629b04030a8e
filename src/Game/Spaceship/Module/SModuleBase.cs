/*
 * Shared base for ship modules: Awake caches the sound and game manager singletons and the SEntity
 * on the same object, whose faction Faction returns.
 */
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Module {

	public class SModuleBase : MonoBehaviourBase
	{
		protected SSfxManager sfxManager;
		protected SGameManager gameManager;
		protected SEntity entity;

		protected SEntityFaction Faction
		{
			get { return entity.Faction; }
		}


		protected virtual void Awake()
		{
			sfxManager = SSfxManager.Instance;
			gameManager = SGameManager.Instance;
			entity = GetComponent<SEntity>();
		}
	}
}
