// The host: does the part the Unity player would do for the project's scripts. It builds the scenes, loads scene 0
// (Menu) and runs the frame loop in real time, printing what the screen shows. It reads keys from standard input,
// one key name a line (Escape, F9, Q, Alpha3, ...). The first argument, if any, is the TUIO port (default 3333); a
// second argument "spaceship-debug" sets the Spaceship scene's debug switches.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        private const double FrameSeconds = 1 / 60.0;

        public static int Main(string[] args)
        {
            Scenes.TuioPort = args.Length > 0 ? int.Parse(args[0]) : 3333;
            SpaceshipScene.DebugMode = args.Length > 1 && args[1] == "spaceship-debug";
            Scenes.Register();
            Engine.LoadLevelNow(0);
            new Thread(ReadKeys) { IsBackground = true }.Start();

            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!Engine.QuitRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                Engine.Step((float)(now - last));
                last = now;
                double wait = FrameSeconds - (clock.Elapsed.TotalSeconds - now);
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
            }
            return 0;
        }

        private static void ReadKeys()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                KeyCode key;
                if (Enum.TryParse(line.Trim(), out key))
                {
                    Engine.QueueKey(key);
                }
                else if (line.Trim().Length > 0)
                {
                    Console.Error.WriteLine("unknown key: " + line.Trim());
                }
            }
        }
    }
}
