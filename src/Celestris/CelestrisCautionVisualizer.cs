/*
 * Draws a warning marker in row max_dy of the grid, under each falling figure's column, tinted
 * with the figure's color. Figures whose row plus 3 is greater than max_dy are skipped. The marker
 * grows brighter and larger as the figure comes closer. The entity removes itself when no grid
 * instance exists.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Celestris;

[CustomEntity("BelveRel/CelestrisCautionVisualizer")]
internal class CelestrisCautionVisualizer : Entity
{
    private Level level;
    private CelestrisGridEntity grid;

    private MTexture texture;
    private int max_dy;

    public CelestrisCautionVisualizer(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        texture = GFX.Game[data.Attr("texture", "Evidence02/objects_celestris/caution")];
        max_dy = data.Int("dy", 5);
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        level = scene as Level;

        grid = CelestrisGridEntity.Instance;
        if (grid is null)
        {
            RemoveSelf();
            return;
        }

        // One less than the grid's depth, so the marker draws in front of the grid.
        Depth = grid.Depth - 1;
    }

    public override void Render()
    {
        base.Render();

        foreach (TetrisFigure fig in level.Entities.FindAll<TetrisFigure>())
        {
            int figure_cy = fig.GetCY + 3;
            if (figure_cy > max_dy) continue;
            
            Color color = FigureController.GetColorFromEnum(fig.GetColor);

            // For example, figure_cy -18 gives brightness 0.3 and scale 0.5, and figure_cy 0 gives
            // brightness 1.0 and scale 1.025.
            float brightness = 0.3f + 0.7f * (figure_cy + 18) / 18f;
            float scale = 0.5f + 0.7f * (figure_cy + 18) / 24f;

            texture.DrawCentered(grid.GetCellCenter(fig.GetCX + 3, max_dy) + new Vector2(0, figure_cy + 33), color * brightness, scale);
        }
    }
}
