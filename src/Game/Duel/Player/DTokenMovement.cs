/*
 * Controls which of a player's tokens is being moved in the Play phase and whether the move stays
 * within the allowed distance. StartNormalMovement lets the first token pulled far enough from its
 * marker become current, and releases it if it is brought back near its start.
 * StartJumpAwayMovement fixes one token and uses the shorter distance. The CurrentToken setter
 * locks the previous token and places the start indicator and movement circle at the new one.
 * Update draws the line from the start and tints the circle by StatusOkay. EndMovement clears the
 * token and disables the component.
 */
using System.Linq;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Player {
	public class DTokenMovement : MonoBehaviourBase {

		#region Serialized Fields

		[SerializeField]
		private float movementSelectionThreshold = 0.2f;

		[SerializeField]
		private float movementDeselectionThreshold = 0.1f;

		[SerializeField]
		private float movementDistanceNormal = 3f;

		[SerializeField]
		private float movementDistanceJumpAway = 1f;

		[SerializeField]
		private GameObject currentSelectionStartPositionIndicator;

		[SerializeField]
		private LineRenderer line;

		[SerializeField]
		private Color colorNotOkay = new Color(1, 0, 0, 0.5f);

		[SerializeField]
		private float lineOffsetZ;

		[SerializeField]
		private Transform movementCircle;

		[SerializeField]
		private float movementCircleOffsetZ = 1f;

		#endregion

		#region Prefabs

		#endregion

		#region Variables

		private DGameManager gameManager;

		private DPlayer player;

		private DPlayerToken _currentToken;

		/// <summary>
		/// Read from the circle's material in Awake; the circle returns to it whenever the move is
		/// within range.
		/// </summary>
		private Color colorOkay;

		private bool freelyChooseToken;

		private bool showAttackCircle;

		private bool showSelectionIndicator;

		private float _movementDistance;

		#endregion

		#region Computed Variables

		#endregion

		#region Initialization

		private void Awake() {
			gameManager = DGameManager.Instance;

			player = GetComponent<DPlayer>();

			colorOkay = movementCircle.renderer.material.color;
			currentSelectionStartPositionIndicator.SetActive(false);
			movementCircle.gameObject.SetActive(false);
		}

		#endregion

		#region Runtime

		private void Update() {
			if (gameManager.CurrentPhase == DGameManager.Phase.Play) {
				// Selecting needs more than 0.2 from the marker, while releasing needs 0.1 or less
				// from the start. This gap keeps the selection from flickering.
				if (freelyChooseToken) {
					if (CurrentToken == null) {
						CurrentToken = player.Tokens.FirstOrDefault(token =>
							token.DistanceFromMarkerPosition > movementSelectionThreshold);
					} else if (CurrentTokenDistanceFromStartPosition <= movementDeselectionThreshold) {
						// The token is snapped back to its start before being released.
						CurrentToken.transform.position = CurrentTokenStartPosition;
						CurrentToken = null;
					}
				}

				if (CurrentToken != null) {
					if (line != null) {
						line.SetPosition(0, CurrentTokenStartPosition + Vector3.forward * lineOffsetZ);
						line.SetPosition(1, CurrentToken.transform.position + Vector3.forward * lineOffsetZ);
					}
					// Tinted every frame while a token is current; it is not reset when the
					// selection is cleared.
					movementCircle.renderer.material.color = StatusOkay ? colorOkay : colorNotOkay;
				}
			}
		}

		public DPlayerToken CurrentToken {
			get { return _currentToken; }
			set {
				if (_currentToken == value)
					return;

				if (_currentToken != null) {
					_currentToken.Moveable = false;
					_currentToken.Selected = false;
					_currentToken.ShowAttackCircle = false;
				}

				_currentToken = value;
				if (_currentToken != null) {
					// The indicator is positioned even when hidden, because its position is the
					// start read by CurrentTokenStartPosition.
					currentSelectionStartPositionIndicator.SetActive(showSelectionIndicator);
					currentSelectionStartPositionIndicator.transform.position = _currentToken.transform.position;

					movementCircle.gameObject.SetActive(true);
					movementCircle.position = _currentToken.transform.position + Vector3.forward * movementCircleOffsetZ;

					_currentToken.Moveable = true;
					_currentToken.Selected = true;
					_currentToken.ShowAttackCircle = showAttackCircle;
				} else {
					currentSelectionStartPositionIndicator.SetActive(false);
					movementCircle.gameObject.SetActive(false);
				}
			}
		}

		#region Token Movement

		private Vector3 CurrentTokenStartPosition {
			get { return currentSelectionStartPositionIndicator.transform.position; }
		}

		public float CurrentTokenDistanceFromStartPosition {
			get { return Vector2.Distance(CurrentToken.transform.position, CurrentTokenStartPosition); }
		}

		public bool StatusOkay {
			// With no token the status counts as okay. Otherwise the token's edge must stay in the
			// circle: distance 3 and radius 0.5 allow up to 2.5 from the start.
			get { return CurrentToken == null || CurrentTokenDistanceFromStartPosition <= MovementDistance - CurrentToken.Radius; }
		}

		private float MovementDistance {
			get { return _movementDistance; }
			set {
				// Rescales the circle only on change; a distance of 3 gives scale 6 on x and y.
				if (_movementDistance == value)
					return;
				_movementDistance = value;
				movementCircle.SetLocalScale(x: _movementDistance * 2, y: _movementDistance * 2);
			}
		}

		#endregion

		public void StartNormalMovement() {
			freelyChooseToken = true;
			showAttackCircle = true;
			showSelectionIndicator = true;
			MovementDistance = movementDistanceNormal;
			enabled = true;
		}

		public void StartJumpAwayMovement(DPlayerToken token) {
			freelyChooseToken = false;
			showAttackCircle = false;
			showSelectionIndicator = false;
			MovementDistance = movementDistanceJumpAway;
			enabled = true;
			// Set after enabling; freelyChooseToken is false, so Update never swaps or releases
			// this token.
			CurrentToken = token;
		}

		public void EndMovement() {
			// Clearing the token first makes it immovable and unselected and hides its attack
			// circle.
			CurrentToken = null;
			enabled = false;
		}

		#endregion
	}
}
