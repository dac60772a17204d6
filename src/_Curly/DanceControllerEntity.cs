using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel._Curly;

/// <summary>
/// The dance-battle sequencer. Activate (from DanceStartTrigger) loads DancePackets' events and
/// plays them in time: Curly's moves on the CurlyBraceDanceDummy, Gold's moves as presses the
/// player must answer with the same direction within pressWindow seconds (or that answer by
/// themselves with the setting CurlyBraceDanceBattle_PlayerImitateDash), the textboxes, the
/// camera and the flash. Scenery events (Background, Projector, ...) set the session flag
/// "curlyDance_" + event + parameter to their enabled state, for map entities to follow.
/// </summary>
[CustomEntity("BelveRel/DanceControllerEntity")]
internal class DanceControllerEntity : Entity
{
    private Level level;
    private CurlyBraceDanceDummy dummy;
    private CameraAttacher camera_attacher;
    private List<CurlyDanceEvent> list_events;
    private List<CurlyPressEvent> list_presses;
    private string music;
    private float press_window;
    private double dance_time;
    private bool is_active;
    private bool is_practice;

    private string textbox_text;
    private Color textbox_color;

    public DanceControllerEntity(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        music = data.Attr("music", "event:/curly/FloweringNight");
        press_window = data.Float("pressWindow", 0.3f);
        list_presses = new List<CurlyPressEvent>();
        // Renders the textbox on the HUD; the labels and the dummy are separate entities.
        Tag = Tags.HUD;
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        level = scene as Level;
        dummy = level.Entities.FindFirst<CurlyBraceDanceDummy>();
        level.Add(camera_attacher = new CameraAttacher(level.Camera, level.Camera.Position, 0, false));
    }

    public void Activate()
    {
        if (is_active) return;
        is_active = true;
        is_practice = level.Session.GetFlag("curlyBraceDancePracticeMode");
        List<CurlyDanceEvent> list = new List<CurlyDanceEvent>();
        DancePackets.LoadFloweringNight(list);
        // Stable sort: events at the same time keep the order the packet gave them.
        list_events = list.OrderBy(t => t.GetTime).ToList();
        dance_time = 0;
        Methods.PlayerLock(level.Tracker.GetEntity<Player>(), true);
    }

    public override void Update()
    {
        base.Update();
        if (!is_active) return;
        dance_time += Engine.DeltaTime;

        while (list_events.Count > 0 && list_events[0].isTimePassed(dance_time))
        {
            CurlyDanceEvent ev = list_events[0];
            list_events.RemoveAt(0);
            PlayEvent(ev);
            if (!is_active) return;
        }
        UpdatePresses();
    }

    private void PlayEvent(CurlyDanceEvent ev)
    {
        Player player = level.Tracker.GetEntity<Player>();
        switch (ev.GetEvent)
        {
            case DanceEventsEnum.MoveCU: dummy?.TryDash(DirectionEnum.Up); break;
            case DanceEventsEnum.MoveCD: dummy?.TryDash(DirectionEnum.Down); break;
            case DanceEventsEnum.MoveCL: dummy?.TryDash(DirectionEnum.Left); break;
            case DanceEventsEnum.MoveCR: dummy?.TryDash(DirectionEnum.Right); break;
            case DanceEventsEnum.MoveGU: list_presses.Add(new CurlyPressEvent(DirectionEnum.Up, press_window)); break;
            case DanceEventsEnum.MoveGD: list_presses.Add(new CurlyPressEvent(DirectionEnum.Down, press_window)); break;
            case DanceEventsEnum.MoveGL: list_presses.Add(new CurlyPressEvent(DirectionEnum.Left, press_window)); break;
            case DanceEventsEnum.MoveGR: list_presses.Add(new CurlyPressEvent(DirectionEnum.Right, press_window)); break;
            case DanceEventsEnum.StartMusic: Audio.SetMusic(music); break;
            case DanceEventsEnum.TextboxCurly: SetTextbox(ev.GetParam, Color.White); break;
            case DanceEventsEnum.TextboxGuy:
            case DanceEventsEnum.TextboxGold: SetTextbox(ev.GetParam, Color.Gold); break;
            case DanceEventsEnum.TextboxDisable: textbox_text = null; break;
            case DanceEventsEnum.CameraLocked: camera_attacher.Activate(ev.isEnabled); break;
            case DanceEventsEnum.CameraLeft:
            case DanceEventsEnum.CameraCurly:
                if (dummy != null) camera_attacher.SetDestination(dummy.Center - new Vector2(160f, 90f));
                break;
            case DanceEventsEnum.CameraRight:
            case DanceEventsEnum.CameraGold:
                if (player != null) camera_attacher.SetDestination(player.Center - new Vector2(160f, 90f));
                break;
            case DanceEventsEnum.CurlyChaotic: dummy?.BeingChaotic(ev.isEnabled); break;
            case DanceEventsEnum.Flashbang:
                level.Flash(ev.GetParam == "" ? Color.White : Methods.GetColorFromString(ev.GetParam), true);
                break;
            case DanceEventsEnum.DebugDie: player?.Die(Vector2.Zero); break;
            case DanceEventsEnum.Finish: Finish(player); break;
            case DanceEventsEnum.Nothing: break;
            default:
                level.Session.SetFlag("curlyDance_" + ev.GetEvent.ToString() + ev.GetParam, ev.isEnabled);
                break;
        }
    }

    private void SetTextbox(string text, Color color)
    {
        textbox_text = text;
        textbox_color = color;
    }

    /// <summary>
    /// The oldest waiting move is answered by a press of its direction; a press of another
    /// direction, or a move left unanswered past its window, is a miss. A miss kills the player,
    /// or only shows a red label in practice mode.
    /// </summary>
    private void UpdatePresses()
    {
        Player player = level.Tracker.GetEntity<Player>();
        foreach (CurlyPressEvent press in list_presses) press.Update();

        // With the hidden setting CurlyBraceDanceBattle_PlayerImitateDash the player answers each
        // move by itself.
        DirectionEnum? pressed = BelveRelModule.Settings.CurlyBraceDanceBattle_PlayerImitateDash && list_presses.Count > 0 ? list_presses[0].GetDirection :
                                 Input.MenuUp.Pressed ? DirectionEnum.Up :
                                 Input.MenuDown.Pressed ? DirectionEnum.Down :
                                 Input.MenuLeft.Pressed ? DirectionEnum.Left :
                                 Input.MenuRight.Pressed ? DirectionEnum.Right : null;
        if (pressed != null && list_presses.Count > 0)
        {
            CurlyPressEvent press = list_presses[0];
            list_presses.RemoveAt(0);
            if (press.GetDirection == pressed.Value)
            {
                Audio.Play("event:/curly/curly_" + pressed.Value.ToString().ToLower());
                if (player != null)
                    level.Add(new DanceLabel(player.Position + new Vector2(Calc.Random.Next(-30, 30), -36), new Vector2(Calc.Random.Next(-45, 45), -60), Color.Gold, pressed.Value.ToString(), 0.1f));
            }
            else Miss(player);
        }
        if (list_presses.Count > 0 && list_presses[0].isDead)
        {
            list_presses.RemoveAt(0);
            Miss(player);
        }
    }

    private void Miss(Player player)
    {
        if (player == null) return;
        if (is_practice)
        {
            level.Add(new DanceLabel(player.Position + new Vector2(0, -36), new Vector2(0, -60), Color.Red, "Miss", 0.1f));
            return;
        }
        is_active = false;
        level.PauseLock = false;
        Methods.PlayerLock(player, false);
        player.Die(Vector2.Zero);
    }

    private void Finish(Player player)
    {
        is_active = false;
        list_presses.Clear();
        textbox_text = null;
        dummy?.BeingChaotic(false);
        camera_attacher.Activate(false);
        level.PauseLock = false;
        Methods.PlayerLock(player, false);
        level.Session.SetFlag("curlyDance_Finish");
    }

    public override void Render()
    {
        base.Render();
        if (!string.IsNullOrEmpty(textbox_text))
        {
            ActiveFont.DrawOutline(textbox_text, new Vector2(960f, 960f), new Vector2(0.5f, 0.5f), Vector2.One, textbox_color, 2f, Color.Black);
        }
    }
}

/// <summary>
/// A direction label that drifts at its speed, stays fully visible for ttl seconds, then fades
/// out over 0.4 seconds.
/// </summary>
internal class DanceLabel : Entity
{
    private Vector2 speed;
    private Color color;
    private string text;
    private float ttl, alpha;

    public DanceLabel(Vector2 position, Vector2 speed, Color color, string text, float ttl) : base(position)
    {
        this.speed = speed;
        this.color = color;
        this.text = text;
        this.ttl = ttl;
        alpha = 1f;
        Depth = -20000;
    }

    public override void Update()
    {
        base.Update();
        Position += speed * Engine.DeltaTime;
        ttl -= Engine.DeltaTime;
        if (ttl < 0f)
        {
            alpha -= Engine.DeltaTime / 0.4f;
            if (alpha <= 0f) RemoveSelf();
        }
    }

    public override void Render()
    {
        base.Render();
        Methods.DrawText(Position, text, color * alpha);
    }
}
