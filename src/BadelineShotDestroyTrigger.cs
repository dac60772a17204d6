/*
 * When the player enters, this trigger removes itself and then every FinalBossShot, BasedShot and
 * ArkanoidBall in the current level, so all three kinds of projectile are cleared at once.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/BadelineShotDestroyTrigger")]
    internal class BadelineShotDestroyTrigger : Trigger
    {
        public BadelineShotDestroyTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
        }
        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            // The trigger removes itself first so that it fires only once; the level is still
            // looked up afterwards to find the projectiles.
            RemoveSelf();
            Level level = SceneAs<Level>();
            if(level == null)
            {
                return;
            }
            foreach (var item in level.Entities.FindAll<FinalBossShot>())
            {
                item.RemoveSelf();
            }
            foreach (var item in level.Entities.FindAll<BasedShot>())
            {
                item.RemoveSelf();
            }
            foreach (var item in level.Entities.FindAll<ArkanoidBall>())
            {
                item.RemoveSelf();
            }
        }
    }
}
