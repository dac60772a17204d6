using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

/// <summary>
/// Stays inactive until entry, then sends the base signal once the delay has run out.
/// </summary>
[CustomEntity("Portal/SignalSendDelayedTrigger")]
class SignalSendDelayedTrigger : SignalSendTrigger
{
    private float delay, delay_base;
    public SignalSendDelayedTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
		delay = delay_base = data.Float("delay", 0f);
        Active = false;
    }
    public override void OnEnter(Player player)
    {
        // Replaces the base entry, so the signal and flag handling wait for the delay.
        Active = true;
    }
    public override void Update()
    {
		base.Update();
		if (Active)
		{
			delay -= Engine.DeltaTime;
			if (delay <= 0f)
			{
				// Runs the base entry logic, including its flagOnly check and oneUse removal;
				// without oneUse it then waits, with its delay restored, for the next entry.
				base.OnEnter(null);
				Active = false;
				delay = delay_base;
			}
		}
	}
}
