/*
 * Spawns a BadelineChaserAngwy 24 pixels below the player on entry, using the map's pattern
 * (default "Aim") and follow time (default 0.5).
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel {

    [CustomEntity("BelveRel/BadelineChaserSpawnTrigger")]
    internal class BadelineChaserSpawnTrigger : Trigger {

        /// <summary>
        /// Non-null while this trigger's chaser is held; it blocks a second spawn on re-entry.
        /// </summary>
        private BadelineChaserAngwy chaser;
        private string pattern;
        private float follow_time;
        private bool is_remove_on_leave;

        public BadelineChaserSpawnTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            pattern = data.Attr("pattern", "Aim");
            follow_time = data.Float("followTime", 0.5f);
            is_remove_on_leave = data.Bool("removeOnLeave", true);
        }

        public override void OnEnter(Player player) {
            if (chaser == null) {
                player.SceneAs<Level>().Add(chaser = new BadelineChaserAngwy(player.Position + new Vector2(0, 24), pattern, follow_time));
            }
        }

        public override void OnLeave(Player player) {
            base.OnLeave(player);

            // With removeOnLeave (default true), the chaser is removed and the field cleared, so
            // the next entry spawns a new one. Otherwise the first chaser stays and re-entry
            // spawns nothing.
            if (chaser != null && is_remove_on_leave) {
                chaser.RemoveSelf();
                chaser = null;
            }
        }
    }
}
