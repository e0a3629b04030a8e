/*
 * Keeps a shared overlay object visible while the activation count is above zero, so several
 * callers can each add and remove a request independently.
 */
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Gui
{
    public class Overlay : SingletonMonoBehaviour<Overlay>
    {
        [SerializeField]
        private GameObject overlay;

        private int _activations;

        public int Activations
        {
            get { return _activations; }
            set
            {
                // Unchanged values return early, so the object is only toggled when the count
                // actually changes.
                if (_activations == value)
                    return;

                _activations = value;

                if (overlay != null)
                    overlay.SetActive(_activations > 0);
            }
        }

        // Use this for initialization
        private void Awake()
        {
            // Starts hidden unless some caller already raised the count before Awake ran.
            if (_activations <= 0)
                overlay.SetActive(false);
        }
    }
}
