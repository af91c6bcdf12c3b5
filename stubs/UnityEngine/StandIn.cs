// Stand-in helper for the device/service stand-ins (not part of Unity): prints one tagged line per
// effect to standard output and keeps it, so the host and tests can read what happened.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class StandIn
    {
        public static List<string> Lines = new List<string>();
        private static readonly object gate = new object();

        public static void Print(string tag, string text)
        {
            string line = "[" + tag + "] " + text;
            lock (gate)
            {
                Lines.Add(line);
                Console.Out.WriteLine(line);
            }
        }

        internal static void Clear()
        {
            lock (gate)
            {
                Lines.Clear();
            }
        }
    }
}
