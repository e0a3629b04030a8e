using Assets.Scripts.Data;
using Assets.Scripts.HelperBehaviours;
using TouchScript.Gestures;
using UnityEngine;

namespace Assets.Scripts.Game.FingerFlicking
{

	public class FTouchTokenInteractiveSling : MonoBehaviourBase
	{
		[SerializeField]
		private float lineOffsetZ = -1.0f;

		[SerializeField]
		private float horizontalMovementXThreshold = 1.0f;

		[SerializeField]
		private float touchUpDelay = 0.25f;

		[SerializeField]
		private float minDistance = 0.5f;

		[SerializeField]
		private float maxDistance = 3.0f;

		[SerializeField]
		private float minForce = 2.0f;

		[SerializeField]
		private float maxForce = 30.0f;

		[SerializeField]
		private float lineThicknessStart = 0.1f;

		[SerializeField]
		private float lineThicknessAdd = 0.2f;

		[SerializeField]
		private LineRenderer lineRenderer = null;

		[SerializeField]
		private Gradient lineColor = null;


		private FGameManager gameManager;

		private Camera mainCamera;

		private FSfxManager sfxManager;

		private FTouchTokenInteractive touchTokenInteractive;


		private PanGesture panGesture;


		/// <summary>
		/// Countdown/Timer, der den Verzögerungseffekt erzielt, wenn die Berührung aufgehoben wurde.
		/// </summary>
		private Countdown touchUpCountdown;


		/// <summary>
		/// Points from this touch handle to the physical token. Flick uses it as the launch
		/// direction and its length as the pull strength.
		/// </summary>
		Vector2 Delta
		{
			get { return TouchTokenPhysical.transform.position - transform.position; }
		}


		float DeltaDistancePercent
		{
			// Maps pull length onto 0..1 and clamps. With min 0.5 and max 3.0, a pull of 1.75
			// gives 0.5.
			get { return Mathf.InverseLerp(minDistance, maxDistance, Delta.magnitude); }
		}


		FTouchPlayerZone TouchPlayerZone
		{
			get { return touchTokenInteractive.TouchPlayerZone; }
		}


		FTouchTokenPhysical TouchTokenPhysical
		{
			get { return touchTokenInteractive.TouchTokenPhysical; }
		}


		void Awake()
		{
			gameManager = FGameManager.Instance;
			mainCamera = Camera.main;
			sfxManager = FSfxManager.Instance;
			touchUpCountdown = new Countdown(touchUpDelay);
			// Starts at zero so that Update does not treat the token as released and flick it
			// before any touch has happened.
			touchUpCountdown.TimeLeft = 0.0f;
			touchTokenInteractive = GetComponent<FTouchTokenInteractive>();
			panGesture = GetComponent<PanGesture>();
		}



		void OnEnable()
		{
			panGesture.enabled = true;
			panGesture.StateChanged += OnPanGestureStateChanged;
		}


		void OnDisable()
		{
			panGesture.StateChanged -= OnPanGestureStateChanged;
		}


		void Update()
		{
			// Captured before the token can be moved below, so the clamp test and the line end
			// both use this frame's start state.
			Vector2 delta = Delta;

			// Wenn in eine Richtung stark bewegt wird, dann nicht horizontal mitziehen.
			if(Mathf.Abs(delta.x) < horizontalMovementXThreshold)
			{
				// Sich wieder mit bewegen.
				TouchTokenPhysical.transform.position = TouchPlayerZone.ClosestPointInsideZone(transform.position);
			}

			// Zeichne eine Linie von der Verbindung zum Spielstein zur Berührung.
			lineRenderer.enabled = Delta.magnitude > minDistance;

			if(lineRenderer.enabled)
			{
				Vector3 lineOffset = Vector3.forward * lineOffsetZ;
				lineRenderer.SetPosition(0, TouchTokenPhysical.transform.position + lineOffset);
				// The line runs backwards from the token, its length capped at maxDistance, so it
				// shows the pull and not the raw finger offset.
				lineRenderer.SetPosition(1, TouchTokenPhysical.transform.position + lineOffset - (Vector3)(delta.normalized * Mathf.Min(delta.magnitude,
						maxDistance)));

				// Setze die Farbe der Linie gemäß der Kraft/Entfernung.
				float lineDistanceProgress = DeltaDistancePercent;
				Color lineColorNow = lineColor.Evaluate(lineDistanceProgress);
				lineRenderer.SetColors(lineColorNow, lineColorNow);

				// With the defaults, width runs from 0.1 at no pull to 0.3 at full pull.
				float lineWidth = lineThicknessStart + (lineThicknessAdd * lineDistanceProgress);
				lineRenderer.SetWidth(lineWidth, lineWidth);
			}

			// Wenn der Timer springen soll, dann tue es.
			if(touchUpCountdown.TimeLeft > 0.0f)
			{
				// Wenn der UI-Touchpunkt sich über dem Intro-Physical befindet, wird der Schlag gecancelt.
				if(Delta.magnitude <= minDistance)
				{
					Reset();
					return;
				}

				// Uses unscaled time so the release delay still runs out while Time.timeScale is
				// zero.
				if(touchUpCountdown.Update(Time.unscaledDeltaTime))
				{
					Flick();
				}
			}
		}


		/// <summary>
		/// Wenn die UI berührt bzw. bewegt wird. Der Physical wird ebenfalls bewegt.
		/// Beim Loslassen wird ein Timer aufgesetzt damit freies ziehen auch möglich ist.
		/// (Man muss nicht unbedingt weggerissen werden.)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnPanGestureStateChanged(object sender, TouchScript.Gestures.GestureStateChangeEventArgs e)
		{
			switch(e.State)
			{
				case TouchScript.Gestures.Gesture.GestureState.Began:
				{
					UpdatePosition();
					break;
				}
				case TouchScript.Gestures.Gesture.GestureState.Changed:
				{
					UpdatePosition();
					break;
				}
				case TouchScript.Gestures.Gesture.GestureState.Cancelled:
				{
					TouchUp();
					break;
				}
				case TouchScript.Gestures.Gesture.GestureState.Ended:
				{
					TouchUp();
					break;
				}
			}
		}


		void UpdatePosition()
		{
			// Any new touch movement cancels a pending flick, so the finger can let go and grab
			// again within touchUpDelay.
			touchUpCountdown.TimeLeft = 0.0f;
			// A perspective camera would need a nonzero z on the screen point. The code sets z to
			// 0 only afterwards, on the world result.
			Vector3 targetPosition = mainCamera.ScreenToWorldPoint(panGesture.ScreenPosition);
			targetPosition.z = 0.0f;
			transform.position = targetPosition;
		}


		/// <summary>
		/// Erwischt den TouchUp. Jetzt wird ein Countdown gesetzt wird und danach ein Flick durchgeführt, falls noch nicht vorher gecancelt (im Update).
		/// </summary>
		void TouchUp()
		{
			// A release close to the token counts as a cancel and not a shot.
			if(Delta.magnitude <= minDistance)
			{
				Reset();
			}
			else if(gameManager.CurrentPhase != FGameManager.Phase.Playing)
			{
				sfxManager.PlayError();
				Reset();
			}
			else
			{
				// Starts the delay of touchUpDelay. Update fires the flick when it runs out,
				// unless the pull is undone first.
				touchUpCountdown.Reset();
			}
		}


		/// <summary>
		/// Dieser Spielstein wird zurück gesetzt. Er befindet sich ganz nah beim Physical. Der Timer für den Schlag wird zurückgesetzt.
		/// </summary>
		void Reset()
		{
			touchUpCountdown.TimeLeft = 0.0f;
			transform.position = TouchTokenPhysical.transform.position;
		}


		void Flick()
		{
			// The phase can change while the release delay is running, so it is checked again
			// here.
			if(gameManager.CurrentPhase != FGameManager.Phase.Playing)
			{
				return;
			}

			Vector2 force = Delta.normalized;

			// Wenn unser Physical links ist, aber der IntroTouch auch nach links springt, dann over the top.
			// Man muss mal mindestens ein bisschen "Libero" auf den Interactive statt den Physical schlagen!
			if(Mathf.Sign(force.x) == Mathf.Sign(transform.position.x))
			{
				force *= -1.0f;
			}

			// With the defaults, a pull at 0.5 of the range gives an impulse of 2 + 28 * 0.5 = 16.
			float playerForce = Mathf.Lerp(minForce, maxForce, DeltaDistancePercent);

			// Information übergeben.
			TouchTokenPhysical.Flicked = true;

			// Auf Schlag muss Physikobjekt reagieren!
			Rigidbody2D rigidBody2D = TouchTokenPhysical.GetComponent<Rigidbody2D>();
			rigidBody2D.AddForce(force * playerForce, ForceMode2D.Impulse);

			// Kein Bedarf am Intro-Spielstein mehr.
			Destroy(gameObject);
		}
	}
}
