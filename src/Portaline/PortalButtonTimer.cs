/*
 * Makes a button that stays on while occupied and turns off period seconds after the last contact,
 * 2 by default.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/ButtonTimer")]
    internal class PortalButtonTimer : Button
    {
        private float timer;
        private float period;

        public PortalButtonTimer(EntityData data, Vector2 offset):base(data, offset)
        {
            timer = 0;
            period = data.Float("period", 2f);
        }

        public override void Update()
        {
            base.Update();

            if(!is_activated)
            {
                if(CheckActivated())
                {
                    Activate();
                    timer = period;
                }
            }
            else
            {
                if (CheckActivated())
                {
                    timer = period;
                }
                else
                {
                    // The countdown only starts once nothing overlaps the pad. A new contact
                    // before it ends refills the timer without resending the signal.
                    timer -= Engine.DeltaTime;
                    if(timer <= 0)
                    {
                        Deactivate();
                    }
                }
            }
        }
    }
}
