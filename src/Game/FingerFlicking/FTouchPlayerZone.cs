/*
 * Lets a touch player spawn virtual tokens in their start zone and tracks the one token currently
 * in it. A tap places a new token, clamped into the inset start rectangle, using the next unused
 * ID through FTouchVirtualMarkerSimulator. The new token then reports back via TokenAdded. The
 * zone wall ignores that token until the feeler trigger sees it leave; collisions are then
 * restored and the zone is freed. A flicked token that slows down before leaving is made to
 * vanish. Initialize must run before any tap.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using TouchScript.Gestures;
using UnityEngine;

namespace Assets.Scripts.Game.FingerFlicking
{
    public class FTouchPlayerZone : MonoBehaviourBase
    {
        [SerializeField]
        private float stagnantTokenMinVelocity = 1f;
        [SerializeField]
        private float stagnantTokenPushSpeed = 5f;
        [SerializeField]
        private Vector2 borderWidth;
        [SerializeField]
        private float offsetX;
        [SerializeField]
        private Collider2D zoneWallCollider2D;
        [SerializeField]
        TriggerContainer2D zoneFeelerTriggerContainer;

        private FTouchVirtualMarkerSimulator touchVirtualMarkerSimulator;
        private FGameManager gameManager;
        private Camera mainCamera;

        /// <summary>
        /// Token IDs not yet spawned; each successful tap consumes the first one, and no more
        /// tokens appear once the list is empty.
        /// </summary>
        private List<int> idsLeft;
        private TapGesture tapGesture;
        public FPlayer Player { get; private set; }
        private Rect tokenStartRect;

        private FTouchTokenPhysical currentToken;
        private Vector2 inwardDirection;

        private void Awake()
        {
            mainCamera = Camera.main;
            gameManager = FGameManager.Instance;
            tapGesture = GetComponent<TapGesture>();
            tapGesture.Tapped += TapGestureOnTapped;
            zoneFeelerTriggerContainer.EventTriggerExit += OnZoneFeelerTriggerExit;
            inwardDirection = new Vector2(-Mathf.Sign(transform.position.x), 0);
        }

        private void OnDestroy() 
        {
            tapGesture.Tapped -= TapGestureOnTapped;
            zoneFeelerTriggerContainer.EventTriggerExit -= OnZoneFeelerTriggerExit;
        }

        public void FixedUpdate()
        {
            if (currentToken != null && currentToken.Flicked)
            {
                // A flicked token that has slowed to the minimum velocity or below while still in
                // the zone is removed, so the zone does not stay blocked.
                if (currentToken.rigidbody2D.velocity.magnitude <= stagnantTokenMinVelocity)
                {
                    currentToken.Vanish();
                    FreeZoneFromToken();
                }
            }
        }

        public void Initialize(FTouchVirtualMarkerSimulator touchVirtualMarkerSimulator, FPlayer player)
        {
            this.touchVirtualMarkerSimulator = touchVirtualMarkerSimulator;
            Player = player;
            idsLeft = player.TokenIds.ToList();

            var startFieldSize = player.StartField.Size;
            transform.localScale = new Vector3(startFieldSize.x, startFieldSize.y, 1);
            // Shifts the parent along its x axis by -offsetX on the positive-x side and by
            // +offsetX on the negative-x side.
            transform.parent.Translate(Mathf.Sign(transform.position.x) * -offsetX, 0, 0);

            var width = startFieldSize.x - borderWidth.x * 2;
            var height = startFieldSize.y - borderWidth.y * 2;
            // Built from the world position after the shift and inset by borderWidth on every
            // side: a 4 by 6 field with a border of (0.5, 0.5) gives a 3 by 5 rectangle centred on
            // the zone.
            tokenStartRect = new Rect(transform.position.x - width/2, transform.position.y - height/2, width, height);
        }

        private void TapGestureOnTapped(object sender, System.EventArgs eventArgs)
        {
            if (!Player.CanAddToken)
                return;

            if (idsLeft.Count == 0)
                return;

            // Relies on the phase order: before Playing, a player who has finished preparing gets
            // no further tokens.
            if (gameManager.CurrentPhase < FGameManager.Phase.Playing && Player.PreparationsComplete)
                return;

            // Only one token may occupy the zone at a time.
            if (currentToken != null)
                return;

            var worldTapPosition = mainCamera.ScreenToWorldPoint(tapGesture.ScreenPosition);
            worldTapPosition = ClosestPointInsideZone(worldTapPosition);

            touchVirtualMarkerSimulator.CreateToken(this, idsLeft[0], worldTapPosition);
            // The ID is consumed only after the token is requested, so taps rejected above keep
            // it.
            idsLeft.RemoveAt(0);
        }

        public Vector2 ClosestPointInsideZone(Vector2 position)
        {
            return UnityHelper.GetClosestPoint(tokenStartRect, position);
        }

        public void TokenAdded(FTouchTokenPhysical token)
        {
            // The new token ignores the zone wall so it can sit inside the zone and be flicked out
            // through it.
            Physics2D.IgnoreCollision(zoneWallCollider2D, token.collider2D);
            currentToken = token;
            Player.GreyOutStartingField = true;
        }

        private void OnZoneFeelerTriggerExit(TriggerContainer2D triggerContainer, Collider2D other)
        {
            if (currentToken == null)
                return;

            // Other colliders leaving the feeler are ignored; only the zone's current token frees
            // it.
            if (currentToken.collider2D != other)
                return;

            currentToken.LeftStartingZone();

            // Turning wall collision back on once the token is outside makes the wall block it
            // from re-entering.
            Physics2D.IgnoreCollision(zoneWallCollider2D, other, false);
            FreeZoneFromToken();
        }

        /// <summary>
        /// Clears the token reference and un-greys the start field, which lets the next tap spawn a
        /// token.
        /// </summary>
        private void FreeZoneFromToken()
        {
            currentToken = null;
            Player.GreyOutStartingField = false;
        }
    }
}
