using System.Linq;
using Assets.Scripts.Game.Spaceship;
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
            GeneralGameSettings.Instance.TouchScreenVersion = touchVersion;
            Application.LoadLevel("Spaceship");
            host.Step(2);
            return SGameManager.Instance;
        }

        private static void Put(TestHost host, int session, int id, Vector3 world)
        {
            Vector2 table = host.ToTuio(world);
            host.Tracker.SetMarker(session, id, table.x, table.y, 0);
        }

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

        private static void Press(TestHost host, Transform button)
        {
            Vector2 table = host.ToTuio(button.position);
            host.Tracker.SetTouch(1, table.x, table.y);
            host.Send();
            host.Seconds(1.1f);
            host.Tracker.ReleaseTouch(1);
            host.Send();
        }

        [Fact]
        public void Probe()
        {
            using (TestHost host = new TestHost(3441))
            {
                SGameManager game = Load(host);
                Put(host, 1, 20, new Vector3(0, 0));
                Put(host, 2, 30, new Vector3(1.5f, 0));
                host.Send();
                host.Send();
                SDragableSpaceshipPartEntity shooter = host.Find<SDragableSpaceshipPartEntity>().Single(d => d.GetComponentInChildren<SEntity>().name.Contains("Shooter") && d.transform.position.y < 0);
                System.Console.WriteLine("DRAG " + shooter.name + " " + shooter.transform.position);
                Drag(host, shooter.transform.position, new Vector3(1.5f, 0));
                host.Step(10);
                Transform start = host.Find<SStartGameButton>().Single().transform;
                Press(host, start);
                System.Console.WriteLine("PHASE " + game.CurrentPhase);
                host.Seconds(20);
                System.Console.WriteLine(host.Output);
            }
        }
    }
}
