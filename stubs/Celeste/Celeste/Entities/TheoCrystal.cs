// Stand-in for the host game's TheoCrystal: a crystal the player can carry; let go, it falls to the
// ground and rests there.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    [Tracked]
    public class TheoCrystal : Actor
    {
        private readonly Holdable hold;
        private float speedY;

        public TheoCrystal(Vector2 position) : base(position)
        {
            Collider = new Hitbox(8, 10, -4, -10);
            Add(hold = new Holdable { PickupCollider = new Hitbox(16, 22, -8, -16) });
        }

        public TheoCrystal(EntityData data, Vector2 offset) : this(data.Position + offset) { }

        public override void Update()
        {
            base.Update();
            if (hold.IsHeld) { speedY = 0; return; }
            speedY = OnGround() ? 0 : Calc.Approach(speedY, Player.MaxFall, Player.Gravity * Engine.DeltaTime);
            MoveV(speedY * Engine.DeltaTime, data => speedY = 0);
        }
    }
}
