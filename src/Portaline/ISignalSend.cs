/*
 * Base for signal senders: it reads the signalSend name from map data and sends it through
 * PortalController as on or off, once per state change.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    internal class ISignalSend: Entity
    {
        protected Level level;

        protected string signal;
        protected bool is_activated;

        public ISignalSend(EntityData data, Vector2 offset):base(data.Position + offset)
        {
            signal = data.Attr("signalSend", "");
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
        }

        public virtual bool Activate()
        {
            // The guard turns repeated calls into no-ops that return false. Subclasses can
            // therefore call this every frame and react with sound or sprite changes only when
            // true comes back.
            if (is_activated)
                return false;
            is_activated = true;

            PortalController.SendSignal(level, signal, true);

            return true;
        }

        public virtual bool Deactivate()
        {
            if (!is_activated)
                return false;
            is_activated = false;
            
            PortalController.SendSignal(level, signal, false);

            return true;
        }

        public string GetSignal => signal;
        public bool isActivated => is_activated;
    }
}
