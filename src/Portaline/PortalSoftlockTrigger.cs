using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// Anti-softlock: when its event happens ("trigger": OnDoorClose, called by a closing Door, or
    /// OnEnter) while the player is inside, it runs its "action": OpenDoors forces every door of
    /// the room open and locks it, Kill sends the player back to the respawn point.
    /// </summary>
    [CustomEntity("Portal/PortalSoftlockTrigger")]
    class PortalSoftlockTrigger : Trigger
    {
        private string trigger;
        private string action;

        public PortalSoftlockTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            trigger = data.Attr("trigger", "OnDoorClose");
            action = data.Attr("action", "OpenDoors");
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            if (trigger == "OnEnter") CheckAction();
        }

        public void CheckAction()
        {
            Level level = SceneAs<Level>();
            Player player = level.Tracker.GetEntity<Player>();
            if (player == null || player.Dead || !player.CollideCheck(this)) return;

            switch (action)
            {
                case "OpenDoors":
                    foreach (Door door in level.Entities.FindAll<Door>())
                        door.SoftlockOpen();
                    break;
                case "Kill":
                    player.Die(Vector2.Zero);
                    break;
            }
        }

        public string GetTrigger => trigger;
    }
}
