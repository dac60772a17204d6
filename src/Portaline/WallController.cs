using System.Collections.Generic;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// Keeps the tilesets of the custom walls for the module's lifetime: each texture is cut into
    /// its 3x3 tiles once and shared by every wall that uses it.
    /// </summary>
    static class WallController
    {
        private static Dictionary<string, MTexture[,]> tilesets = new Dictionary<string, MTexture[,]>();

        public static void Load()
        {
            tilesets.Clear();
        }

        public static void Unload()
        {
            tilesets.Clear();
        }

        public static MTexture[,] GetTiles(string texture)
        {
            if (!tilesets.TryGetValue(texture, out MTexture[,] tiles))
            {
                MTexture mtexture = GFX.Game[texture];
                tiles = new MTexture[3, 3];
                for (int x = 0; x < 3; x++)
                    for (int y = 0; y < 3; y++)
                        tiles[x, y] = mtexture.GetSubtexture(x * 8, y * 8, 8, 8);
                tilesets[texture] = tiles;
            }
            return tiles;
        }
    }
}
