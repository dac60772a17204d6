/*
 * When the player enters, removes every BadelineChaserAngwy in the level and then the trigger
 * itself, so it acts only once.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel {

    [CustomEntity("BelveRel/BadelineChaserDeleteTrigger")]
    internal class BadelineChaserDeleteTrigger : Trigger {

        public BadelineChaserDeleteTrigger(EntityData data, Vector2 offset) : base(data, offset) {

        }

        public override void OnEnter(Player player) {
            foreach (var temp in player.SceneAs<Level>().Entities.FindAll<BadelineChaserAngwy>()) {
                temp.RemoveSelf();
            }

            RemoveSelf();
        }
    }
}
