/*
 * Sets up and tracks one of the duel's players. Init chooses side, colours and layer from the
 * index, wires the preparation start zone and control center, and lays out the draggable power
 * pieces. A marker that arrives in the start zone becomes one of this player's tokens and gets its
 * own class instance; removing the marker drops the token and returns its class to the pool. Every
 * phase change resets DoneWithCurrentPhase, and the queries below combine that flag with the
 * manager's phase and turn to tell the control center what is needed and what is possible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Game.Duel.Player.PlayAction;
using Assets.Scripts.Game.Duel.UI;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.General;
using Assets.Scripts.Input;
using TouchScript.Gestures;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Player
{
	public class DPlayer:MonoBehaviourBase
	{
		/// <summary>
		/// Per-player appearance settings; playerData holds one entry per player index, and Init
		/// picks the entry.
		/// </summary>
		[Serializable]
		public class Data
		{
			[SerializeField]
			Color primaryColor = Color.white;

			[SerializeField]
			Color lighterColor = Color.white;

			[SerializeField]
			Color lightestColor = Color.white;

			[SerializeField]
			Color[] tokenColors;
			
			[SerializeField]
			string playerName;

			[SerializeField]
			string playerLayer;

			public Color PrimaryColor { get { return primaryColor; } }
			public Color LighterColor { get { return lighterColor; } }
			public Color LightestColor { get { return lightestColor; } }
			public Color[] TokenColors { get { return tokenColors; } }
			public string PlayerName { get { return playerName; } }
			/// <summary>
			/// The layer is stored by name and looked up on every read; Unity's NameToLayer returns
			/// -1 for an unknown name.
			/// </summary>
			public int PlayerLayer { get { return LayerMask.NameToLayer(playerLayer); } }
		}

		public int Index { get; private set; }

		/// <summary>
		/// Init sets this to -1 for index 0 and +1 otherwise, which puts player 0's power pieces
		/// below the screen centre and player 1's above it.
		/// </summary>
		public int SideSign { get; private set; }
		public int RotationSign { get { return -SideSign; } }

		/// <summary>
		/// Index 0 gives no rotation and index 1 a half turn about Z, so the second player's pieces
		/// are turned upside down relative to the first player's.
		/// </summary>
		public Quaternion RotationWorld
		{
			get { return Quaternion.Euler(0, 0, Index * 180); }
		}

		[SerializeField]
		int tokenCountPerPlayer=5;

		/// <summary>
		/// Splits a marker id into an owning player and a local slot.
		/// </summary>
		[SerializeField]
		int markerIdToPlayerIndexDivisor=10;

		[SerializeField]
		Data[] playerData;

		/// <summary>
		/// These forward to the Data entry chosen in Init, so they are only meaningful once Init
		/// has run.
		/// </summary>
		public Color PrimaryColor
		{
			get { return currentPlayerData.PrimaryColor; }
		}

		public Color LighterColor
		{
			get { return currentPlayerData.LighterColor; }
		}

		public Color LightestColor
		{
			get { return currentPlayerData.LightestColor; }
		}

		public Color[] TokenColors
		{
			get { return currentPlayerData.TokenColors; }
		}

		public string PlayerName
		{
			get { return currentPlayerData.PlayerName; }
		}

		public int PlayerLayer
		{
			get { return currentPlayerData.PlayerLayer; }
		}

		/// <summary>
		/// One draggable power piece is created for each entry and carries that value.
		/// </summary>
		[SerializeField]
		int[] powers = { 1, 2, 3, 4, 5 };

		[SerializeField]
		DDragablePower dragablePowerPrefab;

		[SerializeField]
		float dragablePowerDistanceFromEachOtherX = 1.25f;

		[SerializeField]
		float dragableDistanceFromBorder = 1;

		[SerializeField]
		bool randomizeTokensAfterPreparation;

		[SerializeField]
		bool randomizePlayerClassPerMarkerId = true;

		[SerializeField]
		DPlayerClass[] playerClassPrefabs;

		[SerializeField]
		GameObject[] keepVisibleInTouchMode;

		public int TokenCountPerPlayer { get { return tokenCountPerPlayer; } }

		public DPlayerControlCenter ControlCenter { get; private set; }

		public DPreparationStartZone PreparationStartZone { get; private set; }

		ScreenManager screenManager;

		DGameManager gameManager;

		List<DPlayerToken> tokens;

		public IEnumerable<DPlayerToken> Tokens
		{
			get { return tokens; }
		}

		/// <summary>
		/// Pool of class prefabs not yet drawn. Awake copies it from playerClassPrefabs, so drawing
		/// from the pool leaves the serialized array as it is.
		/// </summary>
		List<DPlayerClass> unusedPlayerClassPrefabs;

		public DTokenMovement TokenMovement { get; private set; }

		Data currentPlayerData;

		public bool DoneWithCurrentPhase { get; private set; }

		public DPlayAction CurrentPlayAction { get; set; }

		public DPlayer OtherPlayer { get; set; }

		public BetweenFloat GesturePositionRangeX { get; set; }

		/// <summary>
		/// The GetComponent result is used directly, so a DTokenMovement must sit on the same
		/// object; it starts disabled.
		/// </summary>
		void Awake()
		{
			screenManager = ScreenManager.Instance;
			gameManager = DGameManager.Instance;
			tokens = new List<DPlayerToken>();
			TokenMovement = GetComponent<DTokenMovement>();
			TokenMovement.enabled = false;
			unusedPlayerClassPrefabs = new List<DPlayerClass>(playerClassPrefabs);
		}

		void OnDestroy()
		{
			if (PreparationStartZone != null)
			{
				PreparationStartZone.EventMarkerAdded -= OnPreparationZoneMarkerAdded;
				PreparationStartZone = null;
			}
		}

		void OnEnable()
		{
			gameManager.EventPhaseChanged += OnPhaseChanged;
		}

		void OnDisable()
		{
			gameManager.EventPhaseChanged -= OnPhaseChanged;
		}

		/// <summary>
		/// Must run before any colour, name or layer property is read, and index must be a valid
		/// playerData index. The player layer is applied to the whole hierarchy first, and the
		/// keepVisibleInTouchMode objects are then moved back to Default; reversing this order
		/// would overwrite their Default layer.
		/// </summary>
		public void Init(int index)
		{
			Index = index;
			SideSign = index == 0 ? -1 : 1;

			currentPlayerData = playerData[index];
			transform.rotation = RotationWorld;
			PreparationStartZone = GetComponentInChildren<DPreparationStartZone>();
			PreparationStartZone.Init(this);
			PreparationStartZone.EventMarkerAdded += OnPreparationZoneMarkerAdded;
			ControlCenter = GetComponentInChildren<DPlayerControlCenter>();
			ControlCenter.Initialize(this);

			CreateDragablePowers();

			UnityHelper.AssignLayerToHierarchy(gameObject, PlayerLayer);

			foreach (GameObject keepVisible in keepVisibleInTouchMode)
			{
				UnityHelper.AssignLayerToHierarchy(keepVisible, LayerMask.NameToLayer("Default"));
			}
		}

		/// <summary>
		/// Each phase change clears the done flag. On entering Placement, only the player whose
		/// turn it is starts placement here.
		/// </summary>
		void OnPhaseChanged()
		{
			DoneWithCurrentPhase = false;

			if (gameManager.CurrentPhase == DGameManager.Phase.Placement && ThisPlayersTurn)
			{
				StartPlacement();
			}
		}

		void CreateDragablePowers()
		{
			// The pieces are centred on x = 0. With five powers and spacing 1.25, the offsets are
			// -2.5, -1.25, 0, 1.25 and 2.5.
			Vector3 positionMiddle = new Vector3(0, (screenManager.HalfHeight - dragableDistanceFromBorder) * SideSign);

			for (int x = 0; x < powers.Length; x++)
			{
				Vector3 position = positionMiddle
				+ (-dragablePowerDistanceFromEachOtherX * ((powers.Length - 1) / 2f)
					+ dragablePowerDistanceFromEachOtherX * x) * Vector3.right;
				var dragablePower = InstantiatePrefab(dragablePowerPrefab,
				                                      position,
				                                      RotationWorld);
				dragablePower.Initialize(this, powers[x]);

				// The prefab instance is created outside this player's hierarchy, so it needs its
				// own layer assignment.
				UnityHelper.AssignLayerToHierarchy(dragablePower.gameObject, PlayerLayer);
			}
		}

		/// <summary>
		/// The marker object is expected to carry a DPlayerToken, which is stored and initialised
		/// for this player before it gets a class.
		/// </summary>
		void OnPreparationZoneMarkerAdded(MarkerStartingZone markerStartingZone, MarkerObject markerObject)
		{
			var token = markerObject.GetComponent<DPlayerToken>();
			tokens.Add(token);
			token.MarkerObject.EventRemoved += OnMarkerRemoved;

			token.Initialize(this);
			token.transform.rotation = RotationWorld;

			DPlayerClass chosenClass;

			if (randomizePlayerClassPerMarkerId)
			{
				// Removing the drawn class keeps it out of later draws until a removed marker puts
				// it back.
				chosenClass = unusedPlayerClassPrefabs.RandomElement();
				unusedPlayerClassPrefabs.Remove(chosenClass);
			}
			else
			{
				// Choose a prefab based on our id
				chosenClass = playerClassPrefabs[markerObject.CurrentMarkerId % markerIdToPlayerIndexDivisor];
			}

			// The token gets its own instance of the prefab, not the shared prefab.
			token.PlayerClass = InstantiatePrefab(chosenClass);
		}

		void OnMarkerRemoved(MarkerObject markerObject)
		{
			var token = markerObject.GetComponent<DPlayerToken>();
			// The class is looked up by ClassType because the token holds an instance; this way
			// the pool receives the original prefab.
			tokens.Remove(token);
			// The class goes back to be drawn again when the token is put back.
			unusedPlayerClassPrefabs.Add(playerClassPrefabs.First(prefab => prefab.ClassType == token.PlayerClass.ClassType));
		}

		/// <summary>
		/// The count must match exactly: with the default of 5, exactly five tokens must be in the
		/// zone.
		/// </summary>
		public bool AllTokensPrepared
		{
			get { return tokens.Count == tokenCountPerPlayer; }
		}

		public bool AllTokensCurrentlyRecognized
		{
			get { return tokens.All(token => token.MarkerObject.CurrentlyRecognized); }
		}

		/// <summary>
		/// Preparation is complete only when every token is placed, every token is still seen by
		/// the tracker, and the player has confirmed.
		/// </summary>
		public bool PreparationsComplete
		{
			get { return AllTokensPrepared && AllTokensCurrentlyRecognized && DoneWithCurrentPhase; }
		}

		/// <summary>
		/// Acceptance depends only on marker ownership.
		/// </summary>
		public bool AcceptsToken(int markerId,Vector3 position)
		{
			return OwnsMarkerId(markerId);
		}

		/// <summary>
		/// Integer division: with the default divisor of 10, ids 0–9 belong to index 0 and ids
		/// 10–19 to index 1.
		/// </summary>
		public bool OwnsMarkerId(int markerId)
		{
			return markerId / markerIdToPlayerIndexDivisor == Index;
		}

		/// <summary>
		/// Example: id 13 with divisor 10 gives local index 3.
		/// </summary>
		public int LocalMarkerIndex(int markerId)
		{
			return markerId % markerIdToPlayerIndexDivisor;
		}

		/// <summary>
		/// Nobody has a turn during Preparation or Ended; in the other phases, the manager's
		/// current turn index decides.
		/// </summary>
		public bool ThisPlayersTurn
		{
			get
			{
				if (gameManager.CurrentPhase == DGameManager.Phase.Preparation || gameManager.CurrentPhase==DGameManager.Phase.Ended)
				{
					return false;
				}

				return gameManager.CurrentTurnPlayerIndex == Index;
			}
		}

		/// <summary>
		/// In Preparation, an action is needed once all tokens are present and the player has not
		/// confirmed. In Placement it follows the turn, and in Play it defers to the current play
		/// action. Any phase without a case here throws.
		/// </summary>
		public bool ControlCenterActionNeeded
		{
			get
			{
				switch (gameManager.CurrentPhase)
				{
					case DGameManager.Phase.Preparation:

						return !DoneWithCurrentPhase && AllTokensPrepared;

					case DGameManager.Phase.Placement:

						return ThisPlayersTurn;

					case DGameManager.Phase.Play:

						return CurrentPlayAction != null && CurrentPlayAction.ControlCenterActionNeeded;

					case DGameManager.Phase.Ended:

						return false;

					default:
						
						throw new NotImplementedException(gameManager.CurrentPhase.ToString());
				}
			}
		}

		/// <summary>
		/// An action is possible only when every registered keep-clear zone reports okay to the
		/// manager, and either no play action is set or the current one is satisfied.
		/// </summary>
		public bool ControlCenterActionPossible
		{
			get { return gameManager.AllKeepClearZonesOkay && (CurrentPlayAction==null || CurrentPlayAction.IsSatisfied); }
		}

		public bool HasTokens
		{
			get { return tokens.Count > 0; }
		}

		/// <summary>
		/// Marks the player done and removes this player's power pieces, which are found scene-wide
		/// and filtered by owner.
		/// </summary>
		public void DoneWithPreparation()
		{
			DoneWithCurrentPhase = true;
			var dragablePowers = FindObjectsOfType<DDragablePower>().Where(dragablePower => dragablePower.Player == this);

			foreach (DDragablePower dragablePower in dragablePowers)
			{
				Destroy(dragablePower.gameObject);
			}

			if (randomizeTokensAfterPreparation)
			{
				// Each token swaps level and class with a randomly picked token. The pick may be
				// the token itself, in which case nothing changes for that step.
				foreach (DPlayerToken token in tokens)
				{
					DPlayerToken randomOtherToken = tokens.RandomElement();
					int oldLevel = randomOtherToken.Level;
					DPlayerClass oldClass = randomOtherToken.PlayerClass;

					randomOtherToken.Level = token.Level;
					randomOtherToken.PlayerClass = token.PlayerClass;

					token.Level = oldLevel;
					token.PlayerClass = oldClass;
				}
			}
		}

		public void StartPlacement()
		{
			foreach (DPlayerToken token in Tokens)
			{
				token.ShowAttackCircleTarget = true;
			}
		}

		/// <summary>
		/// Every token is locked and its target circle hidden before the turn passes on through
		/// NextPlayer.
		/// </summary>
		public void DoneWithPlacement()
		{
			DoneWithCurrentPhase = true;

			foreach (DPlayerToken token in tokens)
			{
				token.Moveable = false;
				token.ShowAttackCircleTarget = false;
			}

			gameManager.NextPlayer();
		}

		/// <summary>
		/// The first of two steps: the moved token is locked but kept as the current token until
		/// PostMovementDone clears it.
		/// </summary>
		public void MovementDone()
		{
			if (TokenMovement.CurrentToken != null)
			{
				TokenMovement.CurrentToken.Moveable = false;
			}
		}

		public void PostMovementDone()
		{
			TokenMovement.CurrentToken = null;
		}

		public void TurnStarting()
		{
			foreach (DPlayerToken token in Tokens)
			{
				token.TurnStarting();
			}
		}

		/// <summary>
		/// With no range set, every gesture counts; otherwise the gesture's normalized screen x
		/// must fall within the range.
		/// </summary>
		public bool IsGestureOnCorrectSide(Gesture gesture)
		{
			if (GesturePositionRangeX == null)
			{
				return true;
			}

			return GesturePositionRangeX.Contains(gesture.NormalizedScreenPosition.x);
		}
	}
}
