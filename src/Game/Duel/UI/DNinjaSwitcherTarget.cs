/*
 * Marks whether a switcher target is highlighted by changing only the alpha of its sprite: fully
 * opaque when Selected, notSelectedAlpha otherwise.
 */
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.UI
{
    public class DNinjaSwitcherTarget : MonoBehaviourBase
    {
        [SerializeField]
        private float notSelectedAlpha = 0.5f;

        private SpriteRenderer spriteRenderer;
        private bool _selected;

        void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        void Start()
        {
            // Applies the unselected alpha at start, because _selected begins false and the setter
            // skips values that have not changed.
            UpdateColor();
        }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected == value)
                {
                    return;
                }

                _selected = value;
                UpdateColor();
            }
        }

        void UpdateColor()
        {
            spriteRenderer.color = spriteRenderer.color.ChangeAlpha(Selected ? 1 : notSelectedAlpha);
        }
    }
}
