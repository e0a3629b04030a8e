/*
 * Runs a match through three phases. In Preparing it lays out draggable part entities and collects
 * the spaceship and part markers placed in the playing field zone. It shows the start button once
 * everything is ready. StartGame finalizes and names ships and parts, removes the preparation
 * objects and switches to Playing. During Playing, a marker fail state pauses and resumes the
 * game, and losing the last ship ends it. OnGUI draws the score and a game-over title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Game.Spaceship.Player;
using Assets.Scripts.Game.Spaceship.UI;
using Assets.Scripts.General;
using Assets.Scripts.Gui;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using UnityEngine;

using Assets.Scripts.Helper;

namespace Assets.Scripts.Game.Spaceship
{
	public class SGameManager : GameManagerBase<SGameManager>
	{
		public enum Phase
		{
			Preparing,
			Playing,
			Ended
		}

		// Inspector fields:

		[SerializeField] private string spaceshipPartEntityPrefix = "SpaceshipPartEntity";
		/// <summary>
		/// Each prefab gets two draggable copies, one at the bottom edge and a mirrored one at the
		/// top.
		/// </summary>
		[SerializeField] private SEntity[] spaceshipPartEntities;
		[SerializeField] private SDragableSpaceshipPartEntity dragableSpaceshipPartEntityPrefab;
		[SerializeField] private float dragableSpaceshipPartEntityDistanceFromEachOtherX = 1.25f;
		[SerializeField] private float dragableSpaceshipPartEntityDistanceFromBorder = 1;
		[SerializeField] private GameObject startGameButtonObject;
		[SerializeField] private Color textColor = Color.gray;
		[SerializeField] private float gameOverFontSize = 0.2f;
		[SerializeField] private float scoreFontSize = 0.05f;

		// Fields independent of setup:

		private ScreenManager screenManager;
		private GuiManager guiManager;
		private VisualSettings visualSettings;
		private SSfxManager sfxManager;
		private Input.MarkerManager markerManager;
		private SGameSettings gameSettings;
		private SelectiveMarkerManagerFailStateReporter failStateReporter;

		private List<SSpaceshipPart> partsInPreparation;
		private Phase currentPhase;

		// Properties:

		public bool IsPlayingPhase
		{
			get { return CurrentPhase == Phase.Playing; }
		}

		public List<SSpaceship> Spaceships { get; private set; }
		public SPlayingFieldZone PlayingFieldZone { get; private set; }
		public int Score { get; set; }

		#region Setup

		private void Awake()
		{
			screenManager = ScreenManager.Instance;
			guiManager = GuiManager.Instance;
			visualSettings = VisualSettings.Instance;
			sfxManager = SSfxManager.Instance;
			markerManager = Input.MarkerManager.Instance;
			gameSettings = SGameSettings.Instance;

			// Assumes exactly one zone exists in the scene; the handlers registered below are the
			// only way ships and parts enter the lists.
			PlayingFieldZone = FindObjectOfType<SPlayingFieldZone>();
			CurrentPhase = Phase.Preparing;
			PlayingFieldZone.EventMarkerAdded += OnPlayingFieldZoneMarkerAdded;
			PlayingFieldZone.EventMarkerRemoved += OnPlayingFieldZoneMarkerRemoved;

			Spaceships = new List<SSpaceship>();
			partsInPreparation = new List<SSpaceshipPart>();

			startGameButtonObject.SetActive(false);

			CreateDragableSpaceshipPartEntities();

			failStateReporter = GetComponent<SelectiveMarkerManagerFailStateReporter>();
			// Fail-state changes only take effect in the Playing phase, and during Preparing a
			// fail state blocks AllPrepared.
			failStateReporter.EventFailStateChanged += OnReportedMarkerManagerFailStateChanged;
		}

		/// <summary>
		/// Called from OnDestroy, which Unity runs; it does not call OnDestroyed itself.
		/// </summary>
		private void OnDestroyed()
		{
			failStateReporter.EventFailStateChanged -= OnReportedMarkerManagerFailStateChanged;
		}

		private void OnDestroy()
		{
			PlayingFieldZone.EventMarkerAdded -= OnPlayingFieldZoneMarkerAdded;
			PlayingFieldZone.EventMarkerRemoved -= OnPlayingFieldZoneMarkerRemoved;
			OnDestroyed();
		}

		private void Start()
		{
		}

		#endregion

		private void Update()
		{
			if (CurrentPhase == Phase.Preparing)
			{
				// Runs only while preparing, which also keeps this away from the button after
				// StartGame destroys it.
				startGameButtonObject.SetActive(AllPrepared);
			}
		}

		#region Start Button

		public void StartGame()
		{
			if (!AllPrepared)
			{
				return;
			}

			for (int i = 0; i < Spaceships.Count; i++)
			{
				var spaceship = Spaceships[i];
				spaceship.FinalizePreparation();
				spaceship.name = "Spaceship #" + (i + 1);
			}

			foreach (var part in partsInPreparation)
			{
				part.FinalizePreparation();
				// IndexOf gives the ship's zero-based position, so the first ship's parts are
				// numbered 1; a ship not in the list would give 0.
				int spaceshipIndex = Spaceships.IndexOf(part.Spaceship) + 1;
				int partCount = part.Spaceship.PartCount;
				// The entity name must begin with spaceshipPartEntityPrefix, because exactly that
				// many characters are cut off before the clone suffix is stripped.
				string entityName = part.SpaceshipPartEntity.name.Substring(spaceshipPartEntityPrefix.Length).GetNameWithoutClone();
				part.name = string.Format("Spaceship Part #{0}-{1} ({2})", spaceshipIndex, partCount, entityName);
			}

			partsInPreparation.Clear();

			// Draggable part entities are found by type across the scene and removed, since they
			// only serve preparation.
			foreach (var ds in FindObjectsOfType<SDragableSpaceshipPartEntity>())
			{
				Destroy(ds.gameObject);
			}

			Destroy(startGameButtonObject);

			// Set last so EventPhaseChanged subscribers see ships and parts already finalized.
			CurrentPhase = Phase.Playing;
		}

		#endregion

		#region Preparation

		#region Draggable Spaceship Part Entities

		private void CreateDragableSpaceshipPartEntities()
		{
			// Centers the row on x = 0: with three prefabs and spacing 1.25, x starts at -1.25 * 2
			// / 2 = -1.25, giving -1.25, 0 and 1.25 at a height one unit above the bottom edge.
			Vector2 startPosition = new Vector2(
				-dragableSpaceshipPartEntityDistanceFromEachOtherX * (spaceshipPartEntities.Length - 1) / 2,
				-screenManager.HalfHeight + dragableSpaceshipPartEntityDistanceFromBorder
			);

			for (int i = 0; i < spaceshipPartEntities.Length; i++)
			{
				Vector2 offset = startPosition + Vector2.right * dragableSpaceshipPartEntityDistanceFromEachOtherX * i;

				CreateDragableSpaceshipPartEntity(spaceshipPartEntities[i], offset, 0);
				// Negating the offset mirrors the copy through the screen center, and the 180
				// degree turn makes it face the opposite side.
				CreateDragableSpaceshipPartEntity(spaceshipPartEntities[i], -offset, 180);
			}
		}

		private void CreateDragableSpaceshipPartEntity(SEntity entityPrefab, Vector2 position, float rotation)
		{
			var dragableSpaceshipPartEntity =
				InstantiatePrefab(dragableSpaceshipPartEntityPrefab, position, Quaternion.Euler(0, 0, rotation));
			dragableSpaceshipPartEntity.Initialize(entityPrefab);
		}

		#endregion

		#region Players

		public bool AllPlayersPreparationsComplete
		{
			get
			{
				var players = Spaceships;
				return players.Count > 0 && players.All(player => player.PreparationsComplete);
			}
		}

		#endregion

		#region Markers

		private void OnPlayingFieldZoneMarkerAdded(MarkerStartingZone markerStartingZone, MarkerObject markerObject)
		{
			var spaceship = markerObject.GetComponent<SSpaceship>();
			if (spaceship != null)
			{
				Spaceships.Add(spaceship);
				return;
			}

			var part = markerObject.GetComponent<SSpaceshipPart>();
			if (part != null)
			{
				partsInPreparation.Add(part);

				// A name saved earlier for this marker id restores the part's entity without
				// dragging one onto it again.
				if (gameSettings.HasSavedSpaceshipPartEntityName(markerObject.CurrentMarkerId))
				{
					string spaceshipPartName = gameSettings.GetSavedSpaceshipPartEntityName(markerObject.CurrentMarkerId);
					try
					{
						// Takes the first prefab whose name the saved name begins with, so a saved
						// instance name with a clone suffix still matches. Order in
						// spaceshipPartEntities decides between prefabs whose names share a
						// prefix.
						var spaceshipPartPrefab = spaceshipPartEntities.First(prefab => prefab != null && spaceshipPartName.StartsWith(prefab.name));
						part.SpaceshipPartEntity = InstantiatePrefab(spaceshipPartPrefab);
					}
					catch (Exception)
					{
						// When no prefab matches, First throws; the name is logged and the
						// exception passes on to the caller.
						Debug.LogError("'" + spaceshipPartName + "' seems to be a problem?");
						throw;
					}
				}
			}
		}

		private void OnPlayingFieldZoneMarkerRemoved(MarkerStartingZone markerStartingZone, MarkerObject markerObject)
		{
			// A marker carries at most one of these components, and removing a null reference from
			// the other list changes nothing.
			Spaceships.Remove(markerObject.GetComponent<SSpaceship>());
			partsInPreparation.Remove(markerObject.GetComponent<SSpaceshipPart>());
		}

		private bool AllPrepared
		{
			get
			{
				// Requires at least one ship and at least one part, every part ready, and no
				// reported marker fail state.
				return
					Spaceships.Count > 0 &&
					partsInPreparation.Count > 0 &&
					partsInPreparation.All(part => part.Ready) &&
					!failStateReporter.FailStateRecognized;
			}
		}

		#endregion

		#endregion

		#region Game

		#region Ship Destroyed

		public void SpaceshipDestroyed(SSpaceship spaceship)
		{
			// The game ends only when the last ship is removed; removing a ship already gone
			// leaves the count unchanged.
			Spaceships.Remove(spaceship);

			if (Spaceships.Count == 0)
			{
				CurrentPhase = SGameManager.Phase.Ended;

				Overlay.Instance.Activations++;
			}
		}

		#endregion

		#region Markers

		private void OnReportedMarkerManagerFailStateChanged(bool failState)
		{
			// Outside Playing there is nothing to pause.
			if (CurrentPhase != Phase.Playing)
			{
				return;
			}

			if (failState)
			{
				PauseGame();
			}
			else
			{
				ResumeGame();
			}
		}

		#endregion

		#endregion

		#region GUI

		private void OnGUI()
		{
			guiManager.DrawRotated(DrawGUI, 0);
		}

		private void DrawGUI()
		{
			if (CurrentPhase == Phase.Ended)
			{
				Helper.UnityHelper.SetFont(visualSettings.FontDefault, gameOverFontSize);
				Helper.UnityHelper.ShowText("Game Over", new Vector2(guiManager.HalfScreenWidth, 0), Helper.UnityHelper.AnchorUpperCenter, textColor);
			}

			// The score shows in both Playing and Ended, so the final score stays under the
			// game-over title.
			if (CurrentPhase != Phase.Preparing)
			{
				Helper.UnityHelper.SetFont(visualSettings.FontDefault, scoreFontSize);
				Helper.UnityHelper.ShowText("Score: " + Score, new Vector2(guiManager.HalfScreenWidth, guiManager.ScreenHeight), Helper.UnityHelper.AnchorLowerCenter, textColor);
			}
		}

		#endregion

		public Phase CurrentPhase
		{
			get { return currentPhase; }
			private set
			{
				// The event fires on every assignment, even when the phase does not change.
				currentPhase = value;
				if (EventPhaseChanged != null)
				{
					EventPhaseChanged(currentPhase);
				}
			}
		}

		public event Action<Phase> EventPhaseChanged;
	}
}
