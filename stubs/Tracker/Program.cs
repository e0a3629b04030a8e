// The tracker stand-in: a console program in place of the camera tracker device. It reads lines from standard input
// (or the file given after the port) and sends what lies on the table as TUIO, 30 frames a second:
//   marker <session> <id> <x> <y> [angle]   put a marker down or move it (x, y in 0..1, y down; angle in degrees)
//   remove <session>                        lift a marker
//   touch <session> <x> <y>                 put a finger down or move it
//   release <session>                       lift a finger
//   wait <seconds>                          keep sending the table as it is
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Tracker
{
    public static class Program
    {
        private const float FrameTime = 1 / 30f;

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 3333;
            TextReader input = args.Length > 1 ? new StreamReader(args[1]) : Console.In;
            object table = new object();
            using (TuioSender sender = new TuioSender(port))
            {
                Timer timer = new Timer(_ =>
                {
                    lock (table)
                    {
                        sender.SendFrame(FrameTime);
                    }
                }, null, 0, (int)(FrameTime * 1000));
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        continue;
                    }
                    try
                    {
                        if (words[0] == "wait")
                        {
                            Thread.Sleep((int)(Number(words[1]) * 1000));
                            continue;
                        }
                        lock (table)
                        {
                            Apply(sender, words);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("cannot read '{0}': {1}", line, e.Message);
                    }
                }
                timer.Dispose();
            }
            return 0;
        }

        private static void Apply(TuioSender sender, string[] words)
        {
            int session = int.Parse(words[1]);
            switch (words[0])
            {
                case "marker":
                    sender.SetMarker(session, int.Parse(words[2]), Number(words[3]), Number(words[4]), words.Length > 5 ? Number(words[5]) : 0);
                    break;
                case "remove":
                    sender.RemoveMarker(session);
                    break;
                case "touch":
                    sender.SetTouch(session, Number(words[2]), Number(words[3]));
                    break;
                case "release":
                    sender.ReleaseTouch(session);
                    break;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
        }

        private static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }
    }
}
