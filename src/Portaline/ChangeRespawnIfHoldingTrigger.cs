/*
 * Moves the respawn point only when the player enters while holding something, optionally copying
 * the session's room and total portal counts into their saved fields. It then removes itself, so
 * it fires at most once while the room is loaded.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity(new string[] { "BelveRel/ChangeRespawnIfHoldingTrigger" })]
class ChangeRespawnIfHoldingTrigger : ChangeRespawnTrigger
{
    bool is_save_portal_count;
    
    public ChangeRespawnIfHoldingTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        // The attribute defaults to true, so portal counts are saved unless the map turns this
        // off.
        is_save_portal_count = data.Bool("savePortalsCount", true);
    }

    public override void OnEnter(Player player)
    {
        if (player.Holding != null)
        {
            base.OnEnter(player);
            if (is_save_portal_count)
            {
                BelveRelModule.Instance.Session.PortalsCountRoomSaved = BelveRelModule.Instance.Session.PortalsCountRoom;
                BelveRelModule.Instance.Session.PortalsCountTotalSaved = BelveRelModule.Instance.Session.PortalsCountTotal;
            }
            // Entering empty-handed leaves the trigger in place, so a later entry while carrying
            // something still works.
            RemoveSelf();
        }
    }
}
