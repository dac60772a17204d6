/*
 * A door that opens while the player is within radius (default 120 px) and holding something, and
 * closes when either stops being true. It calls Activate only when that condition changes, so with
 * the default single activation each change toggles the door.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/DoorCompanion")]
    class DoorCompanion : Door
    {
        private Player player;
        private float radius;
        private bool is_opened, is_opened_old;
        public DoorCompanion(EntityData data, Vector2 offset)
            : base(data, offset)
        {
            radius = data.Float("radius", 120f);
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            player = (scene as Level).Tracker.GetEntity<Player>();
        }

        public override void Update()
        {
            base.Update();
            if (player == null) return;
            is_opened = Vector2.Distance(player.Center, Center) <= radius && player.Holding != null;
            if (is_opened != is_opened_old) Activate(is_opened);
            is_opened_old = is_opened;
        }
    }
}
