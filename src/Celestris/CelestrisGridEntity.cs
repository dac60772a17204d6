using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel.Celestris;

/// <summary>
/// The playfield: a field of cells that landed figures fill, drawn as one autotiled tile grid. It
/// starts the game controllers for the level, clears full rows and runs the game over.
/// </summary>
[CustomEntity("BelveRel/CelestrisGridEntity")]
internal class CelestrisGridEntity : Entity
{
    /// <summary>
    /// Set when the grid is built, so mapped blocks built after it find it in their constructors.
    /// TetrisController clears it once the grid has left the level.
    /// </summary>
    public static CelestrisGridEntity Instance;

    private Level level;
    private TileGrid tilegrid;
    private Entity chase_entity;
    private Color chase_color;

    // Tile id per cell, ' ' is empty; '~' is occupied by a block that draws itself.
    private char[,] field;
    private TetrisBlock[,] blocks;

    private GameoverAction gameover_action;
    private string next_level_id;
    private int width, height;
    private int cell_size;
    private bool is_show_border;
    private bool is_gameover;

    public CelestrisGridEntity(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        // 1 gives 8 px cells with small textures, 2 gives 16 px cells.
        cell_size = data.Int("cellSize", 2);
        width = Math.Max(1, data.Width / GetGridSize);
        height = Math.Max(1, data.Height / GetGridSize);
        next_level_id = data.Attr("nextLevelID", "");
        is_show_border = data.Bool("showBorder", true);
        isInfiniteDashes = data.Bool("infiniteDashes", false);
        isCanMoveFigures = data.Bool("canMoveFigures", true);
        isCanRotateFigures = data.Bool("canRotateFigures", true);
        gameover_action = data.Enum("gameoverAction", GameoverAction.SkillIssue);
        // Drawn at the terrain depth; the hitbox only gives the field's size and Center.
        Depth = -10000;
        Collider = new Hitbox(width * GetGridSize, height * GetGridSize);

        field = new char[width, height];
        blocks = new TetrisBlock[width, height];
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                field[x, y] = ' ';

        Instance = this;
        GameController.Initialize(data);
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        level = scene as Level;

        GameController.Load(level);
        TetrisController.Load();
        if (GameController.GoalType() == GoalEnum.FinalBattlePhase1)
            FinalBattleController.Initialize(this, level);

        CreateTilegrid();
    }

    public override void Update()
    {
        base.Update();
        // The game clock is shared, so only the current grid advances it.
        if (Instance == this)
            GameController.Update(level);
    }

    public override void Render()
    {
        base.Render();

        // The column the chased entity stands in, where the next figure spawns.
        if (chase_entity != null && chase_entity.Scene != null)
        {
            int cx = GetCX(chase_entity.Center);
            if (isInBoundsHoriz(cx))
                Draw.Rect(X + cx * GetGridSize, Y, GetGridSize, height * GetGridSize, chase_color * 0.2f);
        }

        if (is_show_border)
            Draw.HollowRect(X - 1, Y - 1, width * GetGridSize + 2, height * GetGridSize + 2, Color.White);
    }

    public override void DebugRender(Camera camera)
    {
        base.DebugRender(camera);
        if (GameController.GoalType() == GoalEnum.FinalBattlePhase1)
            FinalBattleController.DebugRender();
    }

    /// <summary>
    /// Places a landed figure's block. A block that lands above the top or on a taken cell cannot
    /// be placed: it breaks, counting toward no goal, and the game is over.
    /// </summary>
    public void AddBlock(TetrisFigure figure, TetrisBlock block)
    {
        int cx = block.GetCX, cy = block.GetCY;
        if (!isCellFree(cx, cy))
        {
            block.ActualDestroy(is_count_goal: false);
            GameController.Gameover();
            return;
        }
        field[cx, cy] = FigureController.GetTileIDfromColorEnum(figure.GetColor);
        blocks[cx, cy] = block;

        if (GameController.GoalType() == GoalEnum.FillBlocks)
            GameController.AddGoalCurrent(1);
    }

    public void AddBlock(TetrisBlock block, char tile_id)
    {
        if (!isInBounds(block.GetCX, block.GetCY)) return;
        field[block.GetCX, block.GetCY] = tile_id;
        blocks[block.GetCX, block.GetCY] = block;
    }

    /// <summary>
    /// Frees the block's cell only while the cell still holds this block, so a second call does
    /// nothing.
    /// </summary>
    public void RemoveBlock(TetrisBlock block)
    {
        int cx = block.GetCX, cy = block.GetCY;
        if (!isInBounds(cx, cy) || blocks[cx, cy] != block) return;
        field[cx, cy] = ' ';
        blocks[cx, cy] = null;
    }

    /// <summary>
    /// Rebuilds the tile grid from the field. Blocks marked '~' draw themselves and get no tiles.
    /// </summary>
    public void CreateTilegrid()
    {
        if (tilegrid != null) Remove(tilegrid);

        char[,] tiles = new char[width * cell_size, height * cell_size];
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                if (field[x, y] != ' ' && field[x, y] != '~')
                    for (int dx = 0; dx < cell_size; dx++)
                        for (int dy = 0; dy < cell_size; dy++)
                            tiles[x * cell_size + dx, y * cell_size + dy] = field[x, y];

        // Same fresh random state as the figures' tile grids, so the level's generator is not
        // advanced.
        Calc.PushRandom(Calc.Random.Next());
        Add(tilegrid = GFX.FGAutotiler.GenerateMap(new VirtualMap<char>(tiles, (char)0), false).TileGrid);
        Calc.PopRandom();
    }

    /// <summary>
    /// Run after a figure lands, while the game is Paused. Full rows break, the rows above drop
    /// into their place, and lines and points are counted: 100 points times the square of the
    /// rows cleared at once. A row whose blocks did not all break (indestructible blocks) keeps
    /// them and does not count.
    /// </summary>
    public IEnumerator CheckRows()
    {
        List<int> rows = new List<int>();
        for (int y = 0; y < height; y++)
        {
            bool is_full = true;
            for (int x = 0; x < width && is_full; x++)
                is_full = field[x, y] != ' ';
            if (is_full) rows.Add(y);
        }

        List<int> cleared = new List<int>();
        List<bool> required = new List<bool>();
        foreach (int y in rows)
        {
            bool is_cleared = true, is_required = false;
            for (int x = 0; x < width; x++)
            {
                TetrisBlock block = blocks[x, y];
                char tile_id = field[x, y];
                if (block == null) continue;
                is_required |= block.isRequireDestroy;
                RemoveBlock(block);
                block.ActualDestroy();
                if (!block.isDestroyed)
                {
                    field[x, y] = tile_id;
                    blocks[x, y] = block;
                    is_cleared = false;
                }
            }
            if (!is_cleared) continue;
            cleared.Add(y);
            required.Add(is_required);

            // Rows above drop by one, top rows last, so each cleared row is filled from above.
            for (int yy = y - 1; yy >= 0; yy--)
                for (int x = 0; x < width; x++)
                {
                    field[x, yy + 1] = field[x, yy];
                    blocks[x, yy + 1] = blocks[x, yy];
                    blocks[x, yy + 1]?.Move(0, 1);
                }
            for (int x = 0; x < width; x++)
            {
                field[x, 0] = ' ';
                blocks[x, 0] = null;
            }
        }
        if (rows.Count > 0) CreateTilegrid();

        int n = cleared.Count;
        if (n > 0)
        {
            for (int i = 0; i < n; i++)
                GameController.AddLine(required[i]);

            BelveRelModule.Instance.Session.CelestrisTotalLines += n;
            BelveRelModule.Instance.SaveData.CelestrisTotalLines += n;
            switch (Math.Min(n, 6))
            {
                case 1: BelveRelModule.Instance.Session.CelestrisTotalLines1++; BelveRelModule.Instance.SaveData.CelestrisTotalLines1++; break;
                case 2: BelveRelModule.Instance.Session.CelestrisTotalLines2++; BelveRelModule.Instance.SaveData.CelestrisTotalLines2++; break;
                case 3: BelveRelModule.Instance.Session.CelestrisTotalLines3++; BelveRelModule.Instance.SaveData.CelestrisTotalLines3++; break;
                case 4: BelveRelModule.Instance.Session.CelestrisTotalLines4++; BelveRelModule.Instance.SaveData.CelestrisTotalLines4++; break;
                case 5: BelveRelModule.Instance.Session.CelestrisTotalLines5++; BelveRelModule.Instance.SaveData.CelestrisTotalLines5++; break;
                case 6: BelveRelModule.Instance.Session.CelestrisTotalLines6++; BelveRelModule.Instance.SaveData.CelestrisTotalLines6++; break;
            }

            // DestroyLinesN counts clears of at least N rows at once.
            GoalEnum goal = GameController.GoalType();
            if (goal >= GoalEnum.DestroyLines2 && goal <= GoalEnum.DestroyLines6 && n >= 2 + (goal - GoalEnum.DestroyLines2))
                GameController.AddGoalCurrent(1);

            foreach (var item in level.Entities.FindAll<CelestrisAdditionalCondition>())
                item.GetEvent("Multiline", n);

            GameController.AddPoints(100 * n * n);

            // A short hold so the break is seen before the next figure spawns.
            yield return 0.2f;
        }

        GameController.SetGameState(GameStateEnum.Normal);
    }

    /// <summary>
    /// Runs once per grid. Game over stops the game, then plays the grid's GameoverAction:
    /// SkillIssue covers the field with game-over tiles spreading out from the player and kills
    /// them; CarGameoverYeah and InflationDebt hand the kill to their overlays;
    /// MassiveTurretAttack fires every landed block at the player; Intro01 breaks the field and
    /// plays on; Nothing only stops the game.
    /// </summary>
    public IEnumerator CoroutineGameover(Vector2 player_center)
    {
        if (is_gameover) yield break;
        is_gameover = true;

        List<TetrisBlock> list_blocks = new List<TetrisBlock>();
        foreach (TetrisBlock block in blocks)
            if (block != null) list_blocks.Add(block);

        if (gameover_action == GameoverAction.Intro01)
        {
            foreach (TetrisBlock block in list_blocks)
            {
                block.ActualDestroy();
                if (block.isDestroyed) RemoveBlock(block);
            }
            CreateTilegrid();
            is_gameover = false;
            GameController.SetGameState(GameStateEnum.Normal);
            yield break;
        }

        GameController.SetGameState(GameStateEnum.Gameover);
        switch (gameover_action)
        {
            case GameoverAction.CarGameoverYeah:
                level.Add(new CarGameoverEntity(Color.Black * 0.8f));
                break;
            case GameoverAction.InflationDebt:
                level.Add(new DebtGameoverEntity());
                break;
            case GameoverAction.MassiveTurretAttack:
                foreach (TetrisBlock block in list_blocks)
                    level.Add(new AlienShotGrav(block.Center, Calc.AngleToVector(Calc.Angle(block.Center, player_center), 200f), Vector2.Zero, BulletTypeEnum.StarRed, ""));
                yield return 1f;
                Methods.PlayerDieWithChecks(level.Tracker.GetEntity<Player>(), Vector2.Zero);
                break;
            case GameoverAction.SkillIssue:
                string texture = "Evidence02/objects_celestris/gameover_tile0" + cell_size;
                int band = -1;
                foreach (TetrisBlock block in list_blocks.OrderBy(t => (t.Center - player_center).Length()))
                {
                    // One cell-wide ring of tiles per step.
                    int new_band = (int)((block.Center - player_center).Length() / GetGridSize);
                    if (new_band != band)
                    {
                        band = new_band;
                        yield return 0.03f;
                    }
                    level.Add(new GameoverTile(block, 6f, texture));
                }
                yield return 0.5f;
                Methods.PlayerDieWithChecks(level.Tracker.GetEntity<Player>(), Vector2.Zero);
                break;
        }
    }

    public void SetGameoverAction(GameoverAction value) => gameover_action = value;

    /// <summary>
    /// Highlights the column of the entity that figures spawn above; null turns it off.
    /// </summary>
    public void SetChaseEntity(Entity entity, Color color)
    {
        chase_entity = entity;
        chase_color = color;
    }

    public void ShowBorder(bool value) => is_show_border = value;

    public Vector2 GetCellPosition(int cx, int cy) => Position + new Vector2(cx * GetGridSize, cy * GetGridSize);
    public Vector2 GetCellCenter(int cx, int cy) => GetCellPosition(cx, cy) + new Vector2(GetGridSize / 2f);
    public int GetCX(Vector2 position) => (int)Math.Floor((position.X - X) / GetGridSize);
    public int GetCY(Vector2 position) => (int)Math.Floor((position.Y - Y) / GetGridSize);

    public bool isInBoundsHoriz(int cx) => cx >= 0 && cx < width;
    public bool isInBounds(int cx, int cy) => isInBoundsHoriz(cx) && cy >= 0 && cy < height;
    /// <summary>
    /// Cells outside the field are never free; callers allow rows above the top themselves.
    /// </summary>
    public bool isCellFree(int cx, int cy) => isInBounds(cx, cy) && field[cx, cy] == ' ';

    public bool isFinished { get; set; }
    public bool isInfiniteDashes { get; set; }
    public bool isCanMoveFigures { get; private set; }
    public bool isCanRotateFigures { get; private set; }

    public int GetFieldWidth => width;
    public int GetFieldHeight => height;
    public int GetCellSize => cell_size;
    /// <summary>
    /// Cell size in pixels.
    /// </summary>
    public int GetGridSize => 8 * cell_size;
    public char[,] GetField => field;
    public string GetNextLevelID => next_level_id;
}
