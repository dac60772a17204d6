// Stand-in for the host game's Spikes: a strip facing one way that kills the player moving into it.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    /// <summary>
    /// The type argument is ignored here, whereas in the game it chooses how the spikes look.
    /// </summary>
    [Tracked]
    public class Spikes : Entity
    {
        public enum Directions { Up, Down, Left, Right }

        public Directions Direction;

        public Spikes(Vector2 position, int size, Directions direction, string type) : base(position)
        {
            Direction = direction;
            switch (direction)
            {
                case Directions.Up: Collider = new Hitbox(size, 3, 0, -3); break;
                case Directions.Down: Collider = new Hitbox(size, 3, 0, 0); break;
                case Directions.Left: Collider = new Hitbox(3, size, -3, 0); break;
                default: Collider = new Hitbox(3, size, 0, 0); break;
            }
            Depth = -1;
            Add(new PlayerCollider(OnPlayer));
        }

        public Spikes(EntityData data, Vector2 offset, Directions dir)
            : this(data.Position + offset, dir == Directions.Up || dir == Directions.Down ? data.Width : data.Height, dir, data.Attr("type", "default")) { }

        private void OnPlayer(Player player)
        {
            bool into = Direction switch
            {
                Directions.Up => player.Speed.Y >= 0,
                Directions.Down => player.Speed.Y <= 0,
                Directions.Left => player.Speed.X >= 0,
                _ => player.Speed.X <= 0
            };
            if (into) player.Die(Direction switch
            {
                Directions.Up => -Vector2.UnitY,
                Directions.Down => Vector2.UnitY,
                Directions.Left => -Vector2.UnitX,
                _ => Vector2.UnitX
            });
        }
    }
}
