using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Game.Duel.Other;
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.Game.Duel.Player.PlayAction;
using Assets.Scripts.General;
using DG.Tweening;

namespace Assets.Scripts.Game.Duel
{
	/// <summary>
	/// Runs the duel: its phases, its players and, during play, the queue of play actions.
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

		public event Action EventPhaseChanged;

		private readonly List<DKeepClearZone> keepClearZones = new List<DKeepClearZone>();
		private readonly LinkedList<DPlayAction> playActions = new LinkedList<DPlayAction>();
		private DPlayer[] players = new DPlayer[0];

		public Phase CurrentPhase { get; private set; }

		public DPlayer[] Players
		{
			get { return players; }
		}

		public IEnumerable<DPlayerToken> Tokens
		{
			get { return players.SelectMany(player => player.Tokens); }
		}

		public int CurrentTurnPlayerIndex { get; private set; }

		public bool HideTokenInfoWhenMoving { get; set; }

		public bool AllKeepClearZonesOkay
		{
			get { return keepClearZones.All(zone => !zone.HasTokensInside); }
		}

		public void AddKeepClearZone(DKeepClearZone zone)
		{
			keepClearZones.Add(zone);
		}

		public void RemoveKeepClearZone(DKeepClearZone zone)
		{
			keepClearZones.Remove(zone);
		}

		public void NextPlayer()
		{
		}

		public void SetStartingPlayer(int playerIndex)
		{
			CurrentTurnPlayerIndex = playerIndex;
		}

		public void InsertNextPlayActions(DPlayAction[] actions)
		{
		}

		public void NextAction()
		{
		}

		public void AnimateTurnIndicatorToCenter(TweenCallback callback)
		{
		}

		public bool RemoveDeadTokens()
		{
			return false;
		}
	}
}
