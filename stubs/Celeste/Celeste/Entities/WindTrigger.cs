// Stand-in for the host game's WindTrigger: while the player is inside it, the level's wind blows as its
// pattern says (a plain direction and strength; the wind pushes nothing, backdrops read it). Each change
// of the wind is printed.
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Host;

namespace Celeste
{
    public class WindTrigger : Trigger
    {
        public enum Patterns { None, Left, Right, LeftStrong, RightStrong, Up, Down }

        private readonly Vector2 wind;

        public WindTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            wind = data.Enum("pattern", Patterns.None) switch
            {
                Patterns.Left => new Vector2(-400, 0), Patterns.Right => new Vector2(400, 0),
                Patterns.LeftStrong => new Vector2(-800, 0), Patterns.RightStrong => new Vector2(800, 0),
                Patterns.Up => new Vector2(0, -400), Patterns.Down => new Vector2(0, 400),
                _ => Vector2.Zero
            };
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            Blow(SceneAs<Level>(), wind);
        }

        public override void OnLeave(Player player)
        {
            base.OnLeave(player);
            Blow(SceneAs<Level>(), Vector2.Zero);
        }

        /// <summary>Going with the room (or a death) while the player is inside ends its wind too.</summary>
        public override void Removed(Scene scene)
        {
            if (PlayerIsInside && scene is Level level) Blow(level, Vector2.Zero);
            base.Removed(scene);
        }

        private static void Blow(Level level, Vector2 wind)
        {
            level.Wind = wind;
            HostLog.Print("wind", HostLog.Pos(wind));
        }
    }
}
