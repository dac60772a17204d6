/*
 * Moves a falling piece made of blocks across a CelestrisGridEntity one cell at a time and hands
 * its blocks to the grid when it lands. Awake must run before any move or rotation: it creates one
 * TetrisBlockFigure per prototype coordinate inside a 7-by-7 box anchored at (ax, ay), and builds
 * autotiled visuals and an optional drop shadow. Update counts down the fall delay and calls Fall,
 * which uses TryMove. A blocked downward move fixes the blocks into the grid, scores points,
 * starts the row check and removes the figure. Rotate turns the blocks about the box centre,
 * shifting the piece back inside the field, and rebuilds the visuals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.BelveRel.Utils;
using Celeste.Mod.BelveRel.Controllers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste.Mod.BelveRel.Backdrops;
using MonoMod.Utils;
using Celeste.Mod.BelveRel.Entities;
using Celeste.Mod.BelveRel.Controllers.Assists;
using static Celeste.Mod.BelveRel.Utils.Methods;

namespace Celeste.Mod.BelveRel.Celestris
{
    class TetrisFigure : Entity
    {
        // Игрок
        private Player player;
        // Игровое поле
        private CelestrisGridEntity grid;
        // Источник света
        private VertexLight light_shadow;

        // Прототип фигуры
        private FigurePrototype proto;
        // Информация о прототипе
        private FigureInfo info;

        // Спрайты блоков
        private BlockVisual visual;

        // Контейнер блоков
        private List<TetrisBlock> list_blocks;
        // Карта тайлов
        private TileGrid tilegrid;
        // Карта тайлов тени
        private TileGrid tilegrid_shadow;

        // Временной отрезок до падения
        private float delay;
        // Период падения
        private float period_fall;

        // Очки жизней блока
        private int block_lifes;

        // Паттерн вращения
        private string rotate_pattern;

        // Координата x верхнего левого угла прототипа
        private int ax;
        // Координата y верхнего левого угла прототипа
        private int ay;

        // Индекс буквы в паттерне
        private int rotate_index = 0;

        // Величина смещения тени вниз в клетках
        private int shadow_dy;

        // Фигура зафиксирована?
        private bool is_fixed = false;
        // Фигура на ускорителе?
        private bool is_on_speeds = false;

        /// <summary>
        /// Builds a figure for the given grid. Blocks are created later, in Awake, and the delay
        /// starts at a full fall period.
        /// </summary>
        public TetrisFigure(CelestrisGridEntity grid, int ax, int ay, BlockVisual visual, FigurePrototype prototype, float period_fall, FigureColorEnum color = FigureColorEnum.White, int block_lifes = 0)
        {
            this.grid = grid;
            this.ax = ax;
            this.ay = ay;
            this.visual = visual;
            this.proto = prototype;
            this.period_fall = period_fall;
            this.delay = period_fall;
            this.block_lifes = block_lifes;
        }
        /// <summary>
        /// Builds a figure without a grid or visual; Awake picks the first grid in the level. The
        /// huge fall period means that, in practice, it never falls on its own.
        /// </summary>
        public TetrisFigure(int ax, int ay, FigureEnum type, int block_lifes)
        {
            this.ax = ax;
            this.ay = ay;
            proto = new FigurePrototype(type, false, false);
            period_fall = 9999999f;
            delay = period_fall;
            this.block_lifes = block_lifes;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            Level level = scene as Level;
            player = level.Tracker.GetEntity<Player>();
            // Fallback grid lookup. If the level has no grid, the figure removes itself before
            // creating any blocks, so list_blocks stays null.
            if (grid == null)
            {
                grid = level.Entities.FindAll<CelestrisGridEntity>().FirstOrDefault();
            }
            if (grid == null)
            {
                RemoveSelf();
                return;
            }

            info = FigureController.GetFigureInfo(proto.type);

            // Each letter of rotate_pattern is one rotation step, with R turning one way and L the
            // other. "RL" and "LR" alternate, so the piece flips between two orientations; an
            // empty pattern disables Rotate.
            switch (info.GetRotateType) {

                case FigureRotateEnum.Normal:
                    rotate_pattern = "R";
                    break;
                case FigureRotateEnum.TwoDirs:
                    rotate_pattern = "RL";
                    break;
                case FigureRotateEnum.TwoDirsOtherwise:
                    rotate_pattern = "LR";
                    break;
                case FigureRotateEnum.NoRotate:
                    rotate_pattern = "";
                    break;

            }

            this.Position = grid.GetCellCenter(ax, ay);
            list_blocks = new List<TetrisBlock>();

            Color acolor = FigureController.GetAltColorFromEnum(proto.color);
            foreach (var coords in info.GetListCoords)
            {
                // Prototype coordinates live in a 7-wide box, so flipping maps x to 6 - x. For
                // example, column 1 becomes column 5, and the centre column 3 stays put.
                int coord_x = proto.is_flip_horiz ? 6 - coords.X : coords.X;
                int coord_y = proto.is_flip_vert ? 6 - coords.Y : coords.Y;
                TetrisBlockFigure block = new TetrisBlockFigure(grid, this, visual, acolor, coord_x + ax, coord_y + ay, block_lifes, is_fixed);
                list_blocks.Add(block);
                level.Add(block);
            }

            // Sorts bottom row first, right to left within a row. With key 1000*cy+cx, a block at
            // (2,5) (key 5002) comes before one at (4,4) (key 4004). The key assumes columns stay
            // below 1000.
            list_blocks = list_blocks.OrderByDescending(t => 1000 * t.GetCY + t.GetCX).ToList();
            Add(light_shadow = new VertexLight(Methods.GetColorBetween(Color.White, acolor, .7f), 1, 24, 48));

            CreateTilegrid();
        }

        public void CreateTilegrid() {

            // Old tile grids are removed first, so repeated calls, such as the one after a
            // rotation, don't stack visuals.
            if (tilegrid != null) Remove(tilegrid);
            if (tilegrid_shadow != null) Remove(tilegrid_shadow);

            char tid = FigureController.GetTileIDfromColorEnum(proto.color);
            int cell_size = grid.GetCellSize;

            // Each cell spans cell_size tiles. The map has one padding tile on the left and top
            // and spare room beyond the figure's width and height, so the autotiler sees empty
            // tiles around every edge.
            char[,] clevel = new char[info.GetWidth * cell_size + 2 + 20, info.GetHeight * cell_size + 20 + 2];
            char[,] cshadow = new char[info.GetWidth * cell_size + 2 + 20, info.GetHeight * cell_size + 20 + 2];

            foreach (var block in list_blocks) {

                int block_ax = block.GetCX - ax;
                int block_ay = block.GetCY - ay;

                for (int _dx = 0; _dx < cell_size; _dx++) {
                    for (int _dy = 0; _dy < cell_size; _dy++) {

                        // The +1 is that padding tile. The shadow map gets the same shape, filled
                        // with a single tile id.
                        clevel[cell_size * block_ax + _dx + 1, cell_size * block_ay + _dy + 1] = tid;
                        cshadow[cell_size * block_ax + _dx + 1, cell_size * block_ay + _dy + 1] = 'B';
                    }
                }
            }

            // Autotiling draws random variants. Pushing a seed taken from the global generator
            // keeps those draws off the global generator, and PopRandom restores it afterwards.
            Calc.PushRandom(Calc.Random.Next());

            if (GameController.isShowShadows()) {

                VirtualMap<char> map_shadow = new VirtualMap<char>(cshadow, (char)0);
                Add(tilegrid_shadow = GFX.FGAutotiler.GenerateMap(map_shadow, false).TileGrid);
                tilegrid_shadow.Color = Color.White * .6f;
                ShadowLocate();
            }

            VirtualMap<char> map = new VirtualMap<char>(clevel, (char)0);
            Add(tilegrid = GFX.FGAutotiler.GenerateMap(map, false).TileGrid);
            // Tile 1 sits 8 px right of this offset, cancelling the -8, and -4*cell_size moves
            // back half a cell, since this code treats a cell as 8*cell_size pixels. So a block at
            // prototype column 0 starts at the left edge of cell ax.
            tilegrid.Position = new Vector2(-8f - 4 * cell_size, -8f - 4 * cell_size);

            Calc.PopRandom();
        }

        private void ShadowLocate() {
            int cell_size = grid.GetCellSize;
            shadow_dy = int.MaxValue;
            int H = grid.GetFieldHeight;
            foreach (var block in this.list_blocks) {

                int bx = block.GetCX;
                int by = block.GetCY + 1;

                // Walks down from the row under the block, passing through rows above the field
                // (negative y) and free cells. It stops at the first occupied cell or at the field
                // height.
                for (; by < 0 || (by < H && grid.isCellFree(bx, by)); by++) { }
                // Example: a block in row 5, with rows 6 and 7 free and row 8 taken, stops at by =
                // 8, giving 8 - 5 - 1 = 2 rows of drop. The smallest drop over all blocks is how
                // far the whole piece can fall.
                int new_shadow_dy = by - block.GetCY - 1;
                if (shadow_dy > new_shadow_dy) shadow_dy = new_shadow_dy;
            }

            // Shifts the shadow tiles down by shadow_dy cells of 8*cell_size pixels each, starting
            // from the same base offset as the figure's own tile grid.
            tilegrid_shadow.Position = new Vector2(-8 - 4 * cell_size, (-8 - 4 * cell_size) + 8 * cell_size * shadow_dy);
            light_shadow.Position = new Vector2(40, 48 + 8 * cell_size * shadow_dy);
        }

        public override void Update()
        {
            base.Update();

            // The fall timer runs only while the player can move, unless the session flag lifts
            // that check. The actual drop also requires game state 0.
            if ((PlayerCanMove(player)) || (SceneAs<Level>()).Session.GetFlag("celestrisDontCheckPlayer"))
            {
                delay -= Engine.DeltaTime;

                if (delay <= 0 && GameController.GetGameState() == 0)
                {
                    delay = this.period_fall;
                    // Each row gained while on the speeds scores 10 points. A move blocked by
                    // another figure, or a landing, scores nothing here.
                    if (Fall() == FigureMoveAction.Move)
                    {
                        if (is_on_speeds)
                            GameController.AddPoints(10);
                    }
                }
            }
        }

        /// <summary>
        /// After a dash down, the figure falls every 0.04 s for the rest of its life and earns
        /// points for each row through Update.
        /// </summary>
        public void DashDown() {
            delay = .04f;
            period_fall = .04f;
            is_on_speeds = true;
        }

        /// <summary>
        /// Фигура падает на 1 клетку
        /// </summary>
        public FigureMoveAction Fall() {

            // Any result other than Stop, including Ignore when another figure is in the way,
            // leaves the figure falling.
            FigureMoveAction action = this.TryMove(0, 1);
            if (action != FigureMoveAction.Stop)
                return action;

            // Landing scores 10 per remaining block, e.g. 40 for four blocks.
            GameController.AddPoints(10 * list_blocks.Count);

            foreach (var block in list_blocks)
            {
                block.isFixed = true;
                // A block that lands overlapping a living player is destroyed instead of being
                // added to the grid.
                if (player != null && !player.Dead && block.CollideCheck(player))
                {
                    block.Destroy();
                }
                else
                {
                    grid.AddBlock(this, block);
                    if (GameController.GoalType() == GoalEnum.FinalBattlePhase1 && visual != BlockVisual.None)
                    {
                        FinalBattleController.AddBlock(block);                        
                    }
                }
            }
            // In the first final battle phase, each landed block launches two gravity-affected
            // shots whose kind follows the figure color. Colors not listed in the switch keep the
            // White kind.
            if (GameController.GoalType() == GoalEnum.FinalBattlePhase1 && visual != BlockVisual.None)
            {
                FinalBattleController.CheckMap();

                Level l = SceneAs<Level>();
                BulletTypeEnum shotType = BulletTypeEnum.White;

                switch (proto.color)
                {
                    case FigureColorEnum.Red:
                        shotType = BulletTypeEnum.ArrowRed;
                        break;
                    case FigureColorEnum.Orange:
                        shotType = BulletTypeEnum.ArrowRed;
                        break;
                    case FigureColorEnum.Yellow:
                        shotType = BulletTypeEnum.ArrowYellow;
                        break;
                    case FigureColorEnum.Green:
                        shotType = BulletTypeEnum.ArrowGreen;
                        break;
                    case FigureColorEnum.RoyalBlue:
                        shotType = BulletTypeEnum.ArrowBlue;
                        break;
                    case FigureColorEnum.DarkBlue:
                        shotType = BulletTypeEnum.ArrowBlue;
                        break;
                    case FigureColorEnum.DarkViolet:
                        shotType = BulletTypeEnum.ArrowViolet;
                        break;
                    case FigureColorEnum.Gray:
                        shotType = BulletTypeEnum.StarYellow;
                        break;
                }

                foreach (var block in list_blocks)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        // Speed is 150 to 249, because the upper bound of Next is exclusive. The
                        // angle is 1.45π plus up to 0.1π from NextAngle, pointing roughly straight
                        // up since screen y grows downward; gravity of 360 pulls the shots back
                        // down.
                        float s = Methods.GetRandomizer().Next(150, 250);
                        float azimuth = (float)(Math.PI * 1.45 + .05 * Calc.NextAngle(Methods.GetRandomizer()));

                        l.Add(new AlienShotGrav(grid.GetCellCenter(block.GetCX, block.GetCY), Calc.AngleToVector(azimuth, s), new Vector2(0, 360), shotType, ""));
                    }
                    
                }
            }

            // The grid rebuilds its visuals to include the new blocks. Outside that battle phase,
            // the game pauses while the grid's row check runs as a coroutine.
            grid.CreateTilegrid();
            if (GameController.GoalType() != GoalEnum.FinalBattlePhase1)
            {
                GameController.SetGameState(GameStateEnum.Paused);
                grid.Add(new Coroutine(grid.CheckRows()));
            }
            
            // From here on isFixed reports true, even to code still holding this removed figure.
            is_fixed = true;
            RemoveSelf();
            return action;
        }

        /// <summary>
        /// Попытка перемещения
        /// </summary>
        public FigureMoveAction TryMove(int dx, int dy, bool is_check_cells = true)
        {
            // Every call restarts the fall timer, even one that ends up not moving.
            delay = period_fall;

            // A target cell that isn't free ends the move, except above the field's top within its
            // columns, where blocks may stick out. Moving down returns Stop; any other direction
            // returns SpawnNext.
            if (is_check_cells)
            {
                foreach (var block in this.list_blocks)
                {

                    int nx = block.GetCX + dx;
                    int ny = block.GetCY + dy;

                    if (!grid.isCellFree(nx, ny))
                    {
                        if (ny >= 0 || !grid.isInBoundsHoriz(nx))
                        {
                            return dy > 0 ? FigureMoveAction.Stop : FigureMoveAction.SpawnNext;
                        }
                    }
                }
            }

            // When block collisions are on, the same cell test runs again. In addition, any other
            // figure on the same grid occupying a target cell gives Ignore, and nothing moves.
            if (GameController.isCheckBlockCollisions()) {

                List<TetrisFigure> list_figures = (SceneAs<Level>())?.Entities?.FindAll<TetrisFigure>()?.FindAll(t => (t.grid == this.grid) && t != this) ?? new List<TetrisFigure>();

                foreach (var block in this.list_blocks) {

                    int nx = block.GetCX + dx;
                    int ny = block.GetCY + dy;

                    if (!grid.isCellFree(nx, ny)) {
                        // Блоки на координатах [0; -1] могут выходить за пределы игрового поля по вертикали
                        if (ny >= 0 || !grid.isInBoundsHoriz(nx)) {
                            return dy > 0 ? FigureMoveAction.Stop : FigureMoveAction.SpawnNext;
                        }
                    }

                    if (list_figures.Exists(t => t.isOnCell(nx, ny))) {
                        return FigureMoveAction.Ignore;
                    }
                }
            }

            // The anchor and every block move by the same offset. This keeps the blocks' positions
            // relative to (ax, ay) unchanged, which CreateTilegrid and Rotate rely on.
            this.ax += dx;
            this.ay += dy;
            this.Position = grid.GetCellCenter(ax, ay);

            for (int i = 0; i < this.list_blocks.Count; i++)
            {
                this.list_blocks[i].SetCoords(
                    this.list_blocks[i].GetCX + dx,
                    this.list_blocks[i].GetCY + dy, false
                );
            }

            // The shadow grid exists only when shadows were on at the last CreateTilegrid, so only
            // then is its drop recomputed.
            if (tilegrid_shadow != null) {
                ShadowLocate();
            }

            return FigureMoveAction.Move;
        }

        /// <summary>
        /// Поворот фигуры
        /// </summary>
        public void Rotate()
        {
            if (rotate_pattern == "" || !grid.isCanRotateFigures) return;

            // Reads the current pattern letter; the index advances only after a rotation succeeds.
            int rot = rotate_pattern[rotate_index] == 'R' ? 1 : -1;
            int mx = 0, my = 0;

            List<Point> list_points = new List<Point>();

            for (int i = 0; i < this.list_blocks.Count; i++)
            {
                int bx = this.list_blocks[i].GetCX - (ax + 3);
                int by = this.list_blocks[i].GetCY - (ay + 3);

                // Rotates each block about the cell (ax+3, ay+3), the centre of the 7-wide box, so
                // offset (bx, by) becomes (rot*by, -rot*bx). With rot = 1, a block one cell right
                // of the pivot, (1, 0), ends one cell above it, (0, -1).
                Point new_point = new Point(ax + 3 + rot * by, ay + 3 - rot * bx);

                list_points.Add(new_point);

                // If a rotated block would leave the field, the whole figure is shifted back in;
                // when several blocks overflow, the largest overflow sets the shift. There is no
                // check for the top, because rows above the field are allowed.
                if (new_point.X < 0)
                    mx = Math.Max(mx, -new_point.X);
                if (new_point.X >= grid.GetFieldWidth)
                    mx = Math.Min(mx, (grid.GetFieldWidth - new_point.X) - 1);
                if (new_point.Y >= grid.GetFieldHeight)
                    my = Math.Min(my, (grid.GetFieldHeight - new_point.Y) - 1);
            }

            bool is_blocked = false;

            bool is_check_blockcollisions = GameController.isCheckBlockCollisions();

            List<TetrisFigure> list_figures;
            if (is_check_blockcollisions)
            {
                list_figures = (SceneAs<Level>())?.Entities?.FindAll<TetrisFigure>()?.FindAll(t => (t.grid == this.grid) && t != this) ?? new List<TetrisFigure>();
            }
            else
            {
                list_figures = new List<TetrisFigure>();
            }

            foreach (var point in list_points)
            {
                // The rotation is refused if any shifted point lands on an occupied cell inside
                // the field or leaves the columns, even above the top. With block collisions on,
                // it is also refused if a point overlaps another figure on the same grid.
                if ((point.Y >= 0 && !grid.isCellFree(point.X + mx, point.Y + my)) || !grid.isInBoundsHoriz(point.X + mx) || (is_check_blockcollisions && list_figures.Exists(t => t.isOnCell(point.X + mx, point.Y + my))))
                {
                    is_blocked = true;
                }
            }

            if (is_blocked)
            {
                // A refused rotation plays the error sound and leaves the blocks, pattern index
                // and fall timer untouched.
                Audio.Play("event:/mitaro/error");
                return;
            }

            // The Invincible assist is forced on while blocks move and the tile grid is rebuilt.
            // It is switched back off afterwards only if it was off before.
            bool originInvincible = SaveData.Instance.Assists.Invincible;
            if (!originInvincible)
            {
                SaveData.Instance.Assists.Invincible = true;
            }

            rotate_index++;
            if (rotate_index >= rotate_pattern.Length) rotate_index = 0;

            delay = period_fall;

            this.ax += mx;
            this.ay += my;

            // list_points was built in list_blocks order, so index i still pairs each block with
            // its rotated cell. The re-sort must therefore come after this loop.
            for (int i = 0; i < list_points.Count; i++)
            {
                this.list_blocks[i].SetCoords(
                    list_points[i].X + mx,
                    list_points[i].Y + my,
                    false
                );
            }

            this.list_blocks = this.list_blocks.OrderByDescending(t => 1000 * t.GetCY + t.GetCX).ToList();
            this.Position = grid.GetCellCenter(ax, ay);

            CreateTilegrid();



            if (!originInvincible)
            {
                SaveData.Instance.Assists.Invincible = false;
            }

            // Если игрок не дрыгался после поворота блоков клеток, выталкиваем его вверх на 1
            Player player = SceneAs<Level>().Tracker.GetEntity<Player>();

            if (player != null)
            {
                // If the player now overlaps a solid, it is moved so its position is 8 pixels
                // above that solid's top.
                Solid solid_under = player.CollideFirst<Solid>();
                if (solid_under != null)
                {
                    player.MoveToY(solid_under.Top - 8, null);
                }
            }
            
        }

        /// <summary>
        /// Удаляет данный блок из контейнера, и удаляет фигуру, если в ней больше не осталось блоков
        /// </summary>
        public void RemoveBlock(TetrisBlock block)
        {
            // Для обеспечения стабильности
            rotate_index = 0;
            rotate_pattern = "R";

            // Removing the last block marks the figure fixed and removes it. The reset above also
            // lets a figure whose type had no rotation rotate one way from now on.
            list_blocks.Remove(block);
            if (list_blocks.Count == 0)
            {
                is_fixed = true;
                RemoveSelf();
            }
        }

        public void Stop()
        {
            // Uses the same effectively-never period as the grid-less constructor. Setting delay
            // as well halts a fall that is already counting down.
            this.period_fall = 9999999f;
            this.delay = period_fall;
        }

        public bool isOnCell(int cx, int cy) {
            // Linear scan of block cells, used to detect overlaps between figures on the same
            // grid.
            foreach (TetrisBlockFigure block in list_blocks) {
                if (block.GetCX == cx && block.GetCY == cy) return true;
            }
            return false;
        }

        #region Getters

        public CelestrisGridEntity GetGrid
        {
            get { return grid; }
        }

        public List<TetrisBlock> GetListBlocks
        {
            get { return list_blocks; }
        }

        /// <summary>
        /// Возвращает абсолютный центр фигуры
        /// </summary>
        public Vector2 GetFigureCenter
        {
            // The rotation pivot cell, three cells right of and three cells below the anchor.
            get { return grid.GetCellCenter(ax + 3, ay + 3); }
        }

        /// <summary>
        /// Фигура дошла до низа и была "зафиксирована" в игровом поле
        /// </summary>
        public bool isFixed
        {
            get { return is_fixed; }
        }

        public bool isOnSpeeds
        {
            get { return is_on_speeds; }
        }

        public FigureColorEnum GetColor
        {
            get { return proto.color; }
        }

        /// <summary>
        /// Rows the figure can still drop, as found by ShadowLocate. It is updated only while
        /// shadows are shown.
        /// </summary>
        public int GetShadowDY
        {
            get { return shadow_dy; }
        }

        public int GetCX
        {
            get { return ax; }
        }

        public int GetCY
        {
            get { return ay; }
        }

        #endregion
    }
}
