// Stand-in for the game's Trigger: a map rectangle told when the player enters, stays in and leaves it.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    [Tracked(true)]
    public abstract class Trigger : Entity
    {
        public bool Triggered;
        public bool PlayerIsInside { get; private set; }

        public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Hitbox(data.Width, data.Height);
            Visible = false;
        }

        public virtual void OnEnter(Player player) { PlayerIsInside = true; }
        public virtual void OnStay(Player player) { }
        public virtual void OnLeave(Player player) { PlayerIsInside = false; }
    }
}
