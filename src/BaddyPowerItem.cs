using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// Power item dropped by a block broken while the Badeline powers hand out items: it hops up,
    /// then falls, and touching it adds one to the power counter.
    /// </summary>
    class BaddyPowerItem : Entity
    {
        private Vector2 speed;

        public BaddyPowerItem(Vector2 position) : base(position)
        {
            // A short hop of 60 px/s upward before gravity brings it down at up to 40 px/s.
            speed = new Vector2(0, -60);
            Depth = -9999995;
            Add(new PlayerCollider(OnPlayer, new Hitbox(8, 8, -4, -4), null));
        }

        private void OnPlayer(Player player)
        {
            BaddySuperpowersEntity baddy = SceneAs<Level>().Tracker.GetEntity<BaddySuperpowersEntity>();
            if (baddy != null)
                baddy.AddPowerCounter();
            Audio.Play("event:/mitaro/th_powerup");
            RemoveSelf();
        }

        public override void Update()
        {
            base.Update();
            speed.Y = System.Math.Min(speed.Y + 120f * Engine.DeltaTime, 40f);
            Position += speed * Engine.DeltaTime;
            // Items the player misses are removed once they leave the level.
            if (!SceneAs<Level>().IsInBounds(Center))
                RemoveSelf();
        }

        public override void Render()
        {
            base.Render();
            Draw.Rect(Center - new Vector2(3, 3), 6, 6, Color.White);
            Draw.Rect(Center - new Vector2(2, 2), 4, 4, Color.DarkViolet);
        }
    }
}
