// The start: a console program that does Unity's part. It builds a scene, feeds it the input script and runs
// frames of 1/60 s; see README, "The start".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = null, input = null, data = null; float seconds = 10f; bool realTime = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--list": foreach (var n in SceneList.Names) Console.WriteLine(n); return 0;
                    case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--input": input = args[++i]; break;
                    case "--data": data = args[++i]; break;
                    case "--realtime": realTime = true; break;
                    default: scene = args[i]; break;
                }
            }
            if (scene == null) { Console.Error.WriteLine("usage: host SCENE [--seconds N] [--input FILE|-] [--data DIR] [--realtime] | --list"); return 2; }
            var lines = input == null ? new string[0] : input == "-" ? Console.In.ReadToEnd().Split('\n') : File.ReadAllLines(input);
            return new Player(Console.Out) { RealTime = realTime }.Run(scene, seconds, Actions.Parse(lines), data) ? 0 : 1;
        }

        /// <summary>Runs SCENE for the given seconds of game time with the input lines; prints to output. False for an unknown scene.
        /// A test's setup runs on the fresh engine before the scene is built.</summary>
        public static bool Run(string scene, float seconds, IEnumerable<string> inputLines, string dataDir, TextWriter output, Action setup = null)
        {
            var player = new Player(output);
            return player.Run(scene, seconds, Actions.Parse(inputLines), dataDir, setup);
        }
    }
}
