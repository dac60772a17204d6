// Stand-in for the host game's LightningBreakerBox: a box that breaks when dashed (Dashed and Break run
// through their hook chains) and takes the room's lightning with it.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class LightningBreakerBox : Solid
    {
        public LightningBreakerBox(EntityData data, Vector2 offset) : base(data.Position + offset, 32, 32, true)
        {
            OnDashCollide = Dashed;
        }

        private DashCollisionResults Dashed(Player player, Vector2 direction) => On.Celeste.LightningBreakerBox.Dashed_Invoke(this, player, direction);

        internal DashCollisionResults orig_Dashed(Player player, Vector2 direction)
        {
            Audio.Play("event:/new_content/game/10_farewell/fusebox_hit_1", Position);
            Break();
            return DashCollisionResults.Rebound;
        }

        private void Break() => On.Celeste.LightningBreakerBox.Break_Invoke(this);

        internal void orig_Break()
        {
            Audio.Play("event:/new_content/game/10_farewell/fusebox_hit_2", Position);
            foreach (Lightning lightning in Scene.Entities.FindAll<Lightning>()) lightning.RemoveSelf();
            RemoveSelf();
        }
    }
}
