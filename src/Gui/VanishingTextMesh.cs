/*
 * Shows a text that stays fully visible for a while, fades out linearly, and then destroys its own
 * game object. Init sets the text, the colour and both durations. Because Init uses the TextMesh
 * found in Awake, it must be called after Awake has run.
 */
using UnityEngine;

namespace Assets.Scripts.Gui
{
    public class VanishingTextMesh : MonoBehaviour
    {
        private TextMesh textMesh;
        private float timeLeft;
        private float vanishStartTime;
        private float startAlpha;

        private float Alpha
        {
            get { return textMesh.color.a; }

            set
            {
                Color c = textMesh.color;
                c.a = value;
                textMesh.color = c;
            }
        }

        public void Init(string text, Color color, float timeTillVanish, float vanishTime)
        {
            textMesh.text = text;
            textMesh.color = color;
            // The remaining time covers both phases. For example, with timeTillVanish 2 and
            // vanishTime 1, timeLeft starts at 3 and fading begins once it drops below 1.
            timeLeft = timeTillVanish + vanishTime;
            vanishStartTime = vanishTime;
            // The alpha of the passed colour becomes the ceiling that the fade scales down from.
            startAlpha = Alpha;
        }

        private void Awake()
        {
            textMesh = GetComponent<TextMesh>();
        }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            timeLeft -= Time.smoothDeltaTime;

            if (timeLeft < 0f)
            {
                Destroy(gameObject);
            }
            else if (timeLeft < vanishStartTime)
            {
                // For example, with vanishTime 1 and timeLeft 0.5, alpha becomes half of
                // startAlpha.
                Alpha = timeLeft / vanishStartTime * startAlpha;
            }
        }
    }
}
