/*
 * Tests the Spaceship game through a TestHost: building ships from markers and dragged palette
 * parts, starting rounds, enemy waves, shields, repairs, pausing on marker failures, touch
 * controls and the debug logs. Play chains the helpers. It loads the scene, puts a ship marker at
 * the origin with one part marker per requested kind around it, drags each kind from the palette
 * onto its part, and presses the start button. Drags and marker moves go through the fake tracker,
 * so every step needs a Send or Step before the scene reacts.
 */
using System.Linq;
using Assets.Scripts.Game.Spaceship;
using Assets.Scripts.Game.Spaceship.Module;
using Assets.Scripts.Game.Spaceship.Player;
using Assets.Scripts.Game.Spaceship.UI;
using Assets.Scripts.General;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SpaceshipTests
    {
        private static SGameManager Load(TestHost host, bool touchVersion = false)
        {
            host.Load("Spaceship", touchVersion);
            return SGameManager.Instance;
        }

        /// <summary>
        /// Moves touch 1 through five points, at 0, 1/4, 1/2, 3/4 and all of the way, with one Send
        /// each, then releases. The part therefore sees a continuous drag rather than a jump.
        /// </summary>
        private static void Drag(TestHost host, Vector3 from, Vector3 to)
        {
            for (int step = 0; step <= 4; step++)
            {
                Vector2 touch = host.ToTuio(Vector3.Lerp(from, to, step / 4f));
                host.Tracker.SetTouch(1, touch.x, touch.y);
                host.Send();
            }
            host.Tracker.ReleaseTouch(1);
            host.Send();
        }

        /// <summary>
        /// Takes the palette slot below y = 0 whose child entity name ends with the kind. Single
        /// requires exactly one such slot.
        /// </summary>
        private static SDragableSpaceshipPartEntity Palette(TestHost host, string kind)
        {
            return host.Find<SDragableSpaceshipPartEntity>()
                .Single(d => d.GetComponentInChildren<SEntity>().name.EndsWith(kind) && d.transform.position.y < 0);
        }

        private static Transform StartButton(TestHost host)
        {
            // Returns null while no start button exists, so the tests can assert on its presence.
            return host.Find<SStartGameButton>().SingleOrDefault()?.transform;
        }

        /// <summary>
        /// A ship at the middle with a part beside it for each kind given, dragged from the palette; then the start.
        /// </summary>
        private static SGameManager Play(TestHost host, params string[] kinds)
        {
            // The ship uses id 20 at the origin, and part i uses id 30 + i. Two Sends create the
            // parts before dragging, and a Step after the drags lets the start button appear.
            SGameManager game = Load(host);
            host.Put(1, 20, Vector3.zero);
            for (int i = 0; i < kinds.Length; i++)
            {
                host.Put(2 + i, 30 + i, PartPosition(i));
            }
            host.Send();
            host.Send();
            for (int i = 0; i < kinds.Length; i++)
            {
                Drag(host, Palette(host, kinds[i]).transform.position, PartPosition(i));
            }
            host.Step();
            host.Press(StartButton(host));
            return game;
        }

        /// <summary>
        /// Rotates (1.5, 0) by 90 degrees per index: 0 gives (1.5, 0), 1 gives (0, 1.5), 2 gives
        /// (-1.5, 0) and 3 gives (0, -1.5). Each part sits 1.5 units from a ship at the origin, on
        /// its own side.
        /// </summary>
        private static Vector3 PartPosition(int index)
        {
            return Quaternion.Euler(0, 0, 90 * index) * new Vector3(1.5f, 0);
        }

        [Fact]
        public void PartsGetTheirEntitiesAndOnlyShipsWithReadyPartsStart()
        {
            using (TestHost host = new TestHost(3441))
            {
                // The part lies within reach of the palette's Shooter slot, which is refilled during the drag.
                SGameManager game = Load(host);
                host.Put(1, 20, Vector3.zero);
                host.Put(2, 30, new Vector3(1.5f, -1.5f));
                host.Send();
                host.Send();
                Assert.Contains("text SpaceshipPart(Clone)/Unassigned/Empty: drag a part here", host.Output);
                Assert.Null(StartButton(host));

                // Dropping a Shooter onto the empty part gives the part a Shooter entity.
                Drag(host, Palette(host, "Shooter").transform.position, new Vector3(1.5f, -1.5f));
                SSpaceshipPart part = host.Find<SSpaceshipPart>().Single();
                Assert.StartsWith("SpaceshipPartEntityShooter", part.SpaceshipPartEntity.name);
                // The slot gives a piece for every drag.
                Drag(host, Palette(host, "Shooter").transform.position, new Vector3(-6, 2));
                Drag(host, Palette(host, "Shooter").transform.position, new Vector3(-6, 2));
                host.Step();
                Assert.NotNull(StartButton(host));

                // A part within reach of two ships is not ready.
                host.Put(3, 21, new Vector3(3, 0));
                host.Send();
                host.Send();
                Assert.False(part.Ready);
                Assert.Null(StartButton(host));
                host.Tracker.RemoveMarker(3);
                host.Send(() => StartButton(host) != null);

                host.Press(StartButton(host));
                Assert.Equal(SGameManager.Phase.Playing, game.CurrentPhase);
                Assert.True(game.AllPlayersPreparationsComplete);
                Assert.Equal("Spaceship Part #1-1 (Shooter)", part.name);
                Assert.Equal("Spaceship #1", host.Find<SSpaceship>().Single().name);
                // Only output written after the start is searched, so the shot sound within 3.6
                // seconds must come from the running round.
                int started = host.Output.Length;
                host.Seconds(3.6f);
                Assert.Contains("sound projectileFiredPlayer0", host.Output.Substring(started));

                // The part marker keeps its entity for the next round.
                Application.LoadLevel("Spaceship");
                host.Step(2);
                host.Send(() => host.Find<SSpaceshipPart>().Length == 1);
                Assert.StartsWith("SpaceshipPartEntityShooter", host.Find<SSpaceshipPart>().Single().SpaceshipPartEntity.name);
            }
        }

        [Fact]
        public void WavesAttackTheShipUntilItIsDestroyedWithItsParts()
        {
            using (TestHost host = new TestHost(3442))
            {
                // Places Shooter at (1.5, 0), Shield at (0, 1.5) and Laser at (-1.5, 0) around the
                // ship.
                SGameManager game = Play(host, "Shooter", "Shield", "Laser");
                host.Step();
                Transform laser = host.Find<SSpaceshipPart>().Single(p => p.SpaceshipPartEntity.name.StartsWith("SpaceshipPartEntityLaser"))
                    .GetComponentsInChildren<Transform>(true).Single(t => t.name == "LaserLine");
                SEnemy[] enemies = host.Find<SEnemy>();
                Assert.NotEmpty(enemies);
                // Every enemy starts outside the visible play area.
                Assert.All(enemies, enemy => Assert.False(ScreenManager.Instance.VisibleIngameRect.Contains(enemy.transform.position)));

                SEntity shipEntity = host.Find<SSpaceship>().Single().GetComponentInChildren<SEntity>();
                // Lets up to 60 seconds pass until the first score.
                host.Seconds(60, () => game.Score > 0);
                Assert.Contains("sound projectileFiredPlayer0", host.Output);
                Assert.True(game.Score > 0);
                host.Step();
                Assert.Contains("gui: Score: " + game.Score, host.Output);
                host.Seconds(30, () => laser.gameObject.activeInHierarchy);
                Assert.True(laser.gameObject.activeInHierarchy);
                // The lit laser hits only what lies on its line, and ends far out when nothing lies there.
                Transform[] parts = laser.parent.GetComponentsInChildren<Transform>(true);
                Transform muzzle = parts.Single(t => t.name == "Muzzle"), hit = parts.Single(t => t.name == "Target");
                // For up to 60 frames while the laser is lit, the target must lie either 100 units
                // along muzzle.right or on that line. The cross product of the direction with the
                // offset is near zero only on the line; for example, right (1, 0) and offset (3,
                // 0.005) give 0.005.
                for (int frame = 0; frame < 60 && laser.gameObject.activeInHierarchy; frame++)
                {
                    host.Step();
                    Vector3 end = hit.position, along = end - muzzle.position;
                    Assert.True(Vector3.Distance(end, muzzle.position + muzzle.right * 100) < 0.01f || Mathf.Abs(muzzle.right.x * along.y - muzzle.right.y * along.x) < 0.01f);
                }
                host.Seconds(300, () => game.CurrentPhase == SGameManager.Phase.Ended);
                Assert.Contains("sound hitPlayer0", host.Output);
                Assert.Contains("gui: Game Over", host.Output);
                Assert.Empty(host.Find<SSpaceshipPart>());

                // The destroyed ship and parts keep their markers from coming back.
                host.Put(9, 20, new Vector3(-3, 0));
                host.Send();
                host.Send();
                Assert.Empty(host.Find<SSpaceship>());
            }
        }
    
        [Fact]
        public void ShieldLayersGoOneAHitWithPausesBetweenAndAreRechargedAndRepaired()
        {
            using (TestHost host = new TestHost(3443))
            {
                // The repairer lies across the ship from the shield, out of the shield's reach.
                SGameManager game = Play(host, "Shield", "Laser", "Repairer");
                SSpaceshipPart part = host.Find<SSpaceshipPart>().Single(p => p.name.EndsWith("(Shield)"));
                SEntity ship = host.Find<SSpaceship>().Single().GetComponentInChildren<SEntity>();
                // One hit on the ship leaves a missing layer for the repairer to mend.
                ship.TakeDamage();
                SEntity shield = part.SpaceshipPartEntity;
                // The shield starts with 2 layers. A hit takes one and makes it invincible, so the
                // second hit at once changes nothing.
                Assert.Equal(2, shield.CurrentShieldPower);
                shield.TakeDamage();
                Assert.Equal(1, shield.CurrentShieldPower);
                Assert.True(shield.IsInvincible);
                shield.TakeDamage();
                Assert.Equal(1, shield.CurrentShieldPower);

                // Invincibility ends within 1.05 seconds. After another 1.05 seconds, the shield
                // has recharged and the ship is repaired to its full shield.
                host.Seconds(1.05f);
                Assert.False(shield.IsInvincible);
                host.Seconds(1.05f);
                Assert.Contains("sound shieldRechargesPlayer", host.Output);
                // The repairer beside the ship mends the ship's lost layer.
                Assert.Contains("sound repairerRepairsPlayer", host.Output);
                Assert.True(ship.HasMaxShield);

                // Each hit after the pause takes a layer; a hit with no layer left destroys the part.
                for (int hit = 0; hit < 6 && shield.Alive; hit++)
                {
                    int before = shield.CurrentShieldPower;
                    shield.TakeDamage();
                    Assert.True(!shield.Alive || shield.CurrentShieldPower == before - 1);
                    host.Seconds(1.05f);
                }
                Assert.False(shield.Alive);
                Assert.True(part == null);
                Assert.Contains("sound destroyedPlayer", host.Output);
            }
        }
    
        [Fact]
        public void MarkerFailureDuringPlayPausesUntilItClears()
        {
            using (TestHost host = new TestHost(3444))
            {
                // The single laser part sits at PartPosition(0), which is (1.5, 0).
                SGameManager game = Play(host, "Laser");
                Transform[] laser = host.Find<SSpaceshipPart>().Single().GetComponentsInChildren<Transform>(true);
                Transform line = laser.Single(t => t.name == "LaserLine"), hit = laser.Single(t => t.name == "Target"), muzzle = laser.Single(t => t.name == "Muzzle");
                host.Seconds(60, () => line.gameObject.activeInHierarchy);
                // An id-21 ship marker during play is not accepted, and that pauses the game with
                // zero in-game delta time.
                host.Put(9, 21, new Vector3(-5, 3));
                host.Send(() => game.GamePaused);
                host.Step();
                Assert.Equal(0, game.IngameDeltaTime);
                Assert.Contains("gui: Marker #21 currently\nnot accepted here", host.Output);
                // Turned where nothing lies, the lit laser ends 100 units out from its muzzle.
                Vector2 part = host.ToTuio(PartPosition(0));
                // Tries 24 directions, 15 degrees apart. For each direction, it takes the smallest
                // side distance from the ray to any enemy or projectile, counting things behind
                // the part (negative dot product) as 99, and 99 if there are none. It picks the
                // direction with the largest clearance. For example, direction (1, 0) with an
                // object at offset (2, 0.3) scores 0.3, while one at (-2, 0) scores 99.
                Vector3 open = Enumerable.Range(0, 24).Select(i => Quaternion.Euler(0, 0, 15 * i) * Vector3.right)
                    .OrderByDescending(d => host.Find<SEnemy>().Cast<Component>().Concat(host.Find<SProjectile>()).Select(c => c.transform.position - PartPosition(0))
                        .Select(v => d.x * v.x + d.y * v.y < 0 ? 99 : Mathf.Abs(d.x * v.y - d.y * v.x)).DefaultIfEmpty(99).Min()).First();
                // The angle is negated because the tracker angle turns opposite to world z. The
                // part position is unchanged, so only its heading moves, and the laser follows
                // even while paused.
                host.Tracker.SetMarker(2, 30, part.x, part.y, -Mathf.Atan2(open.y, open.x) * Mathf.Rad2Deg);
                host.Send();
                Assert.Equal(0, Vector3.Distance(hit.position, muzzle.position + muzzle.right * 100), 1);
                // During the pause the lit laser is turned onto an enemy.
                Vector3 aim = host.Find<SEnemy>().First().transform.position - PartPosition(0);
                host.Tracker.SetMarker(2, 30, part.x, part.y, -Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg);
                host.Send();
                Assert.Contains(host.Find<SEnemy>(), e => Vector3.Distance(e.transform.position, hit.position) < 0.6f);
                // Nothing spawns, moves or is destroyed while the game is paused.
                SEnemy[] enemies = host.Find<SEnemy>();
                Vector3[] positions = enemies.Select(e => e.transform.position).ToArray();
                int score = game.Score;
                host.Seconds(15);
                Assert.Equal(enemies, host.Find<SEnemy>());
                Assert.Equal(positions, enemies.Select(e => e.transform.position));
                Assert.Equal(score, game.Score);
                host.Tracker.RemoveMarker(9);
                host.Send(() => !game.GamePaused);
                Assert.False(game.GamePaused);
                host.Seconds(15);
                Assert.NotEqual(score, game.Score);
            }
        }

        [Fact]
        public void TouchVersionMovesShipsWithOneFingerAndTurnsThemWithTwo()
        {
            using (TestHost host = new TestHost(3445))
            {
                // The touch version builds two ships and six parts with no markers.
                SGameManager game = Load(host, true);
                host.Step(3);
                Assert.Equal(2, game.Spaceships.Count);
                Assert.Equal(6, host.Find<SSpaceshipPart>().Length);
                SSpaceship ship = game.Spaceships.OrderBy(s => s.transform.position.x).First();
                Vector3 start = ship.transform.position;

                // One finger starts on the leftmost ship and moves in 0.5-unit steps up to 1.5
                // units right, with each point sent twice. The ship ends 1.5 units further right.
                foreach (Vector3 to in new[] { start, start + new Vector3(0.5f, 0), start + new Vector3(1, 0), start + new Vector3(1.5f, 0) })
                {
                    Vector2 touch = host.ToTuio(to);
                    host.Tracker.SetTouch(1, touch.x, touch.y);
                    host.Send();
                    host.Send();
                }
                host.Tracker.ReleaseTouch(1);
                host.Send();
                host.Send();
                Assert.Equal(start.x + 1.5f, ship.transform.position.x, 1);

                // Two fingers sit 0.3 units on either side of the centre, and their line turns
                // through 0, 30, 60 and 90 degrees. The ship ends at 90 degrees with its centre
                // unchanged.
                Vector3 center = ship.transform.position;
                float[] angles = { 0, 30, 60, 90 };
                foreach (float angle in angles)
                {
                    Vector3 offset = Quaternion.Euler(0, 0, angle) * new Vector3(0.3f, 0);
                    Vector2 first = host.ToTuio(center - offset);
                    Vector2 second = host.ToTuio(center + offset);
                    host.Tracker.SetTouch(1, first.x, first.y);
                    host.Tracker.SetTouch(2, second.x, second.y);
                    host.Send();
                    host.Send();
                }
                host.Tracker.ReleaseTouch(1);
                host.Tracker.ReleaseTouch(2);
                host.Send();
                host.Send();
                Assert.Equal(90, ship.transform.eulerAngles.z, 0);
                Assert.Equal(center.x, ship.transform.position.x, 1);
            }
        }

        [Fact]
        public void DebugModeSetsTheEscalationByKeyAndWritesWaveTimes()
        {
            // Clearing the logs folder first means the file check at the end sees only this run's
            // files.
            string logs = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "logs");
            if (System.IO.Directory.Exists(logs))
            {
                System.IO.Directory.Delete(logs, true);
            }
            // DebugMode is static, so the finally block resets it even when an assertion fails,
            // and later tests then run without it.
            Host.SpaceshipScene.DebugMode = true;
            try
            {
                using (TestHost host = new TestHost(3446))
                {
                    SGameManager game = Play(host, "Laser");
                    Assert.Contains("log: [0] Spawning", host.Output);
                    // Alpha3 sets the escalation to level 3. Two Steps let the key be read and the
                    // label be drawn.
                    Engine.QueueKey(KeyCode.Alpha3);
                    host.Step();
                    host.Step();
                    Assert.Contains("gui: Escalation Level: 3, next in 40 seconds...", host.Output);
                    // The escalation countdown stands still while the game is paused.
                    host.Put(9, 21, new Vector3(-5, 3));
                    host.Send(() => game.GamePaused);
                    int paused = host.Output.Length;
                    host.Seconds(2);
                    Assert.DoesNotContain("next in 39 seconds", host.Output.Substring(paused));
                    host.Tracker.RemoveMarker(9);
                    host.Send(() => !game.GamePaused);
                    host.Seconds(120, () => host.Output.Contains("log: [2] Spawning"));
                    Assert.Contains(", waiting 10 seconds", host.Output.Substring(host.Output.IndexOf("log: [2] Spawning")));
                    // Quitting during play destroys the scene, which writes the statistics.
                    Engine.QueueKey(KeyCode.Escape);
                    host.Step();
                    Assert.Contains("log: " + System.DateTime.Now.Year, host.Output);
                }
                Assert.Equal(new[] { ".csv", ".txt" }, System.IO.Directory.GetFiles(logs).Select(System.IO.Path.GetExtension).OrderBy(e => e));
            }
            finally
            {
                Host.SpaceshipScene.DebugMode = false;
            }
        }
    }
}
