using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Game.Duel.Other;
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.Game.Duel.Player.PlayAction;
using Assets.Scripts.Game.Duel.UI;
using Assets.Scripts.General;
using Assets.Scripts.HelperBehaviours;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.Game.Duel
{
	/// <summary>
	/// Runs the duel: the players prepare their tokens, one of them is chosen to start, both place
	/// their tokens in turn, then they play turns, each a queue of play actions, until one player
	/// has no tokens left.
	/// </summary>
	public class DGameManager : GameManagerBase<DGameManager>
	{
		public enum Phase
		{
			Preparation,
			Placement,
			Play,
			Ended
		}

		#region Serialized Fields

		[SerializeField]
		DPlayer playerPrefab;

		[SerializeField]
		int playerCount = 2;

		[SerializeField]
		DStartingPlayerChooser startingPlayerChooser;

		[SerializeField]
		DTurnIndicator turnIndicator;

		[SerializeField]
		bool hideTokenInfoWhenMoving = true;

		[SerializeField]
		string winText = "{0} wins!";

		#endregion

		public event Action EventPhaseChanged;

		DPlayer[] players;
		// Created with the manager, since keep-clear zones may register before its Awake.
		List<DKeepClearZone> keepClearZones = new List<DKeepClearZone>();
		LinkedList<DPlayAction> playActions = new LinkedList<DPlayAction>();
		DPlayAction currentPlayAction;
		Phase currentPhase;
		bool startingPlayerChooserShown;
		int startingPlayerIndex;

		#region Properties

		public DPlayer[] Players
		{
			get { return players; }
		}

		public IEnumerable<DPlayerToken> Tokens
		{
			get { return players.SelectMany(player => player.Tokens); }
		}

		public Phase CurrentPhase
		{
			get { return currentPhase; }
			private set
			{
				currentPhase = value;
				if (EventPhaseChanged != null)
				{
					EventPhaseChanged();
				}
			}
		}

		public int CurrentTurnPlayerIndex { get; private set; }

		public bool HideTokenInfoWhenMoving
		{
			get { return hideTokenInfoWhenMoving; }
			set { hideTokenInfoWhenMoving = value; }
		}

		public bool AllKeepClearZonesOkay
		{
			get { return keepClearZones.All(zone => !zone.HasTokensInside); }
		}

		#endregion

		#region Initialization

		void Awake()
		{
			// Players are paired before Init, because tokens read their opponent's control center
			// as soon as they are placed.
			players = new DPlayer[playerCount];
			for (int i = 0; i < players.Length; i++)
			{
				players[i] = InstantiatePrefab(playerPrefab);
			}
			for (int i = 0; i < players.Length; i++)
			{
				players[i].OtherPlayer = players[(i + 1) % players.Length];
				players[i].Init(i);
			}
			currentPhase = Phase.Preparation;
		}

		#endregion

		#region Runtime

		void Update()
		{
			if (GamePaused)
			{
				return;
			}

			switch (CurrentPhase)
			{
				case Phase.Preparation:
					if (!startingPlayerChooserShown && players.All(player => player.PreparationsComplete))
					{
						startingPlayerChooserShown = true;
						startingPlayerChooser.Show();
					}
					break;
				case Phase.Play:
					if (currentPlayAction != null)
					{
						currentPlayAction.Update();
					}
					break;
			}
		}

		public void SetStartingPlayer(int playerIndex)
		{
			startingPlayerChooser.Hide();
			startingPlayerIndex = playerIndex;
			CurrentTurnPlayerIndex = playerIndex;
			turnIndicator.Animate(players[playerIndex]);
			CurrentPhase = Phase.Placement;
		}

		/// <summary>
		/// Hands the placement to the next player; once every player has placed, play starts with
		/// the starting player.
		/// </summary>
		public void NextPlayer()
		{
			if (CurrentPhase == Phase.Placement && players.All(player => player.DoneWithCurrentPhase))
			{
				CurrentPhase = Phase.Play;
				StartTurn(startingPlayerIndex);
				return;
			}

			CurrentTurnPlayerIndex = (CurrentTurnPlayerIndex + 1) % players.Length;
			DPlayer next = players[CurrentTurnPlayerIndex];
			turnIndicator.Animate(next);
			if (CurrentPhase == Phase.Placement)
			{
				next.StartPlacement();
			}
		}

		void StartTurn(int playerIndex)
		{
			CurrentTurnPlayerIndex = playerIndex;
			DPlayer player = players[playerIndex];
			turnIndicator.Animate(player);
			foreach (DPlayer duelPlayer in players)
			{
				duelPlayer.ControlCenter.TurnStarted();
			}
			InsertNextPlayActions(new DPlayAction[] { new DPlayActionPlayerTurnStart(player) });
			NextAction();
		}

		/// <summary>
		/// The turn is over when its queue runs empty; the game is over when a player has no tokens
		/// left.
		/// </summary>
		void EndTurn()
		{
			if (players.All(player => player.HasTokens))
			{
				StartTurn((CurrentTurnPlayerIndex + 1) % players.Length);
				return;
			}

			CurrentPhase = Phase.Ended;
			DPlayer winner = players.FirstOrDefault(player => player.HasTokens);
			if (winner != null)
			{
				turnIndicator.AnimateGameOver(winner.LightestColor, string.Format(winText, winner.PlayerName));
			}
			else
			{
				turnIndicator.AnimateGameOver(Color.white, "Draw!");
			}
			DSfxManager.Instance.PlayGameOver();
		}

		#endregion

		#region Play Actions

		/// <summary>
		/// Puts the actions at the front of the queue, in their order, so they run before the
		/// actions queued earlier.
		/// </summary>
		public void InsertNextPlayActions(DPlayAction[] actions)
		{
			for (int i = actions.Length - 1; i >= 0; i--)
			{
				playActions.AddFirst(actions[i]);
			}
		}

		/// <summary>
		/// Ends the current action and starts the next one. An action may call this again from its
		/// own Start, so the current action is cleared before End and set before Start.
		/// </summary>
		public void NextAction()
		{
			DPlayAction endingPlayAction = currentPlayAction;
			currentPlayAction = null;
			if (endingPlayAction != null)
			{
				endingPlayAction.End();
			}

			if (CurrentPhase != Phase.Play)
			{
				return;
			}
			if (playActions.Count == 0)
			{
				EndTurn();
				return;
			}

			currentPlayAction = playActions.First.Value;
			playActions.RemoveFirst();
			currentPlayAction.Start();
		}

		public void AnimateTurnIndicatorToCenter(TweenCallback callback)
		{
			turnIndicator.AnimateToCenter(callback);
		}

		/// <summary>
		/// Logs every dead token for every player and removes it; true if any died.
		/// </summary>
		public bool RemoveDeadTokens()
		{
			List<DPlayerToken> deadTokens = Tokens.Where(token => token.Dead).ToList();
			foreach (DPlayerToken deadToken in deadTokens)
			{
				foreach (DPlayer player in players)
				{
					player.ControlCenter.LogDied(deadToken);
				}
				deadToken.Die();
			}
			return deadTokens.Count > 0;
		}

		#endregion

		#region Keep Clear Zones

		public void AddKeepClearZone(DKeepClearZone zone)
		{
			keepClearZones.Add(zone);
		}

		public void RemoveKeepClearZone(DKeepClearZone zone)
		{
			keepClearZones.Remove(zone);
		}

		#endregion
	}
}
