/*
 * On entry, removes every TheoCrystal whose center lies more than dx units left of the player's
 * center, then removes the trigger itself. For example, with the player at x=200 and dx=16,
 * crystals with x below 184 are removed.
 */
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("BelveRel/KillTheoIfLeftTrigger")]
    class KillTheoIfLeftTrigger : Trigger
    {
        float dx;

        public KillTheoIfLeftTrigger(EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data, offset)
        {
            dx = data.Float("dx", 0f);
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            foreach (TheoCrystal crystal in player.SceneAs<Level>().Entities.FindAll<TheoCrystal>().FindAll(delegate (TheoCrystal t)
			{
				return t.Center.X < player.Center.X - dx;
			}))
            {
                crystal.RemoveSelf();
            }
            RemoveSelf();
        }
    }
}
