/*
 * Manages a player's start field. Init sizes the coloured quad and builds an acceptance rectangle
 * measured from the field's centre. IsTokenCompletelyInsideZone tests world points against that
 * rectangle. Colored switches the quad between the player's lighter colour and a grey. Init must
 * run before Colored is set to true, because the setter reads the player.
 */
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.FingerFlicking
{
    public class FPlayerStartField : MonoBehaviourBase
    {
        [SerializeField]
        private Renderer coloredRenderer;
        [SerializeField]
        private Color greyedOutColor = Color.grey;

        private FGameManager gameManager;
        private FPlayer player;

        /// <summary>
        /// Held in field-local coordinates and narrowed by one token radius on a single side; its
        /// height is the full field height.
        /// </summary>
        private Rect acceptanceRect;

        public Vector2 Size { get; private set; }

        private bool _colored;
        public bool Colored
        {
            get { return _colored; }
            set
            {
                if (_colored == value)
                    return;

                _colored = value;
                coloredRenderer.material.color = _colored ? player.LighterColor : greyedOutColor;
            }
        }

        public void Init(FPlayer player, Vector2 size)
        {
            this.player = player;
            Size = size;
            coloredRenderer.transform.localScale = new Vector3(size.x, size.y, 1);

            gameManager = FGameManager.Instance;
            var deltaX = gameManager.PlayerTokenRadius;

            // Example with size.x 4 and radius 0.5: for Index 1 the rectangle spans x -1.5 to 2,
            // and for any other index it spans -2 to 1.5.
            var rectX = player.Index == 1 ? deltaX : 0;
            var rectWidth = size.x - deltaX;
            var rectHeight = size.y;
            acceptanceRect = new Rect(-size.x / 2 + rectX, -rectHeight / 2, rectWidth, rectHeight);
        }

        public bool IsTokenCompletelyInsideZone(Vector2 worldPosition)
        {
            // Only the field's translation is removed, so its rotation and scale are not applied
            // to the point.
            var position = worldPosition - new Vector2(transform.position.x, transform.position.y);
            return acceptanceRect.Contains(position);
        }
    }
}
