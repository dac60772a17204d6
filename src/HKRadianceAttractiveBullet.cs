/*
 * A homing projectile that steers toward the player, trails steam particles and kills the player
 * on touch. It vanishes with a small yellow spark burst when it hits a solid.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel
{
    internal class HKRadianceAttractiveBullet : Actor
    {
        private Sprite sprite;
        private Player player;

        private Vector2 Speed;

        private float speed_add;

        public HKRadianceAttractiveBullet(Vector2 position, Vector2 speed, float speed_add = 15f, string sprite_id = "HollowKnight_RadianceBulletAttractive") : base(position)
        {
            Speed = speed;

            Add(sprite = GFX.SpriteBank.Create(sprite_id));

            Add(new PlayerCollider(OnPlayer, new Circle(6f, 0f, 0f)));
            // The solid-collision box is a tiny 2×2, while the lethal player circle has radius 6.
            Collider = new Hitbox(2f, 2f, -1f, -1f);
            this.speed_add = speed_add;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            // The player is looked up once; if none is found, the bullet never steers and keeps
            // its launch speed.
            player = scene.Tracker.GetEntity<Player>();
        }

        public override void Update()
        {
            base.Update();

            if (player != null)
            {
                // Each frame keeps 97% of the speed and adds speed_add toward the player. With the
                // default 15, a straight chase settles near 15/0.03 = 500 px/s.
                Speed *= 0.97f;
                Speed += speed_add * Vector2.Normalize(player.Center - Position);
            }

            MoveH(Speed.X * Engine.DeltaTime, onCollideH);
            MoveV(Speed.Y * Engine.DeltaTime, onCollideV);

            if (Scene.OnInterval(0.08f))
            {
                // Yellow appears twice among the four colours, so about half of the puffs use it.
                Color effect_clr = mass_particles_clr[Calc.Random.Next(0, mass_particles_clr.Length)];
                SceneAs<Level>().ParticlesFG.Emit(ParticleTypes.Steam, Center, effect_clr);
            }
        }

        protected virtual void onCollideH(CollisionData data)
        {
            // Spawns four sparks within ±0.1 rad of the collision direction at speed 20, then the
            // bullet removes itself.
            float rotation = Calc.Angle(data.Direction);
            for (int i = 0; i < 4; i++)
            {
                Scene.Add(new HKRadianceParticle(Position, Calc.AngleToVector(rotation - 0.1f + Calc.NextFloat(Calc.Random, 0.2f), 20f), Color.Yellow, 0.4f, 0.8f, 0.2f, "Evidence02/objects_hk/particle"));
            }
            RemoveSelf();
        }

        protected virtual void onCollideV(CollisionData data)
        {
            float rotation = Calc.Angle(data.Direction);
            for (int i = 0; i < 4; i++)
            {
                Scene.Add(new HKRadianceParticle(Position, Calc.AngleToVector(rotation - 0.1f + Calc.NextFloat(Calc.Random, 0.2f), 20f), Color.Yellow, 0.4f, 0.8f, 0.2f, "Evidence02/objects_hk/particle"));
            }

            RemoveSelf();
        }

        private void OnPlayer(Player player)
        {
            Methods.PlayerDieFromPoint(player, Center);
        }

        private static Color[] mass_particles_clr =
        [
            Color.Yellow,
            Color.Yellow,
            new Color(255,255,32,255),
            new Color(224,224,0,255)
        ];
    }
}
