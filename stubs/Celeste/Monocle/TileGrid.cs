// Stand-in for the engine's tile grid component: a grid of tile textures with a position and colour;
// rendering draws nothing.
using Microsoft.Xna.Framework;

namespace Monocle
{
    public class TileGrid : Component
    {
        public Vector2 Position;
        public Color Color = Color.White;
        public VirtualMap<MTexture> Tiles;

        public TileGrid(int tilesX, int tilesY) : base(false, true)
        {
            Tiles = new VirtualMap<MTexture>(tilesX, tilesY);
        }

        public override void Render() { }
    }
}
