/*
 * Base for modules that act on a fixed beat: during play the countdown runs on in-game time, and
 * each time it expires Pulse is called and the countdown restarts at delay.
 */
using Assets.Scripts.Data;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Module
{

	public abstract class SPulseModuleBase : SModuleBase
	{
		[SerializeField]
		private BetweenFloat initialDelay = new BetweenFloat();


		[SerializeField]
		private float delay = 1.0f;

		protected Countdown countdown;


		protected override void Awake()
		{
			base.Awake();

			// Only the first wait adds the random initial delay, so modules start out of step.
			countdown = new Countdown(delay + initialDelay.Random);
		}


		protected virtual void Update()
		{
			if(!gameManager.IsPlayingPhase)
			{
				return;
			}

			if(countdown.Update(gameManager.IngameDeltaTime))
			{
				Pulse();
				countdown.Reset(delay);
			}
		}


		protected abstract void Pulse();
	}
}
