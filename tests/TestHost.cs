using System;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Scripts.General;
using Host;
using Tracker;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the host's scenes as the program does, with a fixed frame time, a seeded random and
    /// the screen's lines collected; the tracker stand-in's sender talks to the scene on a port
    /// of the test's own.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public const float FrameTime = 1 / 60f;

        private readonly StringWriter output = new StringWriter();

        public TestHost(int port)
        {
            Engine.Reset();
            Engine.Output = output;
            UnityEngine.Random.seed = 1;
            Scenes.TuioPort = port;
            Scenes.Register();
            Engine.LoadLevelNow(0);
            Tracker = new TuioSender(port);
        }

        public TuioSender Tracker { get; private set; }

        public string Output
        {
            get { return output.ToString(); }
        }

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Engine.Step(FrameTime);
            }
        }

        public void Seconds(float seconds)
        {
            Step((int)Math.Ceiling(seconds / FrameTime));
        }

        /// <summary>
        /// Steps frames until the condition holds, for at most the given game time.
        /// </summary>
        public void Seconds(float maxSeconds, Func<bool> until)
        {
            for (float time = 0; time < maxSeconds && !until(); time += FrameTime)
            {
                Step();
            }
        }

        /// <summary>
        /// Sends the tracker's table and steps frames until the client has passed it on, as
        /// loopback UDP arrives on another thread.
        /// </summary>
        public void Send(Func<bool> until = null, int maxFrames = 120)
        {
            Tracker.SendFrame(FrameTime);
            Thread.Sleep(15);
            for (int i = 0; i < maxFrames; i++)
            {
                Thread.Sleep(2);
                Step();
                if (until == null ? i >= 2 : until())
                {
                    return;
                }
            }
        }

        public void Load(string scene, bool touchVersion)
        {
            GeneralGameSettings.Instance.TouchScreenVersion = touchVersion;
            Application.LoadLevel(scene);
            Step(2);
        }

        /// <summary>
        /// Puts a marker at a world point, for the next frame the tracker sends.
        /// </summary>
        public void Put(int session, int id, Vector3 world)
        {
            Vector2 table = ToTuio(world);
            Tracker.SetMarker(session, id, table.x, table.y, 0);
        }

        /// <summary>
        /// Holds a finger on a button until its press time is over, then lifts it.
        /// </summary>
        public void Press(Transform button)
        {
            Vector2 table = ToTuio(button.position);
            Tracker.SetTouch(1, table.x, table.y);
            Send();
            Seconds(1.1f);
            Tracker.ReleaseTouch(1);
            Send();
        }

        /// <summary>
        /// Where a world point lies on the table, as the tracker gives it: 0 to 1 with y down.
        /// </summary>
        public Vector2 ToTuio(Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            return new Vector2(screen.x / Screen.width, 1 - screen.y / Screen.height);
        }

        public T[] Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectsOfType<T>();
        }

        /// <summary>
        /// A script error fails the test that caused it.
        /// </summary>
        public void Dispose()
        {
            Tracker.Dispose();
            Engine.Reset();
            Assert.DoesNotContain("error:", Output);
        }
    }
}
