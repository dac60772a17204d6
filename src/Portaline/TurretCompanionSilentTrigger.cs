/*
 * Starts the silent turret cutscene when the player enters the trigger, then removes the trigger
 * so the cutscene starts only once.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/TurretCompanionSilentTrigger")]
    class TurretCompanionSilentTrigger : Celeste.Trigger
    {
        public TurretCompanionSilentTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            SceneAs<Level>().Add(new CS_A15_TurretCompanionSilent(player));
            RemoveSelf();
        }
    }
}
