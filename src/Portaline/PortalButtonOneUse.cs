/*
 * Makes a latching button: the first contact activates it for good, shown with its own pressOne
 * sprite, and nothing here deactivates it.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/ButtonOneUse")]
    internal class PortalButtonOneUse : Button
    {
        public PortalButtonOneUse(EntityData data, Vector2 offset) : base(data, offset)
        {

        }

        protected override string GetImagePress(string direction)
        {
            return "pressOne" + direction;
        }

        public override void Update()
        {
            base.Update();
            if(!is_activated && CheckActivated())
            {
                Activate();
            }
        }
    }
}
