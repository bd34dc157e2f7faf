// Part of the stand-ins (see README.md): the one place where the stand-in engine, game, network
// and sound print what happened in the world, a line each. The example host prints the lines;
// the tests read them.
using System;
using System.Collections.Generic;

namespace StandIn
{
    public static class Report
    {
        /// <summary>Raised for every line; the tests listen here.</summary>
        public static event Action<string> Line;

        /// <summary>False keeps the lines off standard output (they are still raised and kept).</summary>
        public static bool Print = true;

        /// <summary>Every line since the last Clear.</summary>
        public static readonly List<string> Lines = new List<string>();

        /// <summary>Reports one happening, e.g. Say("damage", "Monster 1 took 20 from Player").</summary>
        public static void Say(string kind, string text)
        {
            string line = "[" + kind + "] " + text;
            lock (Lines) Lines.Add(line);
            if (Print) Console.WriteLine(line);
            Line?.Invoke(line);
        }

        public static void Clear()
        {
            lock (Lines) Lines.Clear();
        }
    }
}
