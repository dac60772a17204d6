/*
 * Runs Conway's Game of Life on a size_w × size_h grid of square cells, each cell px wide, drawn
 * from the entity position and stepped once per period while not stopped. Cells start at random or
 * from a text pattern taken from a dialog entry. With damagePlayer on, every live cell carries a
 * circular PlayerCollider that kills the player, and each collider is attached or removed whenever
 * its cell changes. A bomb landing on a live cell pauses stepping and clears a shape of cells, and
 * stepping resumes when the last bomb calls RemoveBomb. A field with a signal starts stopped until
 * Activate is called.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/GameOfLife")]
    class GameOfLife : Entity
    {
        private Portaline.SignalGetComponent signal;
        /// <summary>
        /// style only chooses on which sides the background extends past the grid: "Horizontal",
        /// "Vertical", or any other value for a 1 px border.
        /// </summary>
        private string input_dialog, style;
        private int size_w, size_h, cell;
        private Color color_background, color_cell;
        /// <summary>
        /// is_stopped pauses stepping. is_shown hides the cells while the restart coroutine blinks
        /// them.
        /// </summary>
        private bool is_stopped, is_shown, is_damage_player;
        /// <summary>
        /// timer_update adds up frame time until it reaches period_update, in seconds.
        /// </summary>
        private float timer_update, period_update;
        /// <summary>
        /// field_old holds the previous generation, so every cell in a step is computed from the
        /// same generation and not from neighbors already updated.
        /// </summary>
        private bool[,] field, field_old;
        /// <summary>
        /// One collider per cell, built in advance and attached to the entity only while its cell
        /// is alive.
        /// </summary>
        private PlayerCollider[,] mass_colliders;
        /// <summary>
        /// Bombs whose explosions are still showing. Stepping stays paused until this list is
        /// empty.
        /// </summary>
        private List<GameOfLifeBomb> list_bombs;
        private Coroutine coroutine_restart;

        public GameOfLife(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            // With the defaults of 48×32 cells at 5 px, the grid covers 240×160 px.
            this.size_w = data.Int("sizeW", 48);
            this.size_h = data.Int("sizeH", 32);
            this.cell = data.Int("cell", 5);
            this.period_update = data.Float("period", 0.06f);

            this.color_cell = Methods.GetColorFromString(data.Attr("colorCell", "Green")) * data.Float("opacityCell", 1);
            this.color_background = Methods.GetColorFromString(data.Attr("colorBackground", "Black")) * data.Float("opacityBackground", 0.9f);
            this.style = data.Attr("style", "Vertical");
            this.input_dialog = data.Attr("inputDialog", "");
            this.is_damage_player = data.Bool("damagePlayer", false);

            this.signal = new Portaline.SignalGetComponent(data);

            // The field starts paused exactly when a signal is configured, and waits for Activate.
            this.is_stopped = !signal.isEmpty;
            this.is_shown = true;

            this.list_bombs = new List<GameOfLifeBomb>();
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);

            if (is_damage_player)
            {
                // The collider array exists only with damagePlayer on, which is why every other
                // use of it first checks is_damage_player.
                mass_colliders = new PlayerCollider[size_w, size_h];
                for (int cx = 0; cx < size_w; cx++)
                {
                    for (int cy = 0; cy < size_h; cy++)
                    {
                        // The radius is cell / 2 in integer math, so 2 for a 5 px cell, and the
                        // circle is centered in its cell. For cx = 1 the center x is 5 + 2 = 7.
                        mass_colliders[cx, cy] = new PlayerCollider(
                            (player) => Methods.PlayerDieWithChecks(player, Vector2.One),
                            new Circle(cell / 2, cell * cx + cell / 2, cell * cy + cell / 2)
                            );
                    }
                }
            }

            // The grids are allocated here, so Initialize and the stepping code need Awake to have
            // run first.
            field = new bool[size_w, size_h];
            field_old = new bool[size_w, size_h];
            Initialize();
        }

        public void Initialize()
        {
            string[] inputLines = null;
            if (input_dialog != "")
            {
                // Rows are split on "{break}". Empty pieces are dropped, so a blank row does not
                // count and the rows after it move up.
                inputLines = Dialog.Get(input_dialog).Split(new string[] { "{break}" }, System.StringSplitOptions.RemoveEmptyEntries);
            }

            System.Random r = Methods.GetRandomizer();
            for (int cx = 0; cx < size_w; cx++)
            {
                for (int cy = 0; cy < size_h; cy++)
                {
                    if (inputLines == null)
                    {
                        // Each cell has an even chance of starting alive.
                        field[cx, cy] = r.Next(0, 2) == 0;
                    }
                    else
                    {
                        // inputLines[cy] is row cy and character cx is column cx. Any character
                        // other than '-' makes a live cell, and positions past the given text are
                        // dead. For the row "-X-", only cx = 1 is alive.
                        field[cx, cy] = cy < inputLines.Length && cx < inputLines[cy].Length && inputLines[cy][cx] != '-';
                    }

                    if (field[cx, cy] && is_damage_player)
                    {
                        Add(mass_colliders[cx, cy]);
                    }
                }
            }
        }

        public void Restart()
        {
            // A running restart is cancelled first, so two restarts never interleave their
            // blinking and randomizing.
            if (coroutine_restart != null && !coroutine_restart.Finished)
                coroutine_restart.Cancel();
            Add(coroutine_restart = new Coroutine(CoroutineRestart(), true));
        }

        /// <summary>
        /// The timing is a 0.2 s pause, three 0.4 s blinks, a new random field, and 0.16 s more, so
        /// stepping resumes about 1.56 s after the call.
        /// </summary>
        public System.Collections.IEnumerator CoroutineRestart()
        {
            is_stopped = true;
            yield return 0.2f;
            for (int i = 0; i < 3; i++)
            {
                yield return 0.2f;
                is_shown = false;
                yield return 0.2f;
                is_shown = true;
            }
            System.Random r = Methods.GetRandomizer();
            for (int cx = 0; cx < size_w; cx++)
            {
                for (int cy = 0; cy < size_h; cy++)
                {
                    bool was_alive = field[cx, cy];
                    field[cx, cy] = r.Next(0, 2) == 0;
                    // As in GotoNextState, a collider is added or removed only when its cell
                    // changes, so a cell that dies here does not keep killing.
                    if (field[cx, cy] != was_alive && is_damage_player)
                    {
                        if (field[cx, cy]) Add(mass_colliders[cx, cy]);
                        else Remove(mass_colliders[cx, cy]);
                    }
                }
            }
            yield return 0.16f;
            // Stepping resumes here even on a field that started paused waiting for its signal.
            is_stopped = false;
        }

        public override void Update()
        {
            base.Update();
            if (!is_stopped)
            {
                timer_update += Engine.DeltaTime;
                // Resetting the timer to 0 drops any leftover time, so at most one generation runs
                // per frame.
                if (timer_update >= period_update)
                {
                    timer_update = 0;
                    GotoNextState();
                }
            }
        }

        public override void Render()
        {
            base.Render();

            switch (style)
            {
                case "Horizontal":
                    // A horizontal style widens the background by 4 px on the left and right with
                    // a 1 px top border; a vertical style adds 4 px above and below instead.
                    Draw.Rect(Position + new Vector2(-4, -1), size_w * cell + 8, size_h * cell + 1, color_background);
                    break;
                case "Vertical":
                    Draw.Rect(Position + new Vector2(-1, -4), size_w * cell + 1, size_h * cell + 8, color_background);
                    break;
                default:
                    Draw.Rect(Position + new Vector2(-1, -1), size_w * cell + 1, size_h * cell + 1, color_background);
                    break;
            }
            

            if (is_shown)
            {
                for (int cx = 0; cx < size_w; cx++)
                {
                    for (int cy = 0; cy < size_h; cy++)
                    {
                        if (field[cx, cy])
                        {
                            // Drawing cell - 1 pixels leaves a 1 px gap that shows the background
                            // as grid lines.
                            Draw.Rect(Position.X + cx * cell, Position.Y + cy * cell, cell - 1, cell - 1, color_cell);
                        }
                    }
                }
                foreach (GameOfLifeBomb bomb in list_bombs)
                {
                    foreach (Point p in bomb.GetListCoords)
                    {
                        // Cleared bomb cells flash between the bomb's color and black, following
                        // the bomb's isVisible.
                        Draw.Rect(Position.X + p.X * cell, Position.Y + p.Y * cell, cell - 1, cell - 1, bomb.isVisible ? bomb.GetColor : Color.Black);
                    }
                }
            }
        }

        // Game of life rules here
        public void GotoNextState()
        {
            for (int cx = 0; cx < size_w; cx++)
            {
                for (int cy = 0; cy < size_h; cy++)
                {
                    field_old[cx, cy] = field[cx, cy];
                }
            }
            for (int cx = 0; cx < size_w; cx++)
            {
                for (int cy = 0; cy < size_h; cy++)
                {
                    int sum = 0;
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            if (dx != 0 || dy != 0)
                            {
                                // Neighbors wrap around the edges. Adding the size before the
                                // modulo keeps the index non-negative: for cx = 0 and dx = -1 with
                                // a width of 48, (0 - 1 + 48) % 48 = 47.
                                if (field_old[(cx + dx + size_w) % size_w, (cy + dy + size_h) % size_h])
                                {
                                    sum += 1;
                                }
                            }
                        }
                    }
                    // A live cell survives with 2 or 3 neighbors and a dead cell is born with
                    // exactly 3. A live cell with 4 neighbors dies, and a dead cell with 3 comes
                    // alive.
                    field[cx, cy] = (field_old[cx, cy] && sum == 2) || sum == 3;
                    // A collider is added or removed only when its cell changes, so it is never
                    // attached twice.
                    if (field[cx, cy] != field_old[cx, cy] && is_damage_player)
                    {
                        if (field[cx, cy])
                        {
                            Add(mass_colliders[cx, cy]);
                        }
                        else
                        {
                            Remove(mass_colliders[cx, cy]);
                        }
                    }
                }
            }
        }


        private void RemoveCell(int cx, int cy)
        {
            field[cx, cy] = false;
            // field_old is cleared as well, so the cell cannot count as alive in any later read of
            // the old generation.
            field_old[cx, cy] = false;
            // Colliders exist only on a field that damages the player.
            if (is_damage_player) Remove(mass_colliders[cx, cy]);
        }

        /// <summary>
        /// Puts a glider (heading down and right) around the cell under center, wrapping at the
        /// edges like the rules do. Cells already alive stay alive.
        /// </summary>
        public void AddGlider(Vector2 center)
        {
            // The world position becomes a cell index by dividing by the cell size and truncating
            // toward zero. For example, 12 px right of the field with 5 px cells gives column 2.
            int cx = (int)((center.X - Position.X) / cell);
            int cy = (int)((center.Y - Position.Y) / cell);
            foreach (Point p in new Point[] { new Point(0, -1), new Point(1, 0), new Point(-1, 1), new Point(0, 1), new Point(1, 1) })
            {
                int ncx = (cx + p.X + size_w) % size_w;
                int ncy = (cy + p.Y + size_h) % size_h;
                // Cells that are already alive are skipped, so their collider is not added a
                // second time.
                if (field[ncx, ncy]) continue;
                field[ncx, ncy] = true;
                if (is_damage_player) Add(mass_colliders[ncx, ncy]);
            }
        }

        public void Activate()
        {
            is_stopped = false;
        }

        public Portaline.SignalGetComponent GetSignalComponent => signal;

        /// <summary>
        /// Both edges are inclusive, so a point exactly on the right or bottom edge passes here but
        /// maps to index size_w or size_h. CheckBombOnField therefore checks the range again.
        /// </summary>
        public bool isVectorOnField(Vector2 center)
        {
            return Position.X <= center.X && center.X <= Position.X + size_w * cell &&
                Position.Y <= center.Y && center.Y <= Position.Y + size_h * cell;
        }

        public void CheckBombOnField(GameOfLifeBomb bomb)
        {
            Vector2 bombCenter = bomb.Center;
            if (isVectorOnField(bombCenter))
            {
                int cx = (int)((bombCenter.X - Position.X) / cell);
                int cy = (int)((bombCenter.Y - Position.Y) / cell);

                // Only a live cell under the bomb's center sets it off; a bomb over a dead cell
                // keeps falling.
                if (cx >= 0 && cx < size_w && cy >= 0 && cy < size_h && field[cx, cy])
                {
                    list_bombs.Add(bomb);
                    bomb.Explode(this);
                    is_stopped = true;
                    // Offsets are written as "dx,dy" pairs separated by ';'. An unknown bomb type
                    // clears only the cell that was hit.
                    string coords_to_check = "0,0";
                    switch (bomb.GetBombType)
                    {
                        case "small":
                            // The small bomb clears a plus of 5 cells, the medium one a 3×3 block
                            // of 9, and the big one that block plus the 4 cells two steps away in
                            // a straight line, 13 in all.
                            coords_to_check = "0,0;-1,0;+1,0;0,-1;0,+1";
                            break;
                        case "medium":
                            coords_to_check = "0,0;-1,0;+1,0;0,-1;0,+1;-1,-1;-1,+1;+1,-1;+1,+1";
                            break;
                        case "big":
                            coords_to_check = "0,0;-1,0;+1,0;0,-1;0,+1;-1,-1;-1,+1;+1,-1;+1,+1;+2,0;-2,0;0,-2;0,+2";
                            break;
                    }
                    foreach (string cs in coords_to_check.Split(';'))
                    {
                        int ncx = cx + int.Parse(cs.Before(","));
                        int ncy = cy + int.Parse(cs.After(","));
                        // Offsets are at most 2, so a single wrap step is enough to bring the
                        // index back into range on grids at least 2 cells in each direction.
                        if (ncx < 0) ncx += size_w; if (ncy < 0) ncy += size_h; if (ncx >= size_w) ncx -= size_w; if (ncy >= size_h) ncy -= size_h;
                        if (field[ncx, ncy])
                        {
                            // Only cells that were alive are cleared and recorded, so the bomb
                            // flashes exactly the cells it removed.
                            RemoveCell(ncx, ncy);
                            bomb.AddExplodePoint(ncx, ncy);
                        }
                    }
                }
            }
        }

        public void RemoveBomb(GameOfLifeBomb bomb)
        {
            list_bombs.Remove(bomb);
            // Stepping resumes once the last exploding bomb is gone.
            if (list_bombs.Count == 0)
            {
                is_stopped = false;
            }
        }
    }
}
