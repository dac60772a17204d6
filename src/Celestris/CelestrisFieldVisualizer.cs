/*
 * Draws a framed preview of a Celestris grid and the figures falling in it. Awake picks one grid
 * entity, once, from those not finished whose centre lies inside the level, using gridLocation to
 * break ties. It then works out offsets that centre the grid's cells in the visualizer box. Render
 * draws the frame, then each grid cell as filled or empty, then for each TetrisFigure on that grid
 * its shadow and then its blocks on top.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel.Celestris
{
    [CustomEntity("BelveRel/CelestrisFieldVisualizer")]
    class CelestrisFieldVisualizer : Entity
    {
        Level level;
        CelestrisGridEntity grid;
        Color color_background, color_border, color_cells, color_empty, color_figure, color_shadow;
        /// <summary>
        /// cells is the pitch of one grid cell in pixels; pix is the drawn square, one smaller when
        /// cellBorder is on to leave a one-pixel gap.
        /// </summary>
        int w, h, dx, dy, cells, pix;
        string grid_location;
        public CelestrisFieldVisualizer(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            w = data.Width;
            h = data.Height;
            color_background = Methods.GetColorFromString(data.Attr("colorBackground", "404040"));
            color_border = Methods.GetColorFromString(data.Attr("colorBorder", "00FF21"));
            color_cells = Methods.GetColorFromString(data.Attr("colorCells", "00FF21"));
            color_empty = Methods.GetColorFromString(data.Attr("colorEmpty", "606060"));
            color_figure = Methods.GetColorFromString(data.Attr("colorFigure", "009DFF"));
            color_shadow = Methods.GetColorFromString(data.Attr("colorShadow", "80A0E0"));
            cells = data.Int("pix", 0);
            pix = cells - (data.Bool("cellBorder", true) ? 1 : 0);
            grid_location = data.Attr("gridLocation", "");
            Depth = data.Int("depth", 0);
        }
        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            level = scene as Level;
            // Only grids still in play and inside this level are candidates; if none, grid stays
            // null and Render draws just the empty frame.
            List<CelestrisGridEntity> list = Scene.Entities.FindAll<CelestrisGridEntity>().FindAll(t => !t.isFinished && level.IsInBounds(t.Center));
            if (list.Count > 0)
            {
                if (list.Count == 1) grid = list[0];
                else
                {
                    // MostLeft and MostRight sort by X, Nearest by squared distance to this
                    // entity, and any other value by horizontal distance alone.
                    List<CelestrisGridEntity> mass = grid_location switch
                    {
                        "MostLeft" => list.OrderBy(t => t.X).ToList(),
                        "MostRight" => list.OrderBy(t => -t.X).ToList(),
                        "Nearest" => list.OrderBy(t => (t.X - X) * (t.X - X) + (t.Y - Y) * (t.Y - Y)).ToList(),
                        _ => list.OrderBy(t => Math.Abs(t.X - X)).ToList()
                    };
                    grid = mass[0];
                }
            }
            if (grid != null)
            {
                // Centres the cells: with w = 100, cells = 6 and a field 10 wide, dx = (100 - 60)
                // / 2 = 20.
                dx = (w - cells * grid.GetFieldWidth) / 2;
                dy += (h - cells * grid.GetFieldHeight) / 2;
            }
        }
        public override void Render()
        {
            base.Render();
            Draw.Rect(Left, Top, w, h, color_background);
            Draw.HollowRect(Left + 0, Top + 0, w, h, Color.Black);
            Draw.HollowRect(Left + 1, Top + 1, w - 2, h - 2, color_border);
            Draw.HollowRect(Left + 2, Top + 2, w - 4, h - 4, Color.Black);
            if (grid != null)
            {
                // Indexed as [x, y]; a space marks an empty cell.
                char[,] field = grid.GetField;
                for (int a = 0; a < grid.GetFieldWidth; a++)
                {
                    for (int b = 0; b < grid.GetFieldHeight; b++)
                    {
                        Draw.Rect(Left + dx + a * cells, Top + dy + b * cells, pix, pix,
                                  field[a, b] != ' ' ? color_cells : color_empty);
                    }
                }
                List<TetrisFigure> figures = Scene.Entities.FindAll<TetrisFigure>().FindAll(t => t.GetGrid == grid);
                foreach (TetrisFigure figure in figures)
                {
                    foreach (TetrisBlock block in figure.GetListBlocks)
                    {
                        // Shadow is the figure's blocks moved down by GetShadowDY; rows above the
                        // top of the field (negative y) are skipped.
                        if (block.GetCY + figure.GetShadowDY >= 0)
                        {
                            Draw.Rect(Left + dx + block.GetCX * cells, Top + dy + (block.GetCY + figure.GetShadowDY) * cells, pix, pix, color_shadow);
                        }
                    }
                    // Drawn after the shadows so a figure covers its own shadow where they
                    // overlap.
                    foreach (TetrisBlock block in figure.GetListBlocks)
                    {
                        if (block.GetCY >= 0) Draw.Rect(Left + dx + block.GetCX * cells, Top + dy + block.GetCY * cells, pix, pix, color_figure);
                    }
                }
            }
        }
    }
}
