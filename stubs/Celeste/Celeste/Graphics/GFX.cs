// Stand-in for the game's graphics registry: atlases that answer any path with a blank texture, the
// sprite bank read from the mod's Graphics/Sprites.xml, and the autotiler.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste
{
    public static class GFX
    {
        public static Atlas Game = new Atlas(), Gui = new Atlas(), Portraits = new Atlas();
        public static Autotiler FGAutotiler = new Autotiler();
        private static SpriteBank spriteBank;

        /// <summary>Read on first use, from the mod's folder once the host has loaded the mod.</summary>
        public static SpriteBank SpriteBank => spriteBank ??= new SpriteBank(Game, global::Celeste.Mod.Host.ModContent.Find("Graphics/Sprites.xml"));

        public static void DrawVertices<T>(Matrix matrix, T[] vertices, int vertexCount) where T : struct, IVertexType { }
    }

    /// <summary>Turns a map of tile characters into a TileGrid of blank 8x8 tiles, one per non-empty cell.</summary>
    public class Autotiler
    {
        public class Generated
        {
            public TileGrid TileGrid;
        }

        public Generated GenerateMap(VirtualMap<char> mapData, bool paddingIgnoreOutOfLevel)
        {
            var grid = new TileGrid(mapData.Columns, mapData.Rows);
            for (int x = 0; x < mapData.Columns; x++)
                for (int y = 0; y < mapData.Rows; y++)
                    if (mapData[x, y] != '0' && mapData[x, y] != mapData.EmptyValue) grid.Tiles[x, y] = GFX.Game["tilesets/" + mapData[x, y]];
            return new Generated { TileGrid = grid };
        }
    }
}
