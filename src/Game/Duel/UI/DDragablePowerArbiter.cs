/*
 * Pairs each player's draggable power labels with that player's tokens every frame by
 * left-to-right order, so dragging a label past another changes which token receives which power.
 * Start groups the labels found in the scene by owning player. LateUpdate sorts and refreshes each
 * group while its player is not yet done with the current phase. The whole object destroys itself
 * when the game reaches the Placement phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.HelperBehaviours;

namespace Assets.Scripts.Game.Duel.UI
{
    public class DDragablePowerArbiter : MonoBehaviourBase
    {
        private DGameManager gameManager;
        /// <summary>
        /// Filled once in Start by matching Player, so a label created or initialized with a player
        /// after that is never in its player's list.
        /// </summary>
        private Dictionary<DPlayer, List<DDragablePower>> dragablePowersByPlayer;

        private void Awake()
        {
            gameManager = DGameManager.Instance;
        }

        private void OnEnable()
        {
            gameManager.EventPhaseChanged += GameManagerOnEventPhaseChanged;
        }

        private void OnDisable()
        {
            gameManager.EventPhaseChanged -= GameManagerOnEventPhaseChanged;
        }

        private void Start()
        {
            dragablePowersByPlayer = new Dictionary<DPlayer, List<DDragablePower>>();
            foreach (DPlayer player in gameManager.Players)
            {
                dragablePowersByPlayer[player] =
                    FindObjectsOfType<DDragablePower>()
                        .Where(dragablePower => dragablePower.Player == player)
                        .ToList();
            }
        }

        private void LateUpdate()
        {
            foreach (DPlayer player in gameManager.Players)
            {
                if (player.DoneWithCurrentPhase)
                {
                    // Do not refresh once the player is done with the current phase
                    continue;
                }

                List<DDragablePower> dragablePowers = dragablePowersByPlayer[player];
                // Sorting first means each label's token is reassigned from current positions
                // before Refresh writes its power into that token.
                SortByX(player, dragablePowers);
                foreach (DDragablePower dragablePower in dragablePowers)
                {
                    dragablePower.Refresh();
                }
            }
        }

        private void SortByX(DPlayer player, List<DDragablePower> dragablePowers)
        {
            // Tokens and labels are both ranked by world X and paired by rank. For example, labels
            // at x 3, -1 and 5 with tokens at x 0, 4 and 2 pair label -1 with token 0, label 3
            // with token 2 and label 5 with token 4. Labels ranked after the last token keep
            // whatever token they had before.
            IOrderedEnumerable<DPlayerToken> tokens = player.Tokens
                .OrderBy(token => token.transform.position.x);

            // The list is sorted in place, so the stored order carries over to the next frame.
            dragablePowers.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
            int i = 0;
            foreach (DPlayerToken token in tokens)
            {
                dragablePowers[i].NearestPlayerToken = token;
                i++;
            }
        }

        #region Sorting By Distance

        // Not used, might be of value in the future

        private class PairWithDistance : IComparable<PairWithDistance>
        {
            public PairWithDistance(DPlayerToken playerToken, DDragablePower dragablePower, float distance)
            {
                PlayerToken = playerToken;
                DragablePower = dragablePower;
                Distance = distance;
            }

            public DPlayerToken PlayerToken { get; private set; }
            public DDragablePower DragablePower { get; private set; }
            public float Distance { get; private set; }

            public int CompareTo(PairWithDistance other)
            {
                return Distance.CompareTo(other.Distance);
            }
        }

        private void SortByDistance(DPlayer player, List<DDragablePower> dragablePowers)
        {
            List<PairWithDistance> candidates = new List<PairWithDistance>();
            foreach (DDragablePower dragablePower in dragablePowers)
            {
                foreach (DPlayerToken playerToken in player.Tokens)
                {
                    float distance = UnityEngine.Vector2.Distance(dragablePower.transform.position,
                        playerToken.transform.position);
                    candidates.Add(new PairWithDistance(playerToken, dragablePower, distance));
                }

                dragablePower.NearestPlayerToken = null;
            }

            candidates.Sort();

            while (candidates.Count > 0)
            {
                PairWithDistance closestCandidate = candidates[0];
                candidates.RemoveAll(candidate => candidate.PlayerToken == closestCandidate.PlayerToken ||
                                                  candidate.DragablePower == closestCandidate.DragablePower);
                closestCandidate.DragablePower.NearestPlayerToken = closestCandidate.PlayerToken;
            }
        }

        #endregion

        private void GameManagerOnEventPhaseChanged()
        {
            // Once Placement begins, the pairing stops for good; labels keep their last token, and
            // their own LateUpdate still draws the line to it.
            if (gameManager.CurrentPhase == DGameManager.Phase.Placement)
            {
                Destroy(gameObject);
            }
        }
    }
}
