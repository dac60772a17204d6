// Stand-in for the host game's Spring: the player touching it is thrown up, or away from the wall it
// sits on.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    /// <summary>
    /// Only the player is handled here, whereas the game's Spring also launches held items and
    /// puffers that touch it.
    /// </summary>
    public class Spring : Entity
    {
        public enum Orientations { Floor, WallLeft, WallRight }

        public Orientations Orientation;

        public Spring(Vector2 position, Orientations orientation, bool playerCanUse) : base(position)
        {
            Orientation = orientation;
            Collider = orientation == Orientations.Floor ? new Hitbox(16, 6, -8, -6)
                : orientation == Orientations.WallLeft ? new Hitbox(6, 16, 0, -8) : new Hitbox(6, 16, -6, -8);
            if (playerCanUse) Add(new PlayerCollider(OnPlayer));
        }

        public Spring(EntityData data, Vector2 offset, Orientations orientation) : this(data.Position + offset, orientation, data.Bool("playerCanUse", true)) { }

        private void OnPlayer(Player player)
        {
            Audio.Play("event:/game/general/spring", BottomCenter);
            if (Orientation == Orientations.Floor) player.Speed.Y = -185f;
            else player.Speed = new Vector2(Orientation == Orientations.WallLeft ? 220f : -220f, -80f);
        }
    }
}
