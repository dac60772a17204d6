using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// A solid wall drawn from a 24x24 tileset texture ("texture"), cut into 3x3 tiles of 8 px:
    /// corners, edges and the middle. Subclasses move it with MoveH/MoveV, which carry riders.
    /// </summary>
    class WallTilesCustom : Solid
    {
        private MTexture[,] tiles;

        public WallTilesCustom(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true)
        {
            Depth = -9000;
            string texture = data.Attr("texture", "Evidence02/objects_portal/wall");
            // A "platform:" texture belongs to MovingPlatform_old's jumpthru, which draws itself.
            if (!texture.StartsWith("platform:"))
                tiles = WallController.GetTiles(texture);
        }

        public override void Render()
        {
            if (tiles != null)
            {
                int columns = (int)Width / 8, rows = (int)Height / 8;
                // The first and last column and row take the edge tiles; a 1-tile side uses the
                // first edge.
                for (int x = 0; x < columns; x++)
                    for (int y = 0; y < rows; y++)
                        tiles[x == 0 ? 0 : x == columns - 1 ? 2 : 1, y == 0 ? 0 : y == rows - 1 ? 2 : 1].Draw(Position + new Vector2(x * 8, y * 8));
            }
            base.Render();
        }
    }
}
