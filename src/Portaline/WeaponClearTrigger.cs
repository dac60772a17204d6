/*
 * Removes the player's weapon through WeaponController on the first entry, then removes itself.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/WeaponClearTrigger")]
class WeaponClearTrigger : Trigger
{
    public WeaponClearTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
    }
    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        WeaponController.ClearWeapon();
        RemoveSelf();
    }
}
