/*
 * Places a portal of one color at its own center when activated, facing the direction given in the
 * map data. With restorePortalAfterDeactivate set, activation first records where the portal of
 * that color was and which way it faced. Deactivation then rebuilds that portal, or destroys the
 * current one if there was none before. Without that option, every call, whether activating or
 * deactivating, creates the portal at the generator.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/PortalGenerator")]
    class PortalGenerator : Entity
    {
        private Level level;

        private SignalGetComponent signal;

        private string direction;

        private bool is_orange_portal;
        private bool is_restore_portal_on_deactivate;
        private Vector2 previous_portal_location;
        private DirectionEnum previous_portal_direction;
        private bool is_previous_portal;

        public PortalGenerator(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            // The color flag is inverted in every PortalController call, so GetPortal and
            // CreatePortal refer to the same portal.
            is_orange_portal = data.Bool("orangePortal", false);
            is_restore_portal_on_deactivate = data.Bool("restorePortalAfterDeactivate", false);
            direction = data.Attr("direction", "");

            signal = new SignalGetComponent(data);
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;


        }

        public void Activate(bool is_activate)
        {
            // Remembers the current portal's position and direction before it is overwritten, and
            // whether there was one at all.
            if (is_activate&&is_restore_portal_on_deactivate)
            {
                PortalCustom maybe_current_portal = PortalController.GetPortal(!is_orange_portal);
                is_previous_portal = maybe_current_portal != null;
                if(maybe_current_portal != null&&is_restore_portal_on_deactivate)
                {
                    previous_portal_location = maybe_current_portal.GetCreationCenter;
                    previous_portal_direction = maybe_current_portal.GetDirection;
                }
            }
            // Also taken on deactivation when restoring is off, so switching off recreates the
            // portal here as well.
            if (is_activate || !is_restore_portal_on_deactivate)
            {
                PortalController.CreatePortal(level, null, this.Center,
                    PortalController.GetDirectionFromString(direction),
                    !is_orange_portal);
            }
            else if (is_previous_portal)
            {
                // Rebuilds the recorded portal from its creation center and direction.
                PortalController.CreatePortal(level, null, previous_portal_location,
                    previous_portal_direction,
                    !is_orange_portal);
            }
            else
            {
                // No portal existed before activation, so the generated one is removed if it is
                // still present.
                PortalController.GetPortal(!is_orange_portal)?.Destroy();
            }
            

        }
        public SignalGetComponent GetSignalComponent => signal;
    }
}
