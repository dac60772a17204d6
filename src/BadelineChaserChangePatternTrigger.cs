/*
 * When the player enters, passes the map's pattern string (empty by default) to every
 * BadelineChaserAngwy in the level, then removes itself so each instance fires only once.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel {

    [CustomEntity("BelveRel/BadelineChaserChangePatternTrigger")]
    internal class BadelineChaserChangePatternTrigger : Trigger {

        private string pattern;

        public BadelineChaserChangePatternTrigger(EntityData data, Vector2 offset) : base(data, offset) {

            pattern = data.Attr("pattern", "");
        }

        public override void OnEnter(Player player) {
            foreach (var temp in player.SceneAs<Level>().Entities.FindAll<BadelineChaserAngwy>()) {
                temp.SetPattern(pattern);
            }

            RemoveSelf();
        }
    }
}
