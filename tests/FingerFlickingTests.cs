/*
 * Runs the FingerFlicking scene through TestHost, using tracker markers or, in the touch version,
 * touches. The tests check phases, scores and the GUI text that TestHost collects in Output.
 * Markers in both start fields move the game from preparing through starting to playing. Helpers
 * then put markers still, tap, or flick with touch 1 over two frames. Each test owns a TestHost in
 * a using block, built with a number no other test here uses.
 */
using System.Linq;
using Assets.Scripts.Game.FingerFlicking;
using Assets.Scripts.General;
using Assets.Scripts.Input;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FingerFlickingTests
    {
        /// <summary>
        /// These are table x values for the two start fields, passed to Tracker.SetMarker together
        /// with y 0.5. The other helpers place markers in world units through host.Put instead.
        /// </summary>
        private const float LeftField = 0.05f;
        private const float RightField = 0.95f;

        private static FGameManager Load(TestHost host, bool touchVersion = false)
        {
            host.Load("FingerFlicking", touchVersion);
            return FGameManager.Instance;
        }

        /// <summary>
        /// Red's id 0 goes under session 1 and Blue's id 10 under session 2. Frames are then sent
        /// until the phase is Playing.
        /// </summary>
        private static void StartPlaying(TestHost host, FGameManager game)
        {
            host.Tracker.SetMarker(1, 0, LeftField, 0.5f, 0);
            host.Tracker.SetMarker(2, 10, RightField, 0.5f, 0);
            host.Send(() => game.CurrentPhase == FGameManager.Phase.Playing, 300);
        }

        /// <summary>
        /// Puts a marker at a world point and keeps it there for a frame, so it lies still.
        /// </summary>
        private static void Put(TestHost host, int session, int id, Vector3 world)
        {
            host.Put(session, id, world);
            host.Send();
            host.Send();
        }

        [Fact]
        public void MarkerGameRunsFromPreparationToTheWinner()
        {
            using (TestHost host = new TestHost(3421))
            {
                FGameManager game = Load(host);
                Color background = Camera.main.backgroundColor;
                host.Tracker.SetMarker(1, 0, LeftField, 0.5f, 0);
                host.Tracker.SetMarker(2, 10, RightField, 0.5f, 0);
                // Filling both start fields moves the game to Starting, and a three-second
                // countdown is shown.
                host.Send(() => game.CurrentPhase == FGameManager.Phase.Starting);
                Assert.Contains("gui: Get ready!\nFlicking allowed in 3 seconds...", host.Output);

                // Lifting Blue's marker during the countdown sends the game back to Preparing.
                // Putting it back lets the game go on to Playing.
                host.Tracker.RemoveMarker(2);
                host.Send(() => game.CurrentPhase == FGameManager.Phase.Preparing);
                Assert.Equal(FGameManager.Phase.Preparing, game.CurrentPhase);
                host.Tracker.SetMarker(2, 10, RightField, 0.5f, 0);
                host.Send(() => game.CurrentPhase == FGameManager.Phase.Playing, 300);
                Assert.Contains("gui: Next token in 10 seconds...", host.Output);

                FScoreArea area = host.Find<FScoreArea>().First();
                // Red's id 0, still under its session 1, is put on the first score area.
                Put(host, 1, 0, area.transform.position);
                host.Seconds(2);
                FPlayer red = game.Players[0];
                Assert.Equal(area.ScorePerSecond, red.ScoreGainPerSecond);
                // Two seconds at ScorePerSecond give about twice the rate, and the 10% margin
                // absorbs frame timing.
                Assert.InRange(red.Score, 1.8f * area.ScorePerSecond, 2.2f * area.ScorePerSecond);
                Assert.Contains(string.Format("gui: Red: {0} (+{1}/s)", red.ScoreEffective, area.ScorePerSecond), host.Output);
                // The background leans toward the trailing player's colour, Blue's.
                Assert.True(Camera.main.backgroundColor.b > background.b && Camera.main.backgroundColor.b > Camera.main.backgroundColor.r);

                // Eight more seconds, about ten into play, bring the new-token offer. Thirty more
                // seconds reach the end, where Red wins.
                host.Seconds(8);
                Assert.Contains("gui: You can place 1 new tokens here!", host.Output);
                Assert.Contains("gui: Next token in 1 seconds...", host.Output);
                host.Seconds(30);
                Assert.Contains("gui: Game ends in 1 seconds...", host.Output);
                Assert.Equal(FGameManager.Phase.Ended, game.CurrentPhase);
                Assert.Contains("gui: Red wins!", host.Output);
            }
        }

        [Fact]
        public void MarkerFailureDuringPlayPausesUntilItClears()
        {
            using (TestHost host = new TestHost(3422))
            {
                FGameManager game = Load(host);
                StartPlaying(host, game);
                // Marker id 7 under session 5, put in the middle of the table, makes the game
                // pause and shows the Overlay.
                host.Tracker.SetMarker(5, 7, 0.5f, 0.5f, 0);
                host.Send(() => game.GamePaused);
                Assert.True(GameObject.FindObjectsOfType<Transform>().Single(t => t.name == "Overlay").gameObject.activeSelf);
                // While the game is paused the in-game step is 0.
                Assert.Equal(0, game.IngameDeltaTime);

                host.Tracker.RemoveMarker(5);
                host.Send(() => !game.GamePaused);
                Assert.False(game.GamePaused);
                // Once the game resumes, the in-game step equals one TestHost frame, compared to
                // four decimals.
                Assert.Equal(TestHost.FrameTime, game.IngameDeltaTime, 4);
            }
        }

        /// <summary>
        /// Converts a world point to table coordinates and sets touch 1 there for one frame. A call
        /// made while touch 1 is already down drags it.
        /// </summary>
        private static void Touch(TestHost host, Vector3 world)
        {
            Vector2 table = host.ToTuio(world);
            host.Tracker.SetTouch(1, table.x, table.y);
            host.Send();
        }

        private static void Tap(TestHost host, Vector3 world)
        {
            Touch(host, world);
            host.Tracker.ReleaseTouch(1);
            host.Send();
        }

        /// <summary>
        /// Presses at from, moves to from + by on the next frame, then releases. The flick
        /// therefore spans two touch frames and its vector is by.
        /// </summary>
        private static void Flick(TestHost host, Vector3 from, Vector3 by)
        {
            Touch(host, from);
            Touch(host, from + by);
            host.Tracker.ReleaseTouch(1);
            host.Send();
        }

        [Fact]
        public void TouchTokensArePlacedFlickedScoredAndVanish()
        {
            using (TestHost host = new TestHost(3424))
            {
                FGameManager game = Load(host, true);
                FTouchPlayerZone[] zones = host.Find<FTouchPlayerZone>().OrderBy(z => z.Player.Index).ToArray();
                // A tap on each player's touch zone places one token for that player, after which
                // the game can reach Playing.
                Tap(host, zones[0].transform.position);
                Tap(host, zones[1].transform.position);
                host.Send(() => game.CurrentPhase == FGameManager.Phase.Playing, 300);
                Assert.Equal(2, host.Find<FPlayerToken>().Length);

                FScoreArea area = host.Find<FScoreArea>().Where(a => a.transform.position.x < 0).OrderBy(a => a.transform.position.x).Last();
                FTouchTokenPhysical physical = host.Find<FTouchTokenPhysical>().Single(t => t.transform.position.x < 0);
                MarkerObject token = host.Find<FPlayerToken>().Single(t => t.Player == game.Players[0]).MarkerObject;
                // The flick's impulse is its length times 3 (forceMultiplier), and the token glides that
                // over the drag of 1.5, so twice the flick's length.
                Vector3 path = area.transform.position - physical.transform.position;
                Flick(host, physical.transform.position, path / 2);
                Assert.True(physical.Flicked);
                // One second in, the token is still gliding. After five seconds it has stopped
                // inside the area's radius, and a second later Red scores at the area's rate.
                host.Seconds(1);
                Assert.True(physical.rigidbody2D.velocity.magnitude > 0.1f);
                host.Seconds(4);
                Assert.True(physical.rigidbody2D.velocity.magnitude < 0.1f);
                Assert.True(Vector2.Distance(token.transform.position, area.transform.position) < area.Radius);
                host.Seconds(1);
                Assert.Equal(area.ScorePerSecond, game.Players[0].ScoreGainPerSecond);
                Assert.True(game.Players[0].Score > 0);

                host.Seconds(5);
                // Five more seconds pass before Red's zone is tapped again, which places a second
                // token.
                Tap(host, zones[0].transform.position);
                FTouchTokenPhysical second = host.Find<FTouchTokenPhysical>().Single(t => t != physical && t.transform.position.x < 0);
                // A short flick of 0.45 to the right is made. Two seconds later there is one
                // Vanish and only one Red token, so a Red token was removed.
                Flick(host, second.transform.position, new Vector3(0.45f, 0, 0));
                host.Seconds(2);
                Assert.True(second.Flicked);
                Assert.Single(host.Find<Assets.Scripts.Marker.Vanish>());
                Assert.Single(host.Find<FPlayerToken>(), t => t.Player == game.Players[0]);
            }
        }
    
        [Fact]
        public void TokensNeedTheStartFieldOnceKeepTheirStatusAndShareAnArea()
        {
            using (TestHost host = new TestHost(3425))
            {
                FGameManager game = Load(host);
                // The first player's field runs from x -8.9 to -6.9, less one token radius (0.4) inward.
                Put(host, 1, 0, new Vector3(-7.1f, 0));
                Assert.Contains("gui: Marker #0 currently\nnot accepted here", host.Output);
                Assert.Empty(host.Find<FPlayerToken>());
                // Worked example: the accepted band ends at -6.9 - 0.4 = -7.3. So -7.1 is refused
                // with a message, while -7.4 becomes a token.
                Put(host, 1, 0, new Vector3(-7.4f, 0));
                Assert.Single(host.Find<FPlayerToken>());
                // StartPlaying reuses session 1 and id 0, moving Red's marker to LeftField.
                StartPlaying(host, game);

                FScoreArea area = host.Find<FScoreArea>().OrderByDescending(a => a.ScorePerSecond).First();
                // Lifting Red's marker leaves only Blue's token. When the same id is put back on
                // the best area, well outside the start field, it is Active at once.
                host.Tracker.RemoveMarker(1);
                host.Send(() => host.Find<FPlayerToken>().Length == 1);
                Put(host, 1, 0, area.transform.position);
                FPlayerToken first = host.Find<FPlayerToken>().Single(t => t.MarkerObject.CurrentMarkerId == 0);
                Assert.Equal(FTokenStatus.Active, first.Status);

                host.Seconds(10);
                // A new id 1 under session 3 at (-8, 2), inside the band from -8.9 to -7.3, is
                // accepted after the ten seconds and is Active.
                Put(host, 3, 1, new Vector3(-8, 2));
                FPlayerToken second = host.Find<FPlayerToken>().Single(t => t.MarkerObject.CurrentMarkerId == 1);
                Assert.Equal(FTokenStatus.Active, second.Status);
                // Two Red tokens and one Blue token share the area, 0.1 to either side of its
                // centre. Two frames later Red is winning it.
                Put(host, 3, 1, area.transform.position + new Vector3(0.1f, 0));
                Put(host, 2, 10, area.transform.position - new Vector3(0.1f, 0));
                host.Step(2);
                Assert.Same(game.Players[0], area.CurrentWinningPlayer);
                // Each of the two counting tokens pulses with half the area's points (rate 1 + 1 a point).
                Assert.Equal(1 + area.ScorePerSecond / 2, second.GetComponentInChildren<ParticleSystem>().emissionRate);
            }
        }
    }
}
