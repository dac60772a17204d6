// Stand-in for the host game's TouchSwitch: turns on when the player touches it (or TurnOn is called).
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class TouchSwitch : Entity
    {
        private bool activated;

        public TouchSwitch(Vector2 position) : base(position)
        {
            Collider = new Hitbox(16, 16, -8, -8);
            Add(new PlayerCollider(player => TurnOn(), null));
        }

        public TouchSwitch(EntityData data, Vector2 offset) : this(data.Position + offset) { }

        public void TurnOn()
        {
            if (activated) return;
            activated = true;
            Audio.Play("event:/game/general/touchswitch_any", Position);
        }
    }
}
