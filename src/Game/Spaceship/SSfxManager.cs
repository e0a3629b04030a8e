/*
 * Picks sound clips by faction and hands them to the base class for playback. Projectile, hit and
 * destruction sounds are arrays indexed by projectile or entity size. Laser firing instead uses
 * two dedicated audio sources. Callers flag the laser each frame it fires, and LateUpdate enables
 * each source only for frames where its flag was set, then clears the flags.
 */
using Assets.Scripts.Audio;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship
{
	public class SSfxManager : SfxManagerBase<SSfxManager>
	{
		[SerializeField] private AudioClipWithVolume[] projectileFiredEnemy;
		[SerializeField] private AudioClipWithVolume[] projectileFiredPlayer;

		[SerializeField] private AudioClipWithVolume laserFiringEnemy;
		[SerializeField] private AudioClipWithVolume laserFiringPlayer;

		[SerializeField] private AudioClipWithVolume shieldRechargesEnemy;
		[SerializeField] private AudioClipWithVolume shieldRechargesPlayer;
		
		[SerializeField] private AudioClipWithVolume repairerRepairsPlayer;

		[SerializeField] private AudioClipWithVolume[] hitEnemy;
		[SerializeField] private AudioClipWithVolume[] hitPlayer;

		[SerializeField] private AudioClipWithVolume[] destroyedEnemy;
		[SerializeField] private AudioClipWithVolume[] destroyedPlayer;

		private AudioSource audioSourceLaserFiringEnemy;
		private AudioSource audioSourceLaserFiringPlayer;

		/// <summary>
		/// Set by PlayLaserFiring and consumed in LateUpdate, so a laser must be reported every
		/// frame to keep sounding.
		/// </summary>
		private bool laserEnemyThisFrame;
		private bool laserPlayerThisFrame;

		protected override void Awake()
		{
			base.Awake();

			audioSourceLaserFiringEnemy = CreateAudioSource(laserFiringEnemy);
			audioSourceLaserFiringPlayer = CreateAudioSource(laserFiringPlayer);
		}

		private void LateUpdate()
		{
			// A call that arrives after this LateUpdate in the same frame takes effect on the next
			// one.
			audioSourceLaserFiringEnemy.enabled = laserEnemyThisFrame;
			audioSourceLaserFiringPlayer.enabled = laserPlayerThisFrame;

			laserEnemyThisFrame = false;
			laserPlayerThisFrame = false;
		}

		public void PlayProjectileFired(SEntityFaction faction, int projectileIndex)
		{
			PlaySound(faction, projectileFiredPlayer, projectileFiredEnemy, projectileIndex);
		}

		public void PlayLaserFiring(SEntityFaction faction)
		{
			if (faction == SEntityFaction.Player)
			{
				laserPlayerThisFrame = true;
			}
			else
			{
				laserEnemyThisFrame = true;
			}
		}

		public void PlayShieldRecharges(SEntityFaction faction)
		{
			PlaySound(faction, shieldRechargesPlayer, shieldRechargesEnemy);
		}
		
		public void PlayRepairerRepairs(SEntityFaction faction)
		{
			PlaySound(repairerRepairsPlayer);
		}

		public void PlayEntityHit(SEntityFaction faction, int entitySizeIndex)
		{
			PlaySound(faction, hitPlayer, hitEnemy, entitySizeIndex);
		}

		public void PlayEntityDestroyed(SEntityFaction faction, int entitySizeIndex)
		{
			PlaySound(faction, destroyedPlayer, destroyedEnemy, entitySizeIndex);
		}
		
		public void PlaySound(SEntityFaction faction, AudioClipWithVolume player, AudioClipWithVolume enemy)
		{
			PlaySound(GetElementByFaction(faction, player, enemy));
		}

		public void PlaySound(SEntityFaction faction, AudioClipWithVolume[] player, AudioClipWithVolume[] enemy, int index)
		{
			// The index must be valid for the chosen array, or the lookup throws.
			PlaySound(GetElementByFaction(faction, player, enemy)[index]);
		}

		public T GetElementByFaction<T>(SEntityFaction faction, T player, T enemy)
		{
			switch (faction)
			{
				case SEntityFaction.Player:
					return player;
				case SEntityFaction.Enemy:
					return enemy;
				default:
					// Any faction other than Player and Enemy throws, naming the faction.
					throw new System.NotImplementedException(faction.ToString());
			}
		}
	}
}
