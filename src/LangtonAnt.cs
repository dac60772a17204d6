/*
 * Simulates a multi-color Langton's ant on a wrapping grid and draws it, while the Langton blocks
 * read and change its rules during play. Each step turns the ant by the turn amount for its cell's
 * color, advances that cell's color, and moves one cell in one of eight directions. Rule changes
 * made through SetDirection and SetCountColors are pushed back to the matching blocks in the
 * level.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Portaline;
using Monocle;

namespace Celeste.Mod.BelveRel {
    [CustomEntity("BelveRel/LangtonAnt")]
    class LangtonAnt : Entity {
        private SignalGetComponent signal;
        private Color color_background;
        /// <summary>
        /// Color index of each cell; allocated in Initialize, so Step and Render need Awake to have
        /// run first.
        /// </summary>
        private int[,] field;
        private bool[,] changed;
        private string style;
        private int size_w, size_h, pix;
        private float timer_update, period_update;
        private Color[] mass_colors;
        /// <summary>
        /// Turn amount per color index, in eighths of a full turn; six slots, which caps the number
        /// of colors at six.
        /// </summary>
        private int[] mass_del;
        /// <summary>
        /// dir runs 0 to 7 clockwise on screen in 45-degree steps, with 0 meaning +x and the start
        /// value 6 meaning up.
        /// </summary>
        private int x, y, dir, dx, dy;
        private int count_colors, speed;
        private int count_steps;
        private bool is_stopped;

        public LangtonAnt(EntityData data, Vector2 offset) : base(data.Position + offset) {
            mass_del = new int[6];
            mass_colors = new Color[6];
            for (int i = 0; i < mass_colors.Length; i++) {
                mass_colors[i] = Methods.GetColorFromString(data.Attr("color" + (i + 1), "White"));
            }

            color_background = Methods.GetColorFromString(data.Attr("colorBackground", "Black")) * data.Float("opacityBackground", 0.9f);
            style = data.Attr("style", "Vertical");
            signal = new SignalGetComponent(data);
            // With a signal configured the ant waits until Activate is called; without one it runs
            // from the start.
            is_stopped = !signal.isEmpty;

            size_w = data.Int("sizeW", 100);
            size_h = data.Int("sizeH", 100);
            pix = data.Int("pix", 2);

            speed = data.Int("speed", 20);
            period_update = data.Float("period", 0.06f);

            SetPath(data.Attr("path", "62"));
        }

        public override void Awake(Scene scene) {
            base.Awake(scene);
            Initialize();
        }

        /// <summary>
        /// A digit counts as its value and anything else as 0, so "62" means a turn of 6 eighths on
        /// color 0 and 2 eighths on color 1. Only the first six characters are read, and unused
        /// slots are zeroed.
        /// </summary>
        public void SetPath(string path) {
            SetCountColors(path.Length);

            for (int i = 0; i < count_colors; i++) {
                mass_del[i] = !Char.IsNumber(path[i]) ? 0 : path[i] - '0';
            }
            for (int i = count_colors; i < mass_del.Length; i++) {
                mass_del[i] = 0;
            }
        }

        public void Initialize() {
            field = new int[size_w, size_h];
            changed = new bool[size_w, size_h];

            x = size_w / 2;
            y = size_h / 2;
            dir = 6;
        }

        /// <summary>
        /// Wipes the grid in place and recenters the ant; the rule in mass_del and the stopped
        /// state are kept.
        /// </summary>
        public void Clear() {
            dir = 6;

            x = size_w / 2;
            y = size_h / 2;

            count_steps = 0;

            for (int i = 0; i < size_w; i++) {
                for (int j = 0; j < size_h; j++) {
                    field[i, j] = 0;
                    changed[i, j] = false;
                }
            }
        }

        public override void Update() {
            base.Update();
            if (!is_stopped) {
                // The timer is set to zero rather than reduced, so overshoot is dropped: with
                // period 0.06 and frames of about 0.0167 seconds, the fourth frame crosses it,
                // giving speed steps (20 by default) every four frames.
                timer_update += Engine.DeltaTime;
                if (timer_update >= period_update) {
                    timer_update = 0f;
                    for ( int i = 0; i < speed; i++ ) {
                        Step();
                    }
                }
            }
        }

        private void Step() {
            // Mod 8 also folds path digits 8 and 9 into 1 and 2 eighths. A cell holding an index
            // at or past count_colors, as after the count is lowered, goes to 0 on its next visit.
            dir = (dir + mass_del[field[x, y]]) % 8;
            changed[x, y] = true;
            field[x, y] = (++field[x, y] >= count_colors ? 0 : field[x, y]);

            #region directions
            dx = 0; dy = 0;
            switch (dir) {
                case 0:
                    dx = 1;
                    break;
                case 1:
                    dx = 1;
                    dy = 1;
                    break;
                case 2:
                    dy = 1;
                    break;
                case 3:
                    dx = -1;
                    dy = 1;
                    break;
                case 4:
                    dx = -1;
                    break;
                case 5:
                    dx = -1;
                    dy = -1;
                    break;
                case 6:
                    dy = -1;
                    break;
                case 7:
                    dx = 1;
                    dy = -1;
                    break;
            }
            #endregion

            // A move is at most one cell, so one correction per axis is enough to wrap to the
            // opposite edge.
            x += dx;
            y += dy;

            if (x < 0) x += size_w;
            if (x >= size_w) x -= size_w;
            if (y < 0) y += size_h;
            if (y >= size_h) y -= size_h;
            count_steps++;
        }

        public override void Render() {
            base.Render();
            // The backdrop has a 1-pixel margin, widened to 4 pixels left and right for Horizontal
            // or top and bottom for Vertical.
            switch (style) {
                default:
                    Draw.Rect(Position + new Vector2(-1, -1), (size_w * pix) + 2, (size_h * pix) + 2, color_background);
                    break;
                case "Horizontal": 
                    Draw.Rect(Position + new Vector2(-4, -1), (size_w * pix) + 8, (size_h * pix) + 2, color_background);
                    break;
                case "Vertical":
                    Draw.Rect(Position + new Vector2(-1, -4), (size_w * pix) + 2, (size_h * pix) + 8, color_background);
                    break;
            }
            float temp_x = Position.X, temp_y = Position.Y;
            for (int i = 0; i < size_w; i++) {
                for (int j = 0; j < size_h; j++) {
                    if (changed[i, j]) {
                        Draw.Rect(temp_x + (i * pix), temp_y + (j * pix), pix, pix, mass_colors[field[i, j]]);
                    }
                }
            }
        }

        public bool isEnabled(int index) {
            return index < count_colors;
        }

        public Color GetColor(int index) {
            return mass_colors[index];
        }

        public int GetDirection(int index) {
            return mass_del[index];
        }

        /// <summary>
        /// Also updates each direction block with the same index, including the one that made the
        /// change; skipped while not in a scene.
        /// </summary>
        public void SetDirection(int index, int value) {
            mass_del[index] = value;
            if (Scene != null) {
                foreach (LangtonDirectionBlock block in SceneAs<Level>().Entities.FindAll<LangtonDirectionBlock>().FindAll(t => t.GetIndex == index)) {
                    block.SetDirection(value);
                }
            }
        }

        public int GetCountColors() {
            return count_colors;
        }

        /// <summary>
        /// Once in a scene, updates each length block's label and enables only direction blocks
        /// whose index is below the clamped count.
        /// </summary>
        public void SetCountColors(int value) {
            count_colors = Math.Min(value, mass_del.Length);
            if (Scene != null) {
                foreach (LangtonLengthBlock block in SceneAs<Level>().Entities.FindAll<LangtonLengthBlock>()) {
                    block.SetLength(count_colors);
                }
                foreach (LangtonDirectionBlock block in SceneAs<Level>().Entities.FindAll<LangtonDirectionBlock>()) {
                    block.Enable(block.GetIndex < count_colors);
                }
            }
        }

        public void SetSpeed(int value) {
            speed = value;
        }

        public void Activate() {
            is_stopped = false;
        }

        public SignalGetComponent GetSignalComponent => signal;

        public int GetCountSteps => count_steps;

        public int GetSpeed => speed;
    }
}
