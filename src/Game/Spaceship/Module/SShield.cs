/*
 * Recharges its entity's shield during play: while the shield is not full, every delay of in-game
 * time calls Heal and plays a sound.
 */
using Assets.Scripts.Data;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Module
{

	public class SShield : SModuleBase
	{
		[SerializeField]
		private float delay = 1.0f;

		protected Countdown countdown;

		protected override void Awake()
		{
			base.Awake();

			countdown = new Countdown(delay);
		}


		void Update()
		{
			if(!gameManager.IsPlayingPhase)
			{
				return;
			}

			if(entity.HasMaxShield)
			{
				// The countdown is held at a full delay while the shield is full, so recharging
				// after damage waits the whole delay.
				if(countdown.TimeLeft != delay)
				{
					countdown.Reset();
				}

				return;
			}

			if(countdown.Update(gameManager.IngameDeltaTime))
			{
				entity.Heal();
				countdown.Reset(delay);
				sfxManager.PlayShieldRecharges(Faction);
			}
		}
	}
}
