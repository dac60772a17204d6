/*
 * Collects a strawberry the player is carrying once it is inside the trigger's area, then removes
 * the trigger, so at most one berry is collected. Update polls every frame instead of relying on
 * enter events, and by default waits until the player is on the ground.
 */
using System.Linq;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/StrawberryCollectTrigger")]
    class StrawberryCollectTrigger : Trigger
    {
        private Level level;
        private bool is_check_on_ground;

        public StrawberryCollectTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            is_check_on_ground = data.Bool("checkOnGround", true);
        }

        public override void Added(Monocle.Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
        }

        public override void Update()
        {
            base.Update();
            Player player = level.Tracker.GetEntity<Player>();
            if(player != null)
            {
                if(player.OnGround() || !is_check_on_ground)
                {
                    Strawberry berry = level.Entities.FindAll<Strawberry>().FirstOrDefault(
                        delegate (Strawberry t)
                        {
                            // A berry qualifies only when its center is inside the trigger, it
                            // follows the player, and it is not golden. The first match in entity
                            // order is collected.
                            return CollidePoint(t.Center) && player.Leader.Followers.Contains(t.Follower) && !t.Golden;
                        }
                    );
                    if(berry != null)
                    {
                        berry.OnCollect();
                        RemoveSelf();
                    }
                }
            }
        }
    }
}
