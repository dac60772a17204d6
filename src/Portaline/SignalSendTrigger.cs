/*
 * Sends a signal as true through PortalController when the player enters. With coversScreen, it
 * instead polls every 0.1 seconds without needing the player. Either way it requires the flagOnly
 * session flag when one is given. Its protected fields and entry logic are reused by
 * SignalSendDelayedTrigger.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/SignalSendTrigger")]
class SignalSendTrigger : Trigger
{
	protected Level level;
    protected string signal;
    protected string flag_only;
    protected bool oneUse;
    protected bool covers_screen;
    public SignalSendTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        signal = data.Attr("signalSend", "");
        flag_only = data.Attr("flagOnly", "");
        oneUse = data.Bool("oneUse", true);
        covers_screen = data.Bool("coversScreen", false);
    }
    public override void Added(Scene scene)
    {
		base.Added(scene);
		level = scene as Level;
	}
    public override void Update()
    {
		base.Update();
		// With coversScreen and no flag, a trigger that is not oneUse sends the signal every 0.1
		// seconds for as long as it exists.
		if (covers_screen && Scene.OnInterval(0.1f))
		{ 
			if (flag_only == "" || level.Session.GetFlag(flag_only))
			{
				Activate();
			}
		}
	}
    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
		if (flag_only == "" || level.Session.GetFlag(flag_only))
		{
			Activate();
		}
	}
    private void Activate()
    {
		PortalController.SendSignal(level, signal, true);
		if (oneUse)
		{
			RemoveSelf();
		}
		else if (flag_only != "")
		{
			level.Session.SetFlag(flag_only, false);
		}
	}
}
