/*
 * Gives the duel one place to trigger its sound effects. Each public method passes one
 * inspector-assigned clip, together with its volume, to the inherited PlaySound, so callers name a
 * game event instead of holding clips themselves.
 */
using Assets.Scripts.Audio;
using UnityEngine;

namespace Assets.Scripts.Game.Duel
{
	public class DSfxManager:SfxManagerBase<DSfxManager>
	{
		/// <summary>
		/// Clips are assigned in the Unity inspector, one per game event, and each is read only by
		/// its matching Play method below.
		/// </summary>
		[SerializeField]
		AudioClipWithVolume meleeAttack;
		[SerializeField]
		AudioClipWithVolume counterAttack;
		[SerializeField]
		AudioClipWithVolume rangedAttack;
		[SerializeField]
		AudioClipWithVolume ninjaJumpAwayPrompt;
		[SerializeField]
		AudioClipWithVolume playerMovementPrompt;
		[SerializeField]
		AudioClipWithVolume tokenDies;
		[SerializeField]
		AudioClipWithVolume gameOver;

		public void PlayMeleeAttack()
		{
			PlaySound(meleeAttack);
		}

		public void PlayCounterAttack()
		{
			PlaySound(counterAttack);
		}

		public void PlayRangedAttack()
		{
			PlaySound(rangedAttack);
		}

		public void PlayNinjaJumpAwayPrompt()
		{
			PlaySound(ninjaJumpAwayPrompt);
		}

		public void PlayPlayerMovementPrompt()
		{
			PlaySound(playerMovementPrompt);
		}

		public void PlayTokenDies()
		{
			PlaySound(tokenDies);
		}

		public void PlayGameOver()
		{
			PlaySound(gameOver);
		}
	}
}
