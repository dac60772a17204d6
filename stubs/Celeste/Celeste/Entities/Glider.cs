// Stand-in for the host game's Glider (the jellyfish): the player can carry it; let go, it sinks slowly
// to the ground.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class Glider : Actor
    {
        private readonly Holdable hold;

        public Glider(Vector2 position, bool bubble, bool tutorial) : base(position)
        {
            Collider = new Hitbox(8, 10, -4, -10);
            Add(hold = new Holdable { PickupCollider = new Hitbox(20, 22, -10, -16) });
        }

        public Glider(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("bubble"), data.Bool("tutorial")) { }

        public override void Update()
        {
            base.Update();
            if (!hold.IsHeld && !OnGround()) MoveV(30f * Engine.DeltaTime);
        }
    }
}
