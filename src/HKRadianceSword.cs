/*
 * Moves in a straight line, kills the player on contact and removes itself once outside the level
 * bounds. Vertical and Horizontal types get a fixed rectangle hitbox at once. Any other type
 * starts at 0.2 scale and alpha, grows after delay_resize runs out, and only then gets its circle
 * colliders. A positive delay keeps it crawling in its final direction until speed_new takes over.
 */
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using MonoMod.Utils;

namespace Celeste.Mod.BelveRel
{
    class HKRadianceSword : Entity
    {
        private Level level;
        private Sprite sprite;
        private Vector2 Speed, speed_new;
        private float delay, delay_resize, size, alpha;
        public HKRadianceSword(Vector2 position, Vector2 speed, float delay, string type = "", float delay_resize = 0f
            , string sprite_id = "HollowKnight_RadianceSword") : base(position)
        {
            Vector2 norspeed = Vector2.Normalize(speed);
            sprite = GFX.SpriteBank.Create(sprite_id);
            // During the delay the speed is kept tiny but nonzero, so Calc.Angle in Update already
            // points the sprite along the final direction.
            Speed = delay > 0 ? 0.01f * norspeed : speed;
            speed_new = speed;
            this.delay = delay;
            this.delay_resize = delay_resize;
            this.Depth = -9999995;
            this.size = 1;
            this.alpha = 1;
            switch (type)
            {
                case "Vertical": //竖直方向的剑
                    Add(new PlayerCollider(OnPlayer, new Hitbox(6f, 40f, -3f, -20f)));
                    break;
                case "Horizontal": //水平方向的剑
                    Add(new PlayerCollider(OnPlayer, new Hitbox(36f, 4f, -18f, -2f)));
                    break;
                default:
                    this.size = 0.2f;
                    this.alpha = 0.2f;
                    break;
            }
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = SceneAs<Level>();
            Add(sprite);
            sprite.Color = Color.White * this.alpha;
            sprite.Scale = new Vector2(this.size);
        }

        public override void Update()
        {
            base.Update();
            Position += Speed * Engine.DeltaTime;
            if (!level.IsInBounds(this))
            {
                RemoveSelf();
            }
            if (delay > 0)
            {
                delay -= Engine.DeltaTime;
                // With delay 0 the sword already starts at speed_new from the constructor.
                if (delay <= 0)
                {
                    Speed = speed_new;
                }
            }
            //生成时缩放的效果
            if (delay_resize > 0)
            {
                delay_resize -= Engine.DeltaTime;
            }
            else
            {
                if (alpha < 1)
                {
                    alpha += Engine.DeltaTime / 0.6f;
                    if (alpha > 1)
                    {
                        alpha = 1;
                    }
                    sprite.Color = Color.White * alpha;
                }
                if (size < 1)
                {
                    // Growing from 0.2 at 1/0.6 per second reaches full size in about 0.48 s. Once
                    // size is at least 1 this block never runs again, so the colliders are added
                    // once.
                    size += Engine.DeltaTime / 0.6f;
                    if (size >= 1)
                    {
                        Vector2 norspeed = Vector2.Normalize(Speed);
                        // Seven radius-3 circles lie along the direction of travel, 4.2 px apart,
                        // from -12.6 to 12.6 px about the centre.
                        for (int i = -3; i <= 3; i++)
                        {
                            Add(new PlayerCollider(OnPlayer, new Circle(3f, 4.2f * i * norspeed.X, 4.2f * i * norspeed.Y)));
                        }
                    }
                    sprite.Scale = new Vector2(this.size);
                }
            }
            if (sprite != null && Speed != Vector2.Zero)
            {
                sprite.Rotation = Calc.Angle(Speed);
            }
        }

        private void OnPlayer(Player player)
        {
            Methods.PlayerDieFromPoint(player, Center);
        }
    }
}
