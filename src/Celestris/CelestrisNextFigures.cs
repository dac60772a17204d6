/*
 * Shows a queue of upcoming pieces in a fixed array of preview slots. Each slot holds a nested
 * component that builds an autotiled tile grid for one piece and adds it to the owning entity.
 * SetFigure fills one slot, and PutFigureToStack drops slot 0, shifts the rest forward and appends
 * a new piece; both then re-run the layout. On Awake the entity also adds a HUD text label tagged
 * "Next" beside itself.
 */
using System;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod;
using FMOD.Studio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using static On.Celeste.Level;
using MonoMod.Utils;
using static On.Celeste.Mountain;
using Celeste.Mod.UI;
using System.Runtime.CompilerServices;
using System.CodeDom;

namespace Celeste.Mod.BelveRel.Celestris
{
    [CustomEntity("BelveRel/CelestrisNextFigures")]
    internal class CelestrisNextFigures : Entity
    {
        private NextFigureComponent[] stack_figures;
        private string label;
        private int count_figures;

        /// <summary>
        /// These are the unit steps of the layout direction. A missing or unknown direction leaves
        /// both at zero, so every slot is drawn at the same origin.
        /// </summary>
        private int dx = 0, dy = 0;

        public CelestrisNextFigures(EntityData data, Vector2 offset) : base(data.Position + offset) {
            count_figures = data.Int("countFigures", defaultValue: 1);
            stack_figures = new NextFigureComponent[count_figures];
            switch (data.Attr("direction", "")) {
                case "Up": dy = -1; break;
                case "Down": dy = 1; break;
                case "Left": dx = -1; break;
                case "Right": dx = 1; break;
            }
            Depth = -9999996;
            label = Dialog.Clean(data.Attr("label", "CC_EVIDENCE02_CELESTRIS_LABEL_NEXTFIGURES"));
        }

        public override void Awake(Scene scene) {
            base.Awake(scene);
            (scene as Level).Add(new CelestrisParamLabel(Position + new Vector2(10, -4), "Next", label, 1, 0.04f));
            RelocatePositions();
        }

        /// <summary>
        /// id must be in 0..countFigures-1. Removing the old component also takes its tile grid off
        /// this entity, and adding the new one builds a fresh grid.
        /// </summary>
        public void SetFigure(int id, FigurePrototype figure) {
            if (stack_figures[id] != null) { 
                stack_figures[id].RemoveSelf();
            }
            Add(stack_figures[id] = new NextFigureComponent(figure));
            RelocatePositions();
        }

        /// <summary>
        /// Slot 0 must be filled because it is removed unconditionally. With three slots [A,B,C],
        /// the loop gives [B,C,C] and the last slot is then overwritten to give [B,C,D].
        /// </summary>
        public void PutFigureToStack(FigurePrototype figure) {
            stack_figures[0].RemoveSelf();
            for (int i = 0; i < (stack_figures.Length - 1); i++) {
                stack_figures[i] = stack_figures[i + 1];
            }
            Add(stack_figures[stack_figures.Length - 1] = new NextFigureComponent(figure));
            RelocatePositions();
        }

        public FigurePrototype GetFirstFigure() => stack_figures[0].GetPrototype;
        
        public void RelocatePositions() {
            Vector2 pos = Vector2.Zero;
            for (int i = 0; i < stack_figures.Length; i++) { 
                NextFigureComponent current = stack_figures[i];
                if (current != null) {                       
                    // Left and Up step back by the piece's own size before it, so each piece after
                    // the first goes one step further and ends a cell before the one it follows.
                    if (i > 0 && dx < 0)
                        pos.X -= 8 * (current.GetWidth + 1);
                    if (i > 0 && dy < 0)
                        pos.Y -= 8 * (current.GetHeight + 1);
                    // When dx is zero, each piece is centred on x = 4. A 3-wide piece gets offset
                    // 4 - 12 = -8 and spans -8..16. The index decides the tint.
                    current.SetPosition(pos + new Vector2(dx == 0 ? (4 - 4 * current.GetWidth) : 0, 0), i);
                    // Right and Down advance after placing, by the piece size plus one gap cell,
                    // so a 3-wide piece moves the next one 32 pixels. Empty slots are skipped
                    // without advancing.
                    if (dx > 0)
                        pos.X += 8 * (current.GetWidth + 1);
                    if (dy > 0) 
                        pos.Y += 8 * (current.GetHeight + 1);
                }
            }
        }

        public int GetLength { get => stack_figures.Length; }

        private class NextFigureComponent : Component
        {
            private TileGrid tilegrid = null;
            private FigurePrototype proto;
            private Color color;
            private int left, top, width, height;

            public NextFigureComponent(FigurePrototype proto) : base(active: true, visible: true) {
                this.proto = proto;
            }

            public override void Added(Entity entity) {
                base.Added(entity);
                FigureInfo figureinfo = FigureController.GetFigureInfo(proto.type);
                color = FigureController.GetColorFromEnum(proto.color);

                // The char map keeps a one-cell empty border around the piece's cells.
                char[,] tiles_origin = new char[2 + figureinfo.GetWidth, 2 + figureinfo.GetHeight];
                int xMin = 2 + figureinfo.GetWidth, xMax = 0, yMin = 2 + figureinfo.GetHeight, yMax = 0;
                List<Point> listmap = figureinfo.GetListCoords;
                foreach (Point p in listmap) {
                    // Flipping mirrors a coordinate as 6 minus it, and the min/max tracking uses
                    // the mirrored values.
                    int xs = proto.is_flip_horiz ? 6 - p.X : p.X, ys = proto.is_flip_vert ? 6 - p.Y : p.Y;
                    tiles_origin[1 + xs, 1 + ys] = 'K';
                    if (xs < xMin)
                        xMin = xs;

                    if (ys < yMin)
                        yMin = ys;

                    if (xs > xMax)
                        xMax = xs;

                    if (ys > yMax)
                        yMax = ys;
                }

                // left and top are map indices of the bounding box's first cell, where the +1
                // accounts for the border. For example, marked x values 2..4 give left = 3 and
                // width = 3.
                left = xMin + 1;
                top = yMin + 1;
                width = xMax - xMin + 1;
                height = yMax - yMin + 1;

                // The autotiler's random tile choices draw from a pushed generator seeded from the
                // current one. PopRandom then restores the previous generator.
                Calc.PushRandom(Calc.Random.Next());
                VirtualMap<char> tiles = new VirtualMap<char>(tiles_origin, '\0');
                // The grid belongs to the owning entity rather than to this component, which is
                // why Removed takes it off the entity.
                entity.Add(tilegrid = GFX.FGAutotiler.GenerateMap(tiles, false).TileGrid);
                tilegrid.Color = color;
                Calc.PopRandom();
            }

            public override void Removed(Entity entity) {
                base.Removed(entity);
                entity.Remove(tilegrid);
            }

            public void SetPosition(Vector2 pos, int index) {
                // Subtracting 8*left and 8*top puts the top-left cell of the piece's bounding box
                // exactly at pos.
                tilegrid.Position = -new Vector2(8 * left, 8 * top) + pos;
                // Slot 0 keeps the piece colour, and every later slot is drawn as faint white.
                tilegrid.Color = index == 0 ? color : Color.White * 0.15f;
            }

            public FigurePrototype GetPrototype => proto;

            public int GetWidth => width;
            public int GetHeight => height;
        }
    }
}
