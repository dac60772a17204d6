// Stand-in for the loader's mod content lookup: the folder of the loaded mod (its DLL, everest.yaml,
// Dialog/English.txt, Graphics/Sprites.xml and other files).
using System.IO;

namespace Celeste.Mod.Host
{
    public static class ModContent
    {
        /// <summary>Set by the host when it loads the mod; the current directory until then.</summary>
        public static string Directory = System.IO.Directory.GetCurrentDirectory();

        /// <summary>The full path of a file of the mod's content, or null when the mod has none there.</summary>
        public static string Find(string relativePath)
        {
            string path = Path.Combine(Directory, relativePath.Replace('\\', '/'));
            return File.Exists(path) ? path : null;
        }
    }
}
