/*
 * Spawns TetrisFigure pieces on the CelestrisGridEntity nearest this entity horizontally. Awake
 * seeds a shared random generator, fills the preview queue, picks the grid, works out the base
 * spawn cell and sets any chase target. Update advances the generator each frame and, when play is
 * allowed, spawns according to generateType. CreateFigure takes the next piece from the preview
 * queue or from the set, then picks a fall period, column and row. It also counts the spawn in
 * save data and in the session.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Portaline;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel.Celestris;

[CustomEntity("BelveRel/CelestrisFigureGenerator")]
internal class CelestrisFigureGenerator : Entity
{
    private Level level;
    private Player player;

    private CelestrisGridEntity grid;
    private TetrisFigure current_figure;

    private CelestrisNextFigures entity_next_figures;

    private FigureSet current_set;
    private List<FigurePrototype> list_determined_figures;

    private SignalGetComponent signal;

    private string generate_type;
    private string generate_place;
    private float period_fall_min, period_fall_del;
    private float period_create, period_create_del, period_create_min;
    private float timer_create;
    private int cx, cy;
    private int dx, dy;
    private int count_figures_created;

    private bool is_active;



    /// <summary>
    /// Static and shared by all generators. Each generator's Awake reseeds it and resets roomTime.
    /// </summary>
    internal static System.Random Random;
    private static int roomTime;

    private static bool isTAS;



    public CelestrisFigureGenerator(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        period_fall_min = data.Float("periodFall", 0.75f);
        generate_type = data.Attr("generateType", "Default");
        generate_place = data.Attr("generatePlace", "Random");

        period_create = data.Float("periodCreate", 1.2f);
        period_create_del = data.Float("periodCreateDel");
        // Defaults to periodCreate, so the spawn period only shrinks when a lower minimum is set.
        period_create_min = data.Float("periodCreateMin", period_create);

        // Range between the slowest and fastest fall period. A value of 0 turns off the random
        // fall period in CreateFigure.
        period_fall_del = data.Float("periodFallMax", period_fall_min) - period_fall_min;

        dx = data.Int("dx", 0);
        dy = data.Int("dy", 0);
        // Random placement with no width would always give the base column, so it is treated as
        // Center.
        if (dx == 0 && generate_place == "Random") generate_place = "Center";

        signal = new SignalGetComponent(data);
        // Spawning starts at once when no signal is configured; otherwise it waits for Activate.
        is_active = signal.isEmpty;


        string figuresetstr = data.Attr("figureSet", "");
        if (figuresetstr != "Custom")
            current_set = FigureController.GetFigureSet(figuresetstr);
        else
        {
            current_set = new FigureSet("", []);
            foreach (string str in data.Attr("customFigureSet", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList())
            {
                current_set.AddFigure(FigureController.GetFigureFromString(str));
            }
        }

        list_determined_figures = new List<FigurePrototype>();
        // These fixed pieces are served in order, before any random pick from the set.
        foreach (string str in data.Attr("firstFigures", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList())
        {
            list_determined_figures.Add(new(FigureController.GetFigureFromString(str), false));
        }
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        level = scene as Level;
        player = level.Tracker.GetEntity<Player>();

        // The seed depends on deaths, entity ID and held buttons. For example, 2 deaths, ID 5 and
        // Jump held give 206 + 185 + 7 = 398.
        Random = new Random(103 * level.Session.Deaths + 37 * SourceId.ID + (Input.Jump.Check ? 7 : 0) + (Input.Grab.Check ? 5 : 0));
        roomTime = 0;
        isTAS = level.Session.GetFlag("CelesteTAS_TAS_Was_Run");
        TASInfo($"Figure Generator RNG seeded: Deaths: {level.Session.Deaths}, EntityID: {SourceId.ID}, Jump: {(Input.Jump.Check ? true : false)}, Grab: {(Input.Grab.Check ? true : false)}");

        entity_next_figures = level.Entities.FindFirst<CelestrisNextFigures>();
        // The preview is filled before the grid check, so it uses up fixed pieces and random draws
        // even if this generator then removes itself.
        if (entity_next_figures != null)
        {
            for (int i = 0; i < entity_next_figures.GetLength; i++)
            {
                entity_next_figures.SetFigure(i, GetNextFigure());
            }
        }

        List<CelestrisGridEntity> list_entities = level.Entities.FindAll<CelestrisGridEntity>();
        if (list_entities.Count == 0)
        {
            RemoveSelf();
            return;
        }

        grid = list_entities.OrderBy(t => Math.Abs(t.X - X)).ToList()[0];

        // Spawn cells are offset by 3. The chase modes in CreateFigure subtract the same 3, so
        // both use the same column scale.
        cx = grid.GetCX(Position) - 3;
        cy = grid.GetCY(Position) - 3;

        if (generate_place == "ChaseMadeline")
            grid.SetChaseEntity(player, Color.OrangeRed);
        else if (generate_place == "ChaseTheoCrystal")
            grid.SetChaseEntity(level.Tracker.GetEntity<TheoCrystal>(), Color.RoyalBlue);
        else if (generate_place == "ChaseTurretCompanion")
            grid.SetChaseEntity(level.Entities.FindFirst<TurretCompanion>(), Color.Pink);
    }

    public override void Update()
    {
        base.Update();

        // Draws are made every frame even while spawning is blocked, so later results depend on
        // how many frames have passed.
        Random.Next();
        roomTime += 1;

        // && binds tighter than ||. Spawning stops when inactive, when the game state is not
        // Normal, or when the player cannot move unless the celestrisDontCheckPlayer flag is set.
        if (!is_active || !this.player.PlayerCanMove() && !this.level.Session.GetFlag("celestrisDontCheckPlayer") || GameController.GetGameState() != GameStateEnum.Normal)
            return;

        switch (generate_type)
        {
            case "OnTimer":
                timer_create += Engine.DeltaTime;
                if (timer_create >= period_create)
                {
                    timer_create = 0;
                    // Spawn period shrinks by period_create_del each spawn and stops at
                    // periodCreateMin, e.g. 1.2, 0.5, min 1.0 goes 1.2 to 1.0.
                    if (period_create_del > 0 && period_create > period_create_min)
                        period_create = Math.Max(period_create - period_create_del, period_create_min);
                    CreateFigure();
                }
                break;
            case "Intro1":
                // Spawns only while no unfixed figure is falling, and never when the count is 0 or
                // 3, so this branch does not make the first or fourth figure.
                if (count_figures_created != 0 && count_figures_created != 3 && !(current_figure != null && !current_figure.isFixed))
                    CreateFigure();
                break;
            case "Nothing":
                break;
            default:
                // One figure at a time: the next spawns once the current one is fixed.
                if (current_figure == null || current_figure.isFixed)
                    CreateFigure();
                break;
        }
    }



    public void CreateFigure(int figure_dx = 0, int figure_dy = 0)
    {
        FigurePrototype next_figure;

        if (entity_next_figures != null)
        {
            // Takes the front of the preview and pushes a new piece, so the preview keeps its
            // length.
            next_figure = entity_next_figures.GetFirstFigure();
            entity_next_figures.PutFigureToStack(GetNextFigure());
        }
        else
        {
            next_figure = GetNextFigure();
        }

        float speed = period_fall_min;
        if (period_fall_del > 0)
        {
            float del = period_fall_min + period_fall_del;
            double random = Random.NextDouble();
            // Geometric blend of the fastest and slowest period. For example, 0.5 and 2.0 with a
            // draw of 0.5 give sqrt(0.5 · 2) = 1.0.
            speed = (float)(Math.Pow(period_fall_min, random) * Math.Pow(del, 1d - random));
            TASInfo($"RNG pull (fall period pow): NextDouble() = {random}");
        }

        int new_cx = 0;
        switch (generate_place)
        {
            case "Center":
                new_cx = cx;
                break;
            case "Random":
                // Next excludes its upper bound, so a random column falls in cx to cx+dx-1.
                new_cx = cx + Random.Next(0, dx);
                TASInfo($"RNG pull (spawn position X): {cx} + Next(0, {dx}) = {new_cx}");
                break;
            case "ChaseMadeline":
                if (player != null)
                    new_cx = grid.GetCX(player.Center) - 3;
                break;
            case "ChaseTheoCrystal":
                TheoCrystal crystal = level.Tracker.GetEntity<TheoCrystal>();
                if (crystal != null)
                    new_cx = grid.GetCX(crystal.Center) - 3;
                break;
            case "ChaseTurretCompanion":
                TurretCompanion companion = level.Entities.FindFirst<TurretCompanion>();
                if (companion != null)
                    new_cx = grid.GetCX(companion.Center) - 3;
                break;
        }

        // Clamped to the base column plus dx. A chase target that is missing leaves 0, which is
        // clamped up to cx when cx is positive.
        if (new_cx < cx)
            new_cx = cx; 
        if (new_cx > cx + dx) 
            new_cx = cx + dx;

        BelveRelModule.Instance.SaveData.CelestrisTotalFiguresCreated += 1;
        BelveRelModule.Instance.Session.CelestrisTotalFiguresCreated += 1;
        this.count_figures_created += 1;

        int new_cy = cy + Random.Next(0, dy);
        if (dy > 1)
        {
            TASInfo($"RNG pull (spawn position Y): {cy} + Next(0, {dy}) = {new_cy}");
        }
        level.Add(current_figure = new TetrisFigure(grid, new_cx + figure_dx, new_cy + figure_dy, (GameController.GoalType() == GoalEnum.FinalBattlePhase1) ? BlockVisual.Borders : BlockVisual.Default, next_figure, speed, FigureColorEnum.White));

        // When the fourth figure spawns in room a-00, a player between x -340 and -300 is moved to
        // -340.
        if (level.Session.Level == "a-00" && count_figures_created == 4)
        {
            Player player = level.Tracker.GetEntity<Player>();
            if (player != null && player.X > -340 && player.X < -300)
                player.X = -340;
        }
    }

    private FigurePrototype GetNextFigure()
    {
        // Fixed pieces come out first in, first out; after that, pieces are drawn at random from
        // the set.
        if (list_determined_figures.Count != 0)
        {
            FigurePrototype determined_figure = list_determined_figures[0];
            list_determined_figures.RemoveAt(0);
            return determined_figure;
        }
        else
        {
            return new FigurePrototype(current_set.GetRandomFigureType(), true, GameController.GoalType() == GoalEnum.FinalBattlePhase1);
        }
    }



    public void SetPeriodFall(float value)
    {
        // Sets one fixed fall period, since clearing the range turns off the random blend.
        period_fall_min = value;
        period_fall_del = 0f;
    }

    public string GetCurrentSpeed()
    {
        // Shows the period as a speed, 15 / period, so 0.75 shows as "20.0".
        return (15f / period_fall_min).ToStringAlternative("0.0");
    }

    public void Move(int dx, int dy)
    {
        // Shifts the base cell, which moves later spawns and the column clamp range.
        cx += dx;
        cy += dy;
    }

    public void Activate() => is_active = true;

    public SignalGetComponent GetSignalComponent => this.signal;
    public TetrisFigure GetCurrentFigure => this.current_figure;
    public int GetCountCreatedFigures => this.count_figures_created;

    public static void TASInfo(string msg)
    {
        // Logs only when the TAS session flag was seen at Awake, prefixed with the frame count
        // roomTime.
        if (!isTAS) return;
        Logger.Info("BelveRel", $"[{roomTime}] {msg}");
    }
}
