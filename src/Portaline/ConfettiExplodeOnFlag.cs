/*
 * Plays a confetti burst with its sound some time after a session flag turns on, and re-arms when
 * the flag turns off again. Update runs a small state machine: it stays idle until the flag is
 * set, then counts down while activated, then waits in the exploded state for the flag to clear.
 * Clearing the flag restores the delay for the next burst.
 */
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("BelveRel/ConfettiExplodeOnFlag")]
    internal class ConfettiExplodeOnFlag : Entity
    {
        Level level;
        string flag;
        float delay;
        float delay_start;
        bool is_activated;
        bool is_exploded;

        public ConfettiExplodeOnFlag(EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data.Position + offset)
        {
            flag = data.Attr("flag");
            // Delay counts down only after activation. Re-arming restores it, so every burst
            // waits the same.
            delay = delay_start = data.Float("delay", 0f);
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
        }

        public override void Update()
        {
            base.Update();

            if(!is_activated)
            {
                // The flag is polled every frame while idle.
                if (level.Session.GetFlag(flag))
                {
                    is_activated = true;
                }
            }

            // There is no separate frame for activation, so with a delay of 0 the burst happens on
            // the same frame the flag is first seen.
            if (is_activated)
            {
                if (!is_exploded)
                {
                    delay -= Engine.DeltaTime;
                    if (delay <= 0f)
                    {
                        Audio.Play("event:/game/07_summit/checkpoint_confetti");
                        // The confetti spawns 12 units above the entity's center.
                        level.Add(new SummitCheckpoint.ConfettiRenderer(Center - new Microsoft.Xna.Framework.Vector2(0f, 12f)));
                        is_exploded = true;
                    }
                }
                else
                {
                    // The entity re-arms only after a burst; if the flag turns off during the
                    // countdown, the countdown still finishes.
                    if(!level.Session.GetFlag(flag))
                    {
                        is_activated = false;
                        is_exploded = false;
                        delay = delay_start;
                    }
                }
            }
        }
    }
}
