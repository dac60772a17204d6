/*
 * Five cutscenes that set up Arkanoid rounds on the Celestris grid by adding TetrisFigure and
 * ArkanoidBall entities. CS_Celestris_C02_R1 is a long scripted scene: Badeline appears, a HUD
 * terminal types commands, a drawn cursor drags the terminal around, dash refill blocks and
 * non-upward spikes are cleared, ten figures spawn one by one, and Madeline is hidden and shifted.
 * In R1, R3 and R4 the coroutine counts what it has spawned. OnEnd also runs when a scene is
 * skipped and creates only what is still missing, so the level ends in the same state either way.
 * R2 to R5 are short scenes that configure ArkanoidController and add balls.
 */
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Celestris;

/// <summary>
/// Scripted scene played with the player locked; its fields are shared with OnEnd so it can finish
/// whatever the coroutine had not reached when the scene was skipped.
/// </summary>
internal class CS_Celestris_C02_R1 : CutsceneEntity {
    private Player player;
    private BadelineDummy dummy;
    private UbuntuTerminalUI terminal;
    private MTexture cursor_texture;
    private Vector2 cursor_position;
    /// <summary>
    /// Offset from the terminal's position to the cursor tip. While dragging, the terminal is kept
    /// at cursor_position minus this offset, so the cursor stays on the same spot of the window.
    /// </summary>
    private Vector2 cursor_terminal_del;

    private string[] mass_colors;
    /// <summary>
    /// Number of figures the coroutine has already added; OnEnd creates ids from here up to
    /// count_figures_max. Example: a skip after four spawns leaves 4 here, and OnEnd adds ids 4 to
    /// 9.
    /// </summary>
    private int count_figures;
    private int count_figures_max;

    /// <summary>
    /// Render draws the cursor only while this is true.
    /// </summary>
    private bool is_cursor_visible;

    /// <summary>
    /// Set once the coroutine has shifted the player 52 px right, so OnEnd does not apply the same
    /// shift a second time.
    /// </summary>
    private bool is_player_moved;

    public CS_Celestris_C02_R1(Player player) : base(true, false) {
        this.player = player;
        // HUD tag with a very low depth: the cursor is drawn in the HUD layer in front of
        // higher-depth entities, and its coordinates are screen-space, which is why targets such
        // as x = 1920 appear below.
        Tag = (int)Tags.HUD;
        Depth = -9999999;
    }

    public override void OnBegin(Level level) {
        // The lock is held for the whole scene; OnEnd releases it.
        Methods.PlayerLock(player, true);
        cursor_texture = GFX.Gui["Evidence02/ubuntuTerminal/cursor"];
        mass_colors = ["Red", "Orange", "Yellow", "Green", "Blue", "DeepBlue", "Violet"];
        // Ten figures, matching ids 0 to 9 in CreateFigure.
        count_figures_max = 10;
        Add(new Coroutine(Cutscene(level)));
    }

    private IEnumerator Cutscene(Level level) {
        player.Visible = true;
        player.ResetSpriteNextFrame(PlayerSpriteMode.Madeline);
        yield return 0.6f;

        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_C02A");
        Audio.Play("event:/char/badeline/maddy_split");
        // Badeline appears 80 px right of and 200 px above the player's center, then floats to 32
        // px right and 48 px above it.
        level.Add(dummy = new BadelineDummy(player.Center + new Vector2(80, -200)));
        yield return dummy.FloatTo(player.Center + new Vector2(32, -48));
        yield return 0.4f;

        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_C02B");
        level.Add(terminal = new UbuntuTerminalUI(new Vector2(960, 400), 920, 660, Dialog.Clean("CC_EVIDENCE02_CELESTRIS_TERMINAL_TITLE")));
        terminal.GotoNewLine(Color.White, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_START01"));
        terminal.GotoNewLine(Color.White, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_START02"));
        terminal.GotoNewLine(Color.White, false, "");
        terminal.GotoNewLine();
        yield return 1.8f;
        yield return terminal.AddSymbols(Dialog.Clean("CC_EVIDENCE02_CELESTRIS_TERMINAL_ERROR00"), 0.08f);
        yield return 0.6f;

        Audio.Play("event:/mitaro/error");
        terminal.GotoNewLine(Color.Red, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_ERROR01"));
        terminal.GotoNewLine();
        yield return 0.3f;

        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_C02C");

        is_cursor_visible = true;
        // The cursor enters from off screen at (-40, 600) and first moves to the terminal without
        // dragging it. current_pos keeps that grab point for the return trip after the shaking.
        cursor_terminal_del = new Vector2(140, 30);
        cursor_position = new Vector2(-40, 600);
        Vector2 current_pos = terminal.Position + cursor_terminal_del;
        yield return CoroutineCursorMove(terminal.Position + cursor_terminal_del, 1200f, false);
        yield return 1.2f;

        // Forty fast hops to random screen points, each dragging the terminal. At 20000 px/s and
        // 60 frames per second a frame covers about 333 px, so a hop takes only a few frames.
        // Calc.Random.Next excludes its upper bound.
        for (int i = 0; i < 40; i++) {
            yield return CoroutineCursorMove(new Vector2(Calc.Random.Next(100, 1800), Calc.Random.Next(100, 900)), 20000f);
        }
        // Returning the cursor to the grab point puts the terminal back exactly where it started,
        // since the terminal is always at cursor minus offset.
        yield return CoroutineCursorMove(current_pos, 3600f, true);

        yield return 0.4f;
        // The cursor leaves to the left without the terminal.
        yield return CoroutineCursorMove(new Vector2(-40, 400), 2100f, false);
        is_cursor_visible = false;
        yield return 0.5f;
        yield return terminal.AddSymbols(Dialog.Clean("CC_EVIDENCE02_CELESTRIS_TERMINAL_TETRIS00"), 0.08f);
        yield return 0.3f;
        terminal.GotoNewLine(Color.White, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_LOAD01"));
        yield return 0.3f;
        terminal.GotoNewLine(Color.White, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_LOAD02"));
        yield return 0.3f;
        terminal.GotoNewLine(Color.White, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_LOAD03"));
        yield return 0.8f;

        terminal.GotoNewLine(Color.White, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_TETRISDEL"));
        terminal.GotoNewLine();
        Audio.Play("event:/char/badeline/disappear");
        // The position is saved because the loop below moves the player onto each refill block; it
        // is restored right after the loop.
        Vector2 position = player.Position;

        // Each DashRefillBlockDestroy gets one Update with the player placed at its position and
        // holding zero dashes, then is removed.
        foreach (DashRefillBlockDestroy entity in level.Entities.FindAll<DashRefillBlockDestroy>()) {
            player.Dashes = 0;
            player.Position = entity.Position;
            entity.Update();
            entity.RemoveSelf();
        }

        player.Position = position;
        // Every spike not pointing up is removed. OnEnd repeats this so a skipped scene ends with
        // the same spikes.
        List<Spikes> xSpikes = level.Entities.FindAll<Spikes>().FindAll(t => t.Direction != Spikes.Directions.Up);
        foreach (Entity item in xSpikes) item.RemoveSelf();

        yield return 0.9f;
        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_C02D");
        yield return terminal.AddSymbols(Dialog.Clean("CC_EVIDENCE02_CELESTRIS_TERMINAL_ARKINST00"), 0.05f);
        yield return 0.3f;
        terminal.GotoNewLine(Color.White, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_LOAD01"));
        yield return 0.3f;
        terminal.GotoNewLine(Color.White, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_LOAD02"));
        yield return 0.3f;
        terminal.GotoNewLine(Color.White, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_LOAD03"));
        yield return 0.8f;

        terminal.GotoNewLine(Color.White, false, Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_ARKINST01"));
        yield return 0.2f;
        terminal.GotoNewLine(Color.White, false, "  " + Dialog.Get("CC_EVIDENCE02_CELESTRIS_TERMINAL_ARKINST02"));
        terminal.GotoNewLine();

        Audio.Play("event:/mitaro/arkanoid_launch");

        yield return 0.2f;
        // Figures appear 0.03 s apart. count_figures is raised after each add, so a skip in the
        // middle neither repeats nor loses a figure.
        for (int i = 0; i < count_figures_max; i++) {
            CreateFigure(level, i);
            count_figures++;
            yield return 0.03f;
        }

        yield return 0.4f;
        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_C02E");
        yield return 0.6f;
        yield return terminal.AddSymbols("cd /usr/bin/Celeste/Gameplay/characters", 0.05f);

        terminal.GotoNewLine();
        yield return 0.9f;
        yield return terminal.AddSymbols("rm Madeline.chr", 0.28f);
        yield return 1.2f;

        terminal.GotoNewLine();
        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_C02F");
        Audio.Play("event:/char/badeline/disappear");
        player.Visible = false;
        // Five burst particles spaced 72 degrees (2π/5) apart on a 4 px circle around the player's
        // center.
        for (int i = 0; i < 5; i++) {
            level.ParticlesBG.Emit(FinalBoss.P_Burst, player.Center + Calc.AngleToVector(i * ((float)Math.PI * 2f) / 5f, 4f), Color.Orange);
        }
        yield return 0.6f;

        is_cursor_visible = true;
        // The cursor grabs the terminal again and drags it right to x = 1920 + 140 at its current
        // height. This puts terminal.Position at x = 1920, the right edge of the screen, before
        // the terminal is removed.
        yield return CoroutineCursorMove(terminal.Position + cursor_terminal_del, 1200f, false);
        yield return 0.2f;
        yield return CoroutineCursorMove(new Vector2(1920 + cursor_terminal_del.X, cursor_position.Y), 2100f);
        is_cursor_visible = false;
        terminal.RemoveSelf();

        // Badeline floats onto the player, then 52 px right. The player is moved the same 52 px so
        // the two end up together, and is_player_moved records this.
        yield return dummy.FloatTo(player.Center + new Vector2(0, 4), 1);
        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_C02G");
        yield return dummy.FloatTo(player.Center + new Vector2(52, 4), 1);
        player.Center += new Vector2(52, 0);

        is_player_moved = true;
        yield return 0.35f;
        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_C02H");
        EndCutscene(level);
    }

    /// <summary>
    /// Also runs when the scene is skipped, so it rebuilds the end state. It restores visibility,
    /// applies the 52 px shift if the coroutine did not, adds the ball 16 px above the player,
    /// removes leftovers, sets up the controller, adds missing figures, then unlocks the player and
    /// sets the room flag.
    /// </summary>
    public override void OnEnd(Level level) {
        Audio.Play("event:/mitaro/arkanoid_start");
        player.Visible = true;

        if (!is_player_moved) {
            player.Center += new Vector2(52, 0);
        }

        level.Add(new ArkanoidBall(player.Center + new Vector2(0, -16), 150f, 16, true, true));

        // Null-conditional because a skip before the dummy or terminal was created leaves these
        // fields null.
        dummy?.RemoveSelf();
        terminal?.RemoveSelf();

        // Any blocks still present here are ones the coroutine never reached. They are removed
        // without the zero-dash Update step.
        foreach (DashRefillBlockDestroy entity in level.Entities.FindAll<DashRefillBlockDestroy>()) {
            entity.RemoveSelf();
        }
        List<Spikes> list = level.Entities.FindAll<Spikes>().FindAll(t => t.Direction != Spikes.Directions.Up);
        foreach (Entity item in list) item.RemoveSelf();

        ArkanoidController.Initialize(0.2f, 0.02f);
        // Creates only the ids not yet spawned. After a full run count_figures equals
        // count_figures_max, and nothing is added.
        for (int i = count_figures; i < count_figures_max; i++) {
            CreateFigure(level, i);
        }

        Methods.PlayerLock(player, false);
        level.Session.SetFlag("CS_Celestris_FlagBerryRoom02", true);
        player.ResetSpriteNextFrame(PlayerSpriteMode.MadelineAsBadeline);
    }


    public override void Render() {
        base.Render();

        if (is_cursor_visible) {
            cursor_texture.Draw(cursor_position);
        }
    }

    /// <summary>
    /// Moves the cursor in a straight line at a constant speed in px per second, along a direction
    /// fixed at the start. When move_terminal is true the terminal follows every frame, so it must
    /// already exist. The loop runs at least one frame, stops once the remaining distance is no
    /// more than one frame's step, then snaps to dest. Example: 100 px at 1200 px/s with 1/60 s
    /// frames moves 20 px per frame, leaving 80, 60, 40, 20; at 20 the loop exits and the last 20
    /// px are snapped.
    /// </summary>
    private IEnumerator CoroutineCursorMove(Vector2 dest, float speed, bool move_terminal = true) {
        Vector2 norm = Vector2.Normalize(dest - cursor_position);
        do {
            cursor_position += speed * Engine.DeltaTime * norm;
            if (move_terminal)
                terminal.Position = cursor_position - cursor_terminal_del;
            yield return null;
        } while (Vector2.Distance(dest, cursor_position) > speed * Engine.DeltaTime);
        cursor_position = dest;
        if (move_terminal)
            terminal.Position = cursor_position - cursor_terminal_del;
        yield break;
    }

    /// <summary>
    /// Maps ids 0 to 9 to a figure type and grid cell for this room's layout. Cases match by value,
    /// so case 7, listed after 8 and 9, still applies to id 7. Any other id falls through to
    /// ArcFigure11 at (0, 0). The last TetrisFigure argument is 0 here.
    /// </summary>
    private void CreateFigure(Level level, int id) {
        FigureEnum figure = FigureEnum.ArcFigure11;
        int figure_x = 0;
        int figure_y = 0;
        switch (id) {
            case 0:
                figure = FigureEnum.ArcFigure11;
                figure_x = -2;
                figure_y = -3;
                break;
            case 1:
                figure = FigureEnum.ArcFigure12;
                figure_x = -3;
                figure_y = -1;
                break;
            case 2:
                figure = FigureEnum.FigureZ;
                figure_x = -1;
                figure_y = -1;
                break;
            case 3:
                figure = FigureEnum.ArcFigure14;
                figure_x = 0;
                figure_y = 0;
                break;
            case 4:
                figure = FigureEnum.ArcFigure15;
                figure_x = 1;
                figure_y = -2;
                break;
            case 5:
                figure = FigureEnum.ArcFigure16;
                figure_x = 2;
                figure_y = 0;
                break;
            case 6:
                figure = FigureEnum.FigureT;
                figure_x = 3;
                figure_y = -2;
                break;
            case 8:
                figure = FigureEnum.ArcFigure18;
                figure_x = 5;
                figure_y = -2;
                break;
            case 9:
                figure = FigureEnum.FigureO;
                figure_x = 5;
                figure_y = 0;
                break;
            case 7:
                figure = FigureEnum.ArcFigure10;
                figure_x = 6;
                figure_y = -1;
                break;
        }
        level.Add(new TetrisFigure(figure_x, figure_y, figure, 0));
    }

    private void CreateBlock(Level level, int id) {
        int cx = id % 10;
        int cy = id / 10;
        int index = (cx - cy + 3 * mass_colors.Length) % mass_colors.Length;
        level.Add(new TetrisBlockFixed(CelestrisGridEntity.Instance, cx, cy, mass_colors[index], true));
    }

}

/// <summary>
/// Ends after one frame. OnEnd configures the controller and adds a single ball 16 px above the
/// player. This scene does not lock the player.
/// </summary>
internal class CS_Celestris_C02_R2 : CutsceneEntity {
    private Player player;
    public CS_Celestris_C02_R2(Player player) : base(true, false) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        Add(new Coroutine(Cutscene(level)));
    }

    private IEnumerator Cutscene(Level level) {
        yield return null;
        EndCutscene(level);
    }

    public override void OnEnd(Level level) {
        Audio.Play("event:/mitaro/arkanoid_start");

        ArkanoidController.Initialize(0.2f, 0.02f);
        level.Add(new ArkanoidBall(player.Center + new Vector2(0, -16), 150f, 16, false, true));
    }
}

internal class CS_Celestris_C02_R3 : CutsceneEntity {
    private Player player;

    /// <summary>
    /// Lets OnEnd add only the ids from 0 to 18 that the coroutine did not reach.
    /// </summary>
    private int count_figures;
    private int count_figures_max;
    public CS_Celestris_C02_R3(Player player) : base(true, false) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        Methods.PlayerLock(player, true);
        // Nineteen figures, ids 0 to 18, all handled by CreateFigure.
        count_figures_max = 19;
        Add(new Coroutine(Cutscene(level)));
    }

    private IEnumerator Cutscene(Level level) {
        for (int i = 0; i < count_figures_max; i++) {
            CreateFigure(level, i);
            count_figures++;
            yield return 0.03f;
        }

        EndCutscene(level);
    }

    public override void OnEnd(Level level) {
        Audio.Play("event:/mitaro/arkanoid_start");

        // Two balls, 16 and 24 px above the player, differing in their second and third arguments.
        level.Add(new ArkanoidBall(player.Center + new Vector2(0, -16), 150f, 14, false, true));
        level.Add(new ArkanoidBall(player.Center + new Vector2(0, -24), 125f, 18, false, true));

        for (int i = count_figures; i < count_figures_max; i++) {
            CreateFigure(level, i);
        }

        Methods.PlayerLock(player, false);
    }

    private void CreateFigure(Level level, int id) {
        // Initialize runs with every figure, so the controller is set even when OnEnd has no
        // figures left to add.
        ArkanoidController.Initialize(0.2f, 0.03f);
        FigureEnum figure = FigureEnum.ArcFigure11;
        int figure_x = 0;
        int figure_y = 0;
        int figure_addon = 0;
        switch (id) {
            case 0:
                figure = FigureEnum.ArcFortified;
                figure_x = 3;
                figure_y = -3;
                break;
            case 1:
                figure = FigureEnum.ArcFortified;
                figure_x = 3;
                figure_y = -2;
                break;
            case 2:
                figure = FigureEnum.ArcFigure22;
                figure_x = 3;
                figure_y = 1;
                break;
            case 3:
                figure = FigureEnum.ArcFigure21;
                figure_x = 0;
                figure_y = 1;
                break;
            case 4:
                figure = FigureEnum.ArcFigure23;
                figure_x = 6;
                figure_y = 1;
                break;
            case 5:
                figure = FigureEnum.ArcFortified;
                figure_x = -2;
                figure_y = 4;
                break;
            case 6:
                figure = FigureEnum.ArcFortified;
                figure_x = 1;
                figure_y = 4;
                break;
            case 7:
                figure = FigureEnum.ArcFortified;
                figure_x = 5;
                figure_y = 4;
                break;
            case 8:
                figure = FigureEnum.ArcFortified;
                figure_x = 8;
                figure_y = 4;
                break;
            case 9:
                figure = FigureEnum.ArcFortified;
                figure_x = 3;
                figure_y = 4;
                break;
            case 10:
                figure = FigureEnum.ArcFortified;
                figure_x = 3;
                figure_y = 5;
                break;
            case 11:
                figure = FigureEnum.ArcFortified;
                figure_x = 3;
                figure_y = 6;
                break;
            case 12:
                figure = FigureEnum.ArcFortified;
                figure_x = 3;
                figure_y = 7;
                break;
            case 13:
                figure = FigureEnum.ArcIndestructible;
                figure_x = 3;
                figure_y = 8;
                break;
            case 14:
                figure = FigureEnum.ArcIndestructible;
                figure_x = 3;
                figure_y = 9;
                break;
            case 15:
                figure = FigureEnum.ArcIndestructible;
                figure_x = 2;
                figure_y = 9;
                break;
            case 16:
                figure = FigureEnum.ArcIndestructible;
                figure_x = 1;
                figure_y = 9;
                break;
            case 17:
                figure = FigureEnum.ArcIndestructible;
                figure_x = 1;
                figure_y = 8;
                break;
            case 18:
                figure = FigureEnum.ArcIndestructible;
                figure_x = 2;
                figure_y = 10;
                break;
        }
        // The addon passed to TetrisFigure is 2 for ArcFortified, 9999 for ArcIndestructible and 0
        // for the rest.
        if (figure == FigureEnum.ArcFortified) {
            figure_addon = 2;
        } else if (figure == FigureEnum.ArcIndestructible) {
            figure_addon = 9999;
        }

        level.Add(new TetrisFigure(figure_x, figure_y, figure, figure_addon));
    }
}


/// <summary>
/// count_figures keeps the two invader figures from being added twice: OnEnd adds them only if the
/// coroutine had not.
/// </summary>
internal class CS_Celestris_C02_R4 : CutsceneEntity {
    private Player player;
    private int count_figures;
    public CS_Celestris_C02_R4(Player player) : base(true, false) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        Methods.PlayerLock(player, true);
        Add(new Coroutine(Cutscene(level)));
    }

    private IEnumerator Cutscene(Level level) {
        CreateFigure(level);
        count_figures++;
        yield return 0.1f;
        EndCutscene(level);
    }

    public override void OnEnd(Level level) {
        ArkanoidController.Initialize(0.15f, 0.015f);

        Audio.Play("event:/mitaro/arkanoid_start");
        // Three balls stacked 8 px apart above the player.
        level.Add(new ArkanoidBall(player.Center + new Vector2(0, -16), 100f, 12, false, true));
        level.Add(new ArkanoidBall(player.Center + new Vector2(0, -24), 120f, 16, false, true));
        level.Add(new ArkanoidBall(player.Center + new Vector2(0, -32), 140f, 20, false, true));

        if (count_figures == 0) {
            CreateFigure(level);
        }
        Methods.PlayerLock(player, false);
    }

    private void CreateFigure(Level level) {
        level.Add(new TetrisFigure(0, 1, FigureEnum.ArcSpaceInvader, 0));
        level.Add(new TetrisFigure(13, 1, FigureEnum.ArcSpaceInvader, 0));
    }
}

/// <summary>
/// After 0.1 s, OnEnd adds two balls at the same point with different second and third arguments,
/// then unlocks the player.
/// </summary>
internal class CS_Celestris_C02_R5 : CutsceneEntity {
    private Player player;
    public CS_Celestris_C02_R5(Player player) : base(true, false) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        Methods.PlayerLock(player, true);
        Add(new Coroutine(Cutscene(level)));
    }

    private IEnumerator Cutscene(Level level) {
        yield return 0.1f;
        EndCutscene(level);
    }

    public override void OnEnd(Level level) {
        Audio.Play("event:/mitaro/arkanoid_start");
        ArkanoidController.Initialize(0.3f, 0.05f);
        
        level.Add(new ArkanoidBall(player.Center + new Vector2(0, -16), 150f, 16, false, true));
        level.Add(new ArkanoidBall(player.Center + new Vector2(0, -16), 180f, 20, false, true));
        Methods.PlayerLock(player, false);
    }
}
