/*
 * Main interactive step of a turn, in which the player moves tokens and may pick a melee target.
 * Start turns on attack circles, normal movement and every player's ninja switcher, and subscribes
 * to each token's target event. Choosing a target queues an InitiateMeleeAttack and ends the step;
 * otherwise the step waits on the player's control-center action.
 */
using Assets.Scripts.HelperBehaviours;

namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    public class DPlayActionPlayerMovementAndAttackChoosing : DPlayActionPlayer
    {
        /// <summary>
        /// Set only by OnTargetChosen; End uses it to decide whether the attack circles stay
        /// visible.
        /// </summary>
        private bool targetChosen;

        private bool _showAttackButtons;

        public DPlayActionPlayerMovementAndAttackChoosing(DPlayer player)
            : base(player)
        {
        }

        public override void Start()
        {
            base.Start();
            DSfxManager.Instance.PlayPlayerMovementPrompt();
            foreach (var token in player.Tokens)
            {
                token.ShowAttackCircleTarget = true;
                token.MeleeAttackControl.StartAttackCirclePhase();
            }
            player.TokenMovement.StartNormalMovement();

            foreach (var duelPlayer in gameManager.Players)
            {
                duelPlayer.ControlCenter.ShowNinjaSwitcher();
            }

            foreach (var token in player.Tokens)
            {
                token.MeleeAttackControl.EventMeleeAttackTargetChosen += OnTargetChosen;
            }
        }

        /// <summary>
        /// Handles a target chosen by any of the player's tokens. The attack is queued before
        /// NextAction so it follows this step.
        /// </summary>
        private void OnTargetChosen(DPlayerToken attacker, DPlayerToken target)
        {
            gameManager.InsertNextPlayActions(new DPlayAction[]
            {
                new DPlayActionPlayerInitiateMeleeAttack(attacker, target, false)
            });
            // Set before NextAction, so End keeps the circles for the attack.
            targetChosen = true;
            gameManager.NextAction();
        }

        public override void Update()
        {
            base.Update();

            // Polled every frame, but the property setter only touches the tokens when the value
            // changes.
            ShowAttackButtons = player.ControlCenterActionPossible;
        }

        public override void End()
        {
            base.End();

            player.TokenMovement.EndMovement();
            foreach (var duelPlayer in gameManager.Players)
            {
                duelPlayer.ControlCenter.HideNinjaSwitcher();
            }
            ShowAttackButtons = false;

            foreach (var token in player.Tokens)
            {
                // Unsubscribing here stops later target choices from queuing attacks once the step
                // is over.
                token.MeleeAttackControl.EventMeleeAttackTargetChosen -= OnTargetChosen;

                // Without a chosen target, every circle is hidden. With one, the follow-up
                // InitiateMeleeAttack narrows them to the attacker.
                if (!targetChosen)
                {
                    token.ShowAttackCircle = false;
                    token.ShowAttackCircleTarget = false;
                }
            }
        }

        public override bool ControlCenterActionNeeded { get { return true; } }
        public override string ControlCenterActionDescription { get { return "1) Move a token.\n2) Choose an attack target."; } }
        public override string ControlCenterActionButtonLabel { get { return "Movement done,\nskip attacking"; } }
        public override bool IsSatisfied { get { return player.TokenMovement.StatusOkay; } }
        /// <summary>
        /// Mirrors attack-button visibility to every token's melee target renderer. The backing
        /// field starts false, so nothing is pushed until Update first sees an action as possible.
        /// </summary>
        protected bool ShowAttackButtons
        {
            get { return _showAttackButtons; }
            set
            {
                if (_showAttackButtons == value)
                {
                    return;
                }

                _showAttackButtons = value;
                foreach (var token in player.Tokens)
                {
                    token.MeleeAttackControl.MeleeAttackTargetRendererShowButtons = _showAttackButtons;
                }
            }
        }
    }
}
