/*
 * Holds tuning values for the spaceship game as a singleton, each set in the inspector and exposed
 * through a read-only property. SUnassignedSpaceshipPart reads the two connection colors; the
 * other values are passed out through their properties unchanged.
 */
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship
{
    public class SConstants: SingletonMonoBehaviour<SConstants>
    {
        /// <summary>
        /// This is the line color when a part touches exactly one spaceship; colorIncorrect is used
        /// for any larger count.
        /// </summary>
        [SerializeField]
        private Color colorCorrect = Color.green;
        [SerializeField]
        private Color colorIncorrect = Color.red;
        [SerializeField]
        private float representationShieldExtraY = 0.5f;
        [SerializeField]
        private float representationShieldExtraScale = 0.15f;
        [SerializeField]
        private float representationShieldAppearTime = 0.5f;
        [SerializeField]
        private Gradient representationShieldColorGradient;
        [SerializeField]
        private float representationShieldAlpha = 0.3f;
        /// <summary>
        /// Player and enemy invincibility after a hit have separate values; nothing in this class
        /// changes any of these fields at runtime.
        /// </summary>
        [SerializeField]
        private float playerInvincibilityAfterHit = 1f;
        [SerializeField]
        private float enemyInvincibilityAfterHit = 0.5f;
        [SerializeField]
        private float invincibilityFlickeringFrequency = 0.1f;
        
        public Color ColorCorrect { get { return colorCorrect; } }
        
        public Color ColorIncorrect { get { return colorIncorrect; } }

        public float RepresentationShieldExtraY { get { return representationShieldExtraY; } }

        public float RepresentationShieldExtraScale { get { return representationShieldExtraScale; } }

        public float RepresentationShieldAppearTime { get { return representationShieldAppearTime; } }

        public Gradient RepresentationShieldColorGradient { get { return representationShieldColorGradient; } }

        public float RepresentationShieldAlpha { get { return representationShieldAlpha; } }

        public float PlayerInvincibilityAfterHit { get { return playerInvincibilityAfterHit; } }

        public float EnemyInvincibilityAfterHit { get { return enemyInvincibilityAfterHit; } }
        
        public float InvincibilityFlickeringFrequency { get { return invincibilityFlickeringFrequency; } }
    }
}
