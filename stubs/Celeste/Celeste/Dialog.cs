// Stand-in for the game's Dialog: the mod's Dialog/English.txt, read as KEY= text lines (# comments);
// a text goes on over the following lines until the next key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Celeste.Mod.Host;

namespace Celeste
{
    public static class Dialog
    {
        private static Dictionary<string, string> texts;
        private static string loadedFrom;

        private static Dictionary<string, string> Texts
        {
            get
            {
                string path = ModContent.Find("Dialog/English.txt");
                if (texts != null && loadedFrom == path) return texts;
                texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                loadedFrom = path;
                if (path == null) return texts;
                string key = null;
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("#")) continue;
                    Match m = Regex.Match(line, @"^([A-Za-z0-9_\-]+)=(.*)$");
                    if (m.Success)
                    {
                        key = m.Groups[1].Value;
                        texts[key] = m.Groups[2].Value.Trim();
                    }
                    else if (key != null && line.Length > 0) texts[key] += "\n" + line;
                }
                return texts;
            }
        }

        public static bool Has(string name) => name != null && Texts.ContainsKey(name);

        /// <summary>The text of a key; a missing key reads as "[KEY]".</summary>
        public static string Get(string name) => Has(name) ? Texts[name] : "[" + name + "]";

        /// <summary>The text without its commands in braces.</summary>
        public static string Clean(string name) => Regex.Replace(Get(name), @"\{[^}]*\}", "").Trim();
    }
}
