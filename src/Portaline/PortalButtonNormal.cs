/*
 * Makes a plain pressure button that stays on only while the player or a holdable rests on it.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/ButtonNormal")]
    internal class PortalButtonNormal : Button
    {
        bool is_activated_old;

        public PortalButtonNormal(EntityData data, Vector2 offset):base(data, offset)
        {

        }

        public override void Update()
        {
            base.Update();

            bool a = CheckActivated();
            if(a != is_activated_old)
            {
                if (a)
                    Activate();
                else
                    Deactivate();
            }

            // Records the state actually reached, so a change is sent once per transition rather
            // than every frame.
            is_activated_old = is_activated;
        }
    }
}
