using Celeste.Mod;
using Microsoft.Xna.Framework;
using System;
using System.IO;

namespace Celeste.Mod.BelveRel
{
    class CustomLogger
    {
        public static void Load()
        {
            
        }

        public static void Unload()
        {
            if (is_enabled)
            {
                // Closed only when is_enabled is set, so Unload never touches the writer while
                // logging to file is off.
                write.Close();
            }
        }

        /// <summary>
        /// log1 is the tag and log2 the text; in the terminal, ("BelveRel", "ready") shows as
        /// "[BelveRel] ready".
        /// </summary>
        public static void Log(String log1, String log2)
        {
            Logger.Log(log1, log2);
            // Without a terminal instance, the message goes only to the Everest log.
            if (UbuntuTerminalUI.Instance != null)
            {
                UbuntuTerminalUI.Instance.AddOutsideLine(Color.Yellow, "[" + log1 + "] " + log2);
            }
        }

        static StreamWriter write;
        static bool is_enabled = false;
    }
}
