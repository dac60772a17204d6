using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// Starts a least-portals chamber on entry: the session's current room becomes roomID, its
    /// state "started", and the room's portal count (with its saved count) starts again from 0.
    /// Its other keys (name, medal counts) are read by PortalStatisticController.
    /// </summary>
    [CustomEntity("Portal/ChallengeLeastPortalsStartTrigger")]
    class ChallengeLeastPortalsStartTrigger : Trigger
    {
        string room_id;

        public ChallengeLeastPortalsStartTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            room_id = data.Attr("roomID", "");
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            BelveRelModule.Instance.Session.PortalsCurrentRoomID = room_id;
            BelveRelModule.Instance.Session.PortalsCurrentRoomState = "started";
            BelveRelModule.Instance.Session.PortalsCountRoom = 0;
            BelveRelModule.Instance.Session.PortalsCountRoomSaved = 0;
        }
    }
}
