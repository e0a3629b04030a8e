/*
 * Fades every renderer under this object from the alpha it had at StartVanishing down to zero over
 * VanishTime seconds, then destroys the object if DestroyAfterwards is set. Renderers and start
 * alphas are captured only at StartVanishing, so renderers added later are not faded.
 */
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Marker
{
    /// <summary>
    /// Fades the object's renderers out over VanishTime, then destroys the object if told so.
    /// </summary>
    public class Vanish : MonoBehaviourBase
    {
        private Renderer[] renderers;
        private float[] startAlphas;
        private float timePassed;
        private bool vanishing;

        public float VanishTime { get; set; }

        public bool DestroyAfterwards { get; set; }

        public void StartVanishing()
        {
            renderers = GetComponentsInChildren<Renderer>();
            startAlphas = new float[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                // In Unity, reading Renderer.material gives the renderer its own material
                // instance, so the fade does not touch shared materials.
                startAlphas[i] = renderers[i].material.color.a;
            }
            timePassed = 0;
            vanishing = true;
        }

        private void Update()
        {
            if (!vanishing)
            {
                return;
            }
            timePassed += Time.deltaTime;
            // With VanishTime 2, after 0.5 seconds remaining is 0.75, so a start alpha of 0.8
            // becomes 0.6. A VanishTime of zero or less fades out and finishes in the first frame.
            float remaining = VanishTime > 0 ? Mathf.Clamp01(1 - timePassed / VanishTime) : 0;
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] != null)
                {
                    renderers[i].material.color = renderers[i].material.color.ChangeAlpha(startAlphas[i] * remaining);
                }
            }
            if (remaining <= 0)
            {
                vanishing = false;
                if (DestroyAfterwards)
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}
