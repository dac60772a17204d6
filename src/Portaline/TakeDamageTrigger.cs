/*
 * While the player is inside, deals a configurable amount of damage through the shared LifeUI
 * instance, which is created if needed. The damage can be limited to when the player is on ground.
 * The hit happens once, because the trigger removes itself right after.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Import;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("BelveRel/TakeDamageTrigger")]
    class TakeDamageTrigger : Trigger
    {
        private float damage;
        private bool is_only_on_ground;

        public TakeDamageTrigger(EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data, offset)
        {
            damage = data.Float("damage", 0.8f);
            is_only_on_ground = data.Bool("onGroundOnly", false);
        }

        public override void OnStay(Player player)
        {
            base.OnStay(player);
            if (!is_only_on_ground || player.OnGround())
            {
                // The trigger's center is passed as the point the damage comes from.
                LifeUI.GetOrCreateInstance(player.SceneAs<Level>()).TakeDamage(player, Center, damage);
                RemoveSelf();
            }
        }
    }
}
