/*
 * Small data holders for the dance. CurlyDanceEvent is a scheduled event that counts as due once
 * the dance clock reaches its time, and CurlyPressEvent is a pressed direction that expires after
 * its lifetime counts down through Update.
 */
namespace Celeste.Mod.BelveRel._Curly;

internal class CurlyDanceEvent
{
    private DanceEventsEnum ev;
    private float ttl;
    private bool is_enabled;
    private bool is_move;
    private string param;

    public CurlyDanceEvent(DanceEventsEnum ev, float time, bool enable = true, string add_param = "") { this.ev = ev; ttl = time; is_enabled = enable; this.param = add_param; }

    /// <summary>
    /// Time is compared with the dance clock value passed in; equal counts as passed.
    /// </summary>
    public bool isTimePassed(double dance_time) { return dance_time >= ttl; }

    public DanceEventsEnum GetEvent => ev;
    public float GetTime => ttl;
    public string GetParam => param;
    public bool isEnabled => is_enabled;
}

internal class CurlyPressEvent
{
    private DirectionEnum dir;
    private float ttl;

    public CurlyPressEvent(DirectionEnum dir, float ttl)
    {
        this.dir = dir; this.ttl = ttl;
    }

    //Обновления времени
    public void Update() { ttl -= Monocle.Engine.DeltaTime; }

    public DirectionEnum GetDirection => dir;
    /// <summary>
    /// Dead once the lifetime reaches zero or below.
    /// </summary>
    public bool isDead => ttl <= 0;
}
