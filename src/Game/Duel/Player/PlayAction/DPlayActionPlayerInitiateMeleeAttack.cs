/*
 * Resolves the start of a melee attack in one tick. It queues either a jump-away step for the
 * defender or the melee attack itself, then narrows the attacking player's circle display to the
 * attacker and its target. Counterattacks come through here too, with the roles swapped.
 */
using Assets.Scripts.Game.Duel.Other;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    public class DPlayActionPlayerInitiateMeleeAttack : DPlayActionPlayerNonContinuous
    {
        private DPlayerToken attacker;
        private readonly DPlayerToken target;
        private readonly bool isCounterattack;

        public DPlayActionPlayerInitiateMeleeAttack(DPlayerToken attacker, DPlayerToken target, bool isCounterattack)
            : base(attacker.Player)
        {
            this.attacker = attacker;
            this.target = target;
            this.isCounterattack = isCounterattack;
        }

        protected override void Execute()
        {
            // Only the defender's class decides, so even a counterattack lets the original
            // attacker jump away if its class allows it. The attacker's melee range is passed on
            // for the reach check after the jump.
            var jumpBefore = target.PlayerClass.JumpAwayBeforeAttack;
            if (jumpBefore)
            {
                gameManager.InsertNextPlayActions(new DPlayAction[]
                {
                    new DPlayActionPlayerJumpAwayBeforeMeleeAttack(attacker, target, attacker.MeleeAttackControl.MeleeAttackRange, isCounterattack)
                });
            }
            else
            {
                gameManager.InsertNextPlayActions(new DPlayAction[]
                {
                    new DPlayActionPlayerMeleeAttack(attacker, target, isCounterattack)
                });
            }
            foreach (var otherToken in player.Tokens)
            {
                otherToken.ShowAttackCircleTarget = otherToken == attacker;
                if (otherToken == attacker)
                {
                    otherToken.MeleeAttackControl.SetMeleeAttackRendererTargets(new DTargetPlayerToken[] { new DTargetPlayerToken(target) });
                }
            }
        }
    }
}
