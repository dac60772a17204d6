// Stand-in for the host game's AbsorbOrb: an orb that flies into the given entity (the player, by
// default) and vanishes there.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class AbsorbOrb : Entity
    {
        private readonly Entity absorbInto;

        public AbsorbOrb(Vector2 position, Entity into = null) : base(position)
        {
            absorbInto = into;
            Depth = -2000000;
        }

        public override void Update()
        {
            base.Update();
            Entity target = absorbInto ?? Scene.Tracker.GetEntity<Player>();
            if (target == null || target.Scene == null) { RemoveSelf(); return; }
            Vector2 to = target.Center - Position;
            float step = 200f * Engine.DeltaTime;
            if (to.Length() <= step) RemoveSelf();
            else Position += Vector2.Normalize(to) * step;
        }
    }
}
