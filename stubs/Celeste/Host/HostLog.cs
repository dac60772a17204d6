// Stand-in for the host's log output: prints each event the host stand-in reports, one line each.
using System;
using System.Collections.Generic;

namespace Celeste.Mod.Host
{
    public static class HostLog
    {
        public static readonly List<string> Lines = new List<string>();
        public static bool Echo = true;

        public static void Print(string kind, string text)
        {
            string line = "[" + kind + "] " + text;
            lock (Lines) Lines.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        public static string Pos(Microsoft.Xna.Framework.Vector2 v) => "(" + v.X.ToString("0.#") + "," + v.Y.ToString("0.#") + ")";
    }
}
