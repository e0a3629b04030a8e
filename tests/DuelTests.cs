/*
 * Runs the Duel scene through TestHost. Each test loads the scene, feeds tracker markers and
 * touches, and steps single frames or simulated seconds. It then presses named buttons and checks
 * game state, the Log text of a player's control centre and the lines TestHost collects in Output.
 * Play and Apart build a board already past preparation and placement, so the later tests begin at
 * Red's first turn with two chosen tokens facing each other at the centre. Each test owns a
 * TestHost in a using block, built with a number no other test here uses.
 */
using System.Linq;
using Assets.Scripts.Game.Duel;
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.Game.Duel.UI;
using Assets.Scripts.General;
using Assets.Scripts.Gui;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DuelTests
    {
        /// <summary>
        /// DGameManager.Instance is read only after host.Load, so it refers to the manager of the
        /// scene just loaded. touchVersion is passed straight through to the host.
        /// </summary>
        private static DGameManager Load(TestHost host, bool touchVersion = false)
        {
            host.Load("Duel", touchVersion);
            return DGameManager.Instance;
        }

        /// <summary>
        /// Searches the whole hierarchy below root, inactive objects included (the true argument),
        /// and takes the first Transform with exactly that name. First throws if nothing matches,
        /// which fails the test.
        /// </summary>
        private static Transform Child(Component root, string name)
        {
            return root.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
        }

        /// <summary>
        /// Rebuilds a token's tracker session from its marker id by the convention the helpers use
        /// when they first put markers: session = id + 1. For example, Red's ids 0–4 map to
        /// sessions 1–5 and Blue's ids 10–14 map to sessions 11–15.
        /// </summary>
        private static int Session(DPlayerToken token)
        {
            return token.MarkerObject.CurrentMarkerId + 1;
        }

        /// <summary>
        /// Both players put their tokens in their zones, keep the powers as they lie and finish the
        /// preparation; Red starts; both place their tokens where the placement says.
        /// </summary>
        private static DGameManager Play(TestHost host, System.Func<DPlayerToken, Vector3> placement, bool touchVersion = false)
        {
            DGameManager game = Load(host, touchVersion);
            // Red's ids 0–4 form a row at y -2.4 and Blue's ids 10–14 a row at y 2.4. Both rows
            // run from x -4 to x 4 in steps of 2.
            for (int i = 0; i < 5; i++)
            {
                host.Put(1 + i, i, new Vector3(-4 + 2 * i, -2.4f));
                host.Put(11 + i, 10 + i, new Vector3(-4 + 2 * i, 2.4f));
            }
            host.Send();
            host.Send();
            host.Seconds(0.5f);
            foreach (DPlayer player in game.Players)
            {
                host.Press(Child(player.ControlCenter, "Done"));
            }
            // The chooser is pressed only after 1.2 seconds, the same wait the first test uses
            // before pressing it.
            host.Seconds(1.2f);
            host.Press(Child(host.Find<DStartingPlayerChooser>().Single(), "Red starts"));
            foreach (DPlayer player in game.Players)
            {
                // Each token is put again under its own session and id, now at the placement
                // position, so these positions replace the preparation rows.
                foreach (DPlayerToken token in player.Tokens)
                {
                    host.Put(Session(token), token.MarkerObject.CurrentMarkerId, placement(token));
                }
                // Players finish in list order, Red first, which matches the Red starts choice.
                // The first test shows that the Done of the player not on turn does not pass the
                // placement turn.
                host.Send();
                host.Send();
                host.Press(Child(player.ControlCenter, "Done"));
            }
            return game;
        }

        /// <summary>
        /// The token of the given class at the position, the others behind it; the marksman and the
        /// spy in line behind the middle, so that they see past a token there.
        /// </summary>
        private static Vector3 Apart(DPlayerToken token, DPlayerClass.Type type, Vector3 position)
        {
            // The array is indexed by the integer value of the class type, so the five entries
            // cover type values 0 to 4. Two entries share x 0, and the Spy's row at 3.2 lies
            // nearer the centre line than the 4.4 row. For example, a token of value 3 with
            // SideSign -1 goes to (1.35, -4.4).
            float[] columns = { -2.7f, 2.7f, 0, 1.35f, 0 };
            DPlayerClass.Type own = token.PlayerClass.ClassType;
            return own == type ? position : new Vector3(columns[(int)own], (own == DPlayerClass.Type.Spy ? 3.2f : 4.4f) * token.Player.SideSign);
        }

        /// <summary>
        /// Reads the Log TextMesh under the player's control centre. Several assertions match
        /// multi-line substrings of it, so they check the order of entries as well as their
        /// presence.
        /// </summary>
        private static string Log(DPlayer player)
        {
            return Child(player.ControlCenter, "Log").GetComponent<TextMesh>().text;
        }

        /// <summary>
        /// Single throws unless exactly one of the player's tokens has this class, so the test
        /// fails at once if classes were not dealt one each.
        /// </summary>
        private static DPlayerToken Token(DGameManager game, int playerIndex, DPlayerClass.Type type)
        {
            return game.Players[playerIndex].Tokens.Single(token => token.PlayerClass.ClassType == type);
        }

        /// <summary>
        /// Shifts a token by moving its marker relative to MarkerPosition, under the same session
        /// and id, then sends two frames.
        /// </summary>
        private static void Move(TestHost host, DPlayerToken token, Vector3 by)
        {
            host.Put(Session(token), token.MarkerObject.CurrentMarkerId, token.MarkerObject.MarkerPosition + by);
            host.Send();
            host.Send();
        }

        [Fact]
        public void PreparationAndPlacementLeadToPlay()
        {
            using (TestHost host = new TestHost(3431))
            {
                DGameManager game = Load(host);
                for (int i = 0; i < 5; i++)
                {
                    host.Put(1 + i, i, new Vector3(-4 + 2 * i, -2.4f));
                    host.Put(11 + i, 10 + i, new Vector3(-4 + 2 * i, 2.4f));
                }
                host.Send();
                host.Send();
                // After the two frames the two rows count as tokens and the first preparation
                // instruction is printed.
                Assert.Contains("text Player(Clone)/ControlCenter/PhaseDescription: Assign power tokens\nto your pawns.", host.Output);
                // A token lifted for a second and put back gets a class again; each class is held once.
                host.Tracker.RemoveMarker(1);
                host.Send();
                // RemoveMarker drops session 1 (id 0, the token at x -4). One second passes before
                // the same session and id are put back at the same spot.
                host.Seconds(1);
                host.Put(1, 0, new Vector3(-4, -2.4f));
                host.Send();
                host.Send();
                // A distinct count of 5 shows that no class was lost or doubled when the token
                // came back.
                Assert.Equal(5, game.Players[0].Tokens.Select(t => t.PlayerClass.ClassType).Distinct().Count());
                // left is the token that came back at x -4. It starts at level 1 before any power
                // is dragged.
                DPlayerToken left = game.Players[0].Tokens.OrderBy(t => t.transform.position.x).First();
                Assert.Equal(1, left.Level);

                // Dragging the first power to the right end gives the leftmost token the second power.
                DDragablePower power = host.Find<DDragablePower>().Where(p => p.Player == game.Players[0]).OrderBy(p => p.transform.position.x).First();
                // The drag runs over three frames: touch 1 presses at the power's table point,
                // moves to 6 world units right, then releases.
                Vector2 from = host.ToTuio(power.transform.position);
                Vector2 to = host.ToTuio(power.transform.position + new Vector3(6, 0));
                host.Tracker.SetTouch(1, from.x, from.y);
                host.Send();
                host.Tracker.SetTouch(1, to.x, to.y);
                host.Send();
                host.Tracker.ReleaseTouch(1);
                host.Send();
                Assert.Equal(2, left.Level);
                // The status line prints health as current/max. Both numbers equal the new
                // MaxHealthValue after the level change, for example 12/12 for a maximum of 12.
                Assert.Contains(string.Format("StatusLine(Clone): {0}/{0}", left.MaxHealthValue), host.Output);

                host.Press(Child(game.Players[0].ControlCenter, "Done"));
                // After a single Done the player only waits; the phase moves on once the other
                // player's Done is pressed too.
                Assert.Equal("Wait for the other\nplayer to finish.", Child(game.Players[0].ControlCenter, "PhaseDescription").GetComponent<TextMesh>().text);
                host.Press(Child(game.Players[1].ControlCenter, "Done"));
                Assert.Contains("text StartingPlayerChooser/Blue starts/Label: Blue\nstarts", host.Output);
                host.Seconds(1.2f);
                host.Press(Child(host.Find<DStartingPlayerChooser>().Single(), "Random"));
                Assert.Equal(DGameManager.Phase.Placement, game.CurrentPhase);
                // first is whichever player the Random button picked, and the following steps work
                // for either one.
                DPlayer first = game.Players[game.CurrentTurnPlayerIndex];

                // Pressing Done for the player not on turn leaves the turn where it is.
                host.Press(Child(first.OtherPlayer.ControlCenter, "Done"));
                Assert.Same(first, game.Players[game.CurrentTurnPlayerIndex]);
                // A token next to an enemy token keeps Done away until it moves off again.
                DPlayerToken placed = first.Tokens.First();
                // For a player with SideSign -1, y goes from -2.4 to 1.2, which is 1.2 short of
                // the enemy token at 2.4 in the same column. The next Move brings it to -1.4.
                Move(host, placed, new Vector3(0, first.SideSign * -3.6f));
                Assert.False(game.AllKeepClearZonesOkay);
                Assert.False(Child(first.ControlCenter, "Done").gameObject.activeInHierarchy);
                Move(host, placed, new Vector3(0, first.SideSign * 2.6f));
                Assert.True(Child(first.ControlCenter, "Done").gameObject.activeInHierarchy);
                // Finishing placement locks the placed token (Moveable false) and hands the
                // placement turn to the other player.
                host.Press(Child(first.ControlCenter, "Done"));
                Assert.False(placed.Moveable);
                Assert.Same(first.OtherPlayer, game.Players[game.CurrentTurnPlayerIndex]);
                host.Press(Child(first.OtherPlayer.ControlCenter, "Done"));
                // Once both players have placed, play starts with the player who placed first, and
                // that player's Log announces the turn.
                Assert.Equal(DGameManager.Phase.Play, game.CurrentPhase);
                Assert.Same(first, game.Players[game.CurrentTurnPlayerIndex]);
                Assert.Contains("--- Your turn starts. ---", Log(first));
            }
        }

        [Fact]
        public void TurnShootsMovesAttacksWithCounterAndPasses()
        {
            using (TestHost host = new TestHost(3432))
            {
                // Red's attacker and Blue's guard both go to x 0 at y = SideSign, so they are two
                // units apart when the sides have opposite signs. Every other token goes behind.
                DGameManager game = Play(host, token => Apart(token, token.Player.Index == 0 ? DPlayerClass.Type.Attacker : DPlayerClass.Type.Guard,
                    new Vector3(0, token.Player.SideSign)));
                DPlayer red = game.Players[0];
                DPlayerToken attacker = Token(game, 0, DPlayerClass.Type.Attacker);
                DPlayerToken guard = Token(game, 1, DPlayerClass.Type.Guard);
                // The 1.2 seconds let the automatic start-of-turn actions run before the intel and
                // the log are read.
                host.Seconds(1.2f);
                // Red's intel line on the guard shows what the spy saw and what the shot did.
                Assert.Contains("Intel/IntelLine1/Level: 2\n", host.Output);
                Assert.Contains("Intel/IntelLine1/DamageTaken: 3-5\n", host.Output);
                // Queued in order: the spy's sight check, then the shots, then the movement.
                Assert.Contains("Spy says:\"#2 is a level 2 Guard\".\nMarksman shot at #2 for 3-5 damage", Log(red));
                int afterShot = guard.HealthValue;
                // The shot's damage falls anywhere in 3–5, so the check is a range.
                Assert.InRange(guard.MaxHealthValue - afterShot, 3, 5);

                // The marker moves half a unit sideways, and the two-decimal check shows the token
                // followed it.
                Move(host, attacker, new Vector3(0.5f, 0));
                Assert.Equal(0.5f, attacker.transform.position.x, 2);
                // The attack button is a child named Attack(Clone) under the attacker. The 2.5
                // seconds let both the attack and the counterattack resolve.
                host.Press(Child(attacker, "Attack(Clone)"));
                host.Seconds(2.5f);
                // The counterattack is inserted right after the attack that caused it.
                Assert.Contains("Attacker attacked #2 for 2 damage\n#2 counterattacked for", Log(red));
                // The attack does exactly 2 damage here, so the guard's health is its value after
                // the shot minus 2.
                Assert.Equal(afterShot - 2, guard.HealthValue);
                Assert.True(attacker.HealthValue < attacker.MaxHealthValue);

                // No Done is pressed: three more seconds end Red's turn on their own, and player 1
                // is on turn.
                host.Seconds(3);
                Assert.Equal(1, game.CurrentTurnPlayerIndex);
                Assert.Contains("--- Your turn starts. ---", Log(red.OtherPlayer));
            }
        }
    
        /// <summary>
        /// Loops over a copy of Tokens, so changes to the sequence while markers are removed do not
        /// disturb the loop. Send with a condition then keeps sending frames until the player has
        /// no tokens.
        /// </summary>
        private static void Release(TestHost host, DPlayer player)
        {
            foreach (DPlayerToken token in player.Tokens.ToList())
            {
                host.Tracker.RemoveMarker(Session(token));
            }
            host.Send(() => !player.HasTokens);
        }

        [Fact]
        public void DeadTokensGoForGoodAndThePlayerLeftStandingWins()
        {
            using (TestHost host = new TestHost(3433))
            {
                // Red's attacker and Blue's marksman meet at the centre, and all other tokens are
                // placed behind.
                DGameManager game = Play(host, token => Apart(token, token.Player.Index == 0 ? DPlayerClass.Type.Attacker : DPlayerClass.Type.Marksman,
                    new Vector3(0, token.Player.SideSign)));
                DPlayer red = game.Players[0];
                DPlayerToken marksman = Token(game, 1, DPlayerClass.Type.Marksman);
                // Red's marksman shoots Blue's at the start of the turn; Red then skips attacking.
                host.Seconds(1.5f);
                Assert.True(marksman.Dead);
                host.Press(Child(red.ControlCenter, "Done"));
                // The token is already Dead mid-turn, but it is removed only after Red's Done and
                // three seconds. At that point both logs report the death.
                host.Seconds(3);
                Assert.Contains("#1 died.", Log(red));
                Assert.Contains("Marksman died.", Log(red.OtherPlayer));
                // == null here uses UnityEngine.Object equality, which is true for a destroyed
                // object even while the test still holds the reference.
                Assert.True(marksman == null);
                Assert.Equal(4, red.OtherPlayer.Tokens.Count());

                // Marker id 10, one of Blue's original ids, is put under a new session 30 on
                // Blue's row. It brings no new token and prints no message about marker #10.
                host.Put(30, 10, new Vector3(0, 2.4f));
                host.Send();
                host.Send();
                Assert.Equal(4, red.OtherPlayer.Tokens.Count());
                Assert.DoesNotContain("Marker with ID #10", host.Output);

                // With every Blue marker lifted, Blue has no tokens left. After Blue's Done and
                // three seconds the game ends with Red as winner.
                Release(host, red.OtherPlayer);
                host.Press(Child(red.OtherPlayer.ControlCenter, "Done"));
                host.Seconds(3);
                Assert.Equal(DGameManager.Phase.Ended, game.CurrentPhase);
                Assert.Contains("text TurnIndicator/PlacementText0: Red wins!", host.Output);
                Assert.Contains("sound gameOver", host.Output);
            }
        }

        [Fact]
        public void NinjaJumpsAwayFromAShotAndSwitchesClassOnlyOnce()
        {
            using (TestHost host = new TestHost(3434))
            {
                // Red's attacker and Blue's ninja go to x 0 at 1.1 times SideSign, which puts them
                // 2.2 apart for opposite signs.
                DGameManager game = Play(host, token => Apart(token, token.Player.Index == 0 ? DPlayerClass.Type.Attacker : DPlayerClass.Type.Ninja,
                    new Vector3(0, token.Player.SideSign * 1.1f)));
                DPlayer red = game.Players[0];
                DPlayerToken ninja = Token(game, 1, DPlayerClass.Type.Ninja);
                // Red's marksman aims at Blue's ninja, which may jump away first.
                host.Send(() => red.OtherPlayer.CurrentPlayAction != null);
                Assert.Contains("sound ninjaJumpAwayPrompt", host.Output);
                Assert.Contains("Ranged Attack!\nJump away!", host.Output);
                Vector3 before = ninja.transform.position;
                // The ninja's marker moves 0.45 up in y and the token follows to two decimals.
                // Blue's Done then ends the jump.
                Move(host, ninja, new Vector3(0, 0.45f));
                Assert.Equal(before.y + 0.45f, ninja.transform.position.y, 2);
                host.Press(Child(red.OtherPlayer.ControlCenter, "Done"));
                host.Seconds(1.5f);
                // After 1.5 seconds Red's turn has moved on to the movement step.
                Assert.Contains("1) Move a token.", host.Output);

                // While Red moves, Blue's ninja trades its class with Blue's guard through the switcher.
                DPlayerToken guard = Token(game, 1, DPlayerClass.Type.Guard);
                // The levels are saved first because the switch swaps both classes and levels
                // between the two tokens.
                int ninjaLevel = ninja.Level;
                int guardLevel = guard.Level;
                Transform switcher = Child(red.OtherPlayer.ControlCenter, "Ninja");
                Assert.True(switcher.gameObject.activeInHierarchy);
                // The drag goes from Blue's Ninja switcher to the Guard entry of Blue's control
                // centre, over three frames.
                Vector2 from = host.ToTuio(switcher.position);
                Vector2 to = host.ToTuio(Child(red.OtherPlayer.ControlCenter, "Guard").position);
                host.Tracker.SetTouch(1, from.x, from.y);
                host.Send();
                host.Tracker.SetTouch(1, to.x, to.y);
                host.Send();
                host.Tracker.ReleaseTouch(1);
                host.Send();
                host.Seconds(0.5f);
                Assert.Equal(DPlayerClass.Type.Guard, ninja.PlayerClass.ClassType);
                Assert.Equal(DPlayerClass.Type.Ninja, guard.PlayerClass.ClassType);
                Assert.Equal(guardLevel, ninja.Level);
                Assert.Equal(ninjaLevel, guard.Level);
                Assert.Contains("Ninja switched classes with Guard.", Log(red.OtherPlayer));
                // The switcher is hidden after one use, and calling ShowNinjaSwitcher again does
                // not bring it back.
                Assert.False(switcher.gameObject.activeInHierarchy);
                red.OtherPlayer.ControlCenter.ShowNinjaSwitcher();
                Assert.False(switcher.gameObject.activeInHierarchy);
            }
        }
    
        [Fact]
        public void TouchVersionDragsVirtualMarkersOnEachPlayersOwnHalf()
        {
            using (TestHost host = new TestHost(3435))
            {
                DGameManager game = Load(host, true);
                // In the touch version three frames are enough for each player's five virtual
                // tokens to exist without any tracker markers.
                host.Step(3);
                Assert.Equal(5, game.Players[0].Tokens.Count());
                Assert.Equal(5, game.Players[1].Tokens.Count());
                Assert.Equal(0, Camera.main.cullingMask);
                Assert.False(game.HideTokenInfoWhenMoving);
                // Each player's view shows the enemy number of the other player's tokens.
                DPlayerToken red = game.Players[0].Tokens.First();
                Assert.Equal(game.Players[1].PlayerLayer, Child(red, "TouchNumberEnemy").gameObject.layer);
                Assert.Equal(game.Players[0].PlayerLayer, Child(red, "TouchNumberFriendly").gameObject.layer);
                foreach (DPlayer player in game.Players)
                {
                    host.Press(Child(player.ControlCenter, "Done"));
                }
                host.Seconds(1.2f);
                host.Press(Child(host.Find<DStartingPlayerChooser>().Single(), "Red starts"));
                Assert.Equal(DGameManager.Phase.Placement, game.CurrentPhase);

                // Red's finger drags its token rightwards; past the middle of the table it is ignored.
                DPlayerToken token = game.Players[0].Tokens.OrderBy(t => t.transform.position.x).Last();
                Vector3 start = token.transform.position;
                // Nine frames move touch 1 from the token's start to 4 units right in steps of
                // 0.5. The token ends within half a unit of x 0, and its y stays the same.
                for (int step = 0; step <= 8; step++)
                {
                    Vector2 touch = host.ToTuio(start + new Vector3(0.5f * step, 0));
                    host.Tracker.SetTouch(1, touch.x, touch.y);
                    host.Send();
                }
                host.Tracker.ReleaseTouch(1);
                host.Send();
                Assert.InRange(token.transform.position.x, -0.5f, 0.5f);
                Assert.Equal(start.y, token.transform.position.y, 2);

                // Red presses Done first, then Blue, and play begins.
                host.Press(Child(game.Players[0].ControlCenter, "Done"));
                host.Press(Child(game.Players[1].ControlCenter, "Done"));
                Assert.Equal(DGameManager.Phase.Play, game.CurrentPhase);
            }
        }
    
        [Fact]
        public void IntelAboutSwitchedTokensIsMarkedCorruptedWhenTheyAreIdentifiedAgain()
        {
            using (TestHost host = new TestHost(3436))
            {
                // Every class except the attacker goes behind, and the two attackers face each
                // other at y = 2 × SideSign.
                DGameManager game = Play(host, token => Apart(token, DPlayerClass.Type.Attacker, new Vector3(0, token.Player.SideSign * 2)));
                DPlayer red = game.Players[0];
                DPlayerToken ninja = Token(game, 1, DPlayerClass.Type.Ninja);
                DPlayerToken guard = Token(game, 1, DPlayerClass.Type.Guard);
                // Finds the DamageTaken text in Red's intel line for a token, chosen by the
                // token's LocalMarkerIndex. Inactive children are searched as well.
                System.Func<DPlayerToken, TextMesh> damageTaken = token => Child(red.ControlCenter, "IntelLine" + token.LocalMarkerIndex)
                    .GetComponentsInChildren<TextMesh>(true).First(t => t.name == "DamageTaken");

                // The ninja is identified before the switch, so Red holds intel on it as a ninja.
                // Right after the switch its text is still white.
                ninja.IdentifiedBySelf();
                red.OtherPlayer.ControlCenter.NinjaSwitch(ninja, guard);
                Assert.Equal(Color.white, damageTaken(ninja).color);
                // Red knew the token as a ninja; now it is a guard, so what Red knows of it is corrupted.
                ninja.IdentifiedBySelf();
                Assert.Equal(Color.red, damageTaken(ninja).color);
                Assert.Contains(string.Format("Ninja switch: {0} is no longer a Ninja.", ninja.GetPublicName(red)), Log(red));
                // The other token's corruption waits until Red first identifies it.
                Assert.Equal(Color.white, damageTaken(guard).color);
                // Identifying the former guard, which is now the ninja, turns its line red too.
                guard.IdentifiedBySelf();
                Assert.Equal(Color.red, damageTaken(guard).color);
            }
        }
    }
}
