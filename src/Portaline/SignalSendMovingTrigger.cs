/*
 * Flips a signal each time the player enters and moves between two spots. The first entry sends
 * the signal as true and jumps by dx, dy; the next sends false and returns to the starting
 * position.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/SignalSendMovingTrigger")]
class SignalSendMovingTrigger : Trigger
{
	private Level level;
	private Vector2 loc1, loc2;
    private string signal;
    private string flag_only;
    private bool is_loc2;

    public SignalSendMovingTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        loc1 = Position;
        loc2 = Position + new Vector2(data.Int("dx", 0), data.Int("dy", 0));
        signal = data.Attr("signalSend", "");
        flag_only = data.Attr("flagOnly", "");
    }
    public override void Added(Scene scene)
    {
        base.Added(scene);
		level = scene as Level;
        // The flag is checked only when the trigger is added, so setting it later has no effect
        // until the room is loaded again.
        if (flag_only != "" && !level.Session.GetFlag(flag_only))
        {
            RemoveSelf();
        }
	}
    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        is_loc2 = !is_loc2;
        PortalController.SendSignal(level, signal, is_loc2);
        // Moving the trigger away from the player keeps one entry from firing twice; the player
        // has to reach the other position to toggle again.
        Position = is_loc2 ? loc2 : loc1;
    }
}
