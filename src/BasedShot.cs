/*
 * Base for moving shots. Each frame, Update moves the actor by Speed, leaves a trail, removes the
 * shot once it leaves the level after having been inside, and bounces it off BadelineShotBarrier
 * rectangles. A Seeker within 12 px gets bounced and the shot is removed; crystal spinners can be
 * broken too when enabled. Subclasses supply the sprite, the wall and player colliders and
 * ReflectWall, which Added assembles after construction so subclass fields are set.
 * walls_behaviour "reflect" sends wall hits to ReflectWall, "die" removes the shot, and anything
 * else ignores them.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.BelveRel.Celestris;
using System.Linq;
using System.Reflection;

namespace Celeste.Mod.BelveRel {
    abstract class BasedShot : Actor {
        protected Level level;
        protected Vector2 Speed;
        protected Sprite sprite;
        protected ParticleType particle_type;
        protected Color particle_color;
        protected bool is_reflected;
        protected float alpha;
        protected string walls_behaviour;
        protected bool is_destroy_spinners;
        protected bool is_damage_player;
        protected bool is_destroys_after_block;
        protected bool is_check_level_bounds;
        protected bool was_in_bounds;
        /// <summary>
        /// Seeker.GotBouncedOn is non-public, so it is looked up once by reflection and later
        /// invoked with the shot as its argument.
        /// </summary>
        private static MethodInfo seekerGotBounced = typeof(Seeker).GetMethod("GotBouncedOn", BindingFlags.NonPublic | BindingFlags.Instance);

        public BasedShot(Vector2 position, Vector2 speed, Color color, string walls_behaviour="", bool is_destroy_spinners = false) : base(position) {
            Speed = speed;
            particle_type = FinalBossShot.P_Trail;
            particle_color = color;
            this.walls_behaviour = walls_behaviour;
            this.is_destroy_spinners = is_destroy_spinners;
            is_damage_player = true;
            // A very negative depth draws shots in front of almost every other entity.
            Depth = -9999995;
            is_destroys_after_block = true;
            is_check_level_bounds = true;
            alpha = 1.0f;
        }

        public override void Added(Scene scene) {
            base.Added(scene);
            level = SceneAs<Level>();
            // Built here, after the subclass constructor has set its size. A null collider from
            // the base means only subclasses that provide a shape can hit the player.
            Add(new PlayerCollider(OnPlayer, CreatePlayerCollider()));
            if (is_damage_player) {
                // Counted at spawn for every shot that can harm the player, whether or not it
                // later hits.
                BelveRelModule.Instance.SaveData.CelestrisTotalBulletsAvoided++;
                BelveRelModule.Instance.Session.CelestrisTotalBulletsAvoided++;
            }
            if (walls_behaviour != "") 
                Collider = CreateWallCollider();
            sprite = CreateSprite();
            if (sprite != null)
                Add(sprite);
        }

        /// <summary>
        /// Every harmful shot within 20 px of the player's center that has not been reflected yet
        /// is sent straight away from the player at 240 px/s. Example: a shot 10 px to the right
        /// gets speed (240, 0).
        /// </summary>
        private static void ReflectFromNail(Player player, Vector2 dir) {
            var level = player.SceneAs<Level>();
            foreach (var e in level.Entities.FindAll<BasedShot>()) {
                if (e.isCanDamagePlayer && !e.is_reflected
                    && Vector2.Distance(player.Center, e.Center) <= 20.0f) {
                    e.Reflect(240 * Vector2.Normalize(e.Center - player.Center));
                }
            }
        }

        public override void Update() {
            base.Update();
            // Horizontal movement first, then vertical; each calls its collide callback when a
            // solid stops it.
            MoveH(Speed.X * Engine.DeltaTime, onCollideH);
            MoveV(Speed.Y * Engine.DeltaTime, onCollideV);
            if (BelveRelModule.Settings.TetrisVisualEffects) {
                TrailManager.Add(this, particle_color * alpha, 0.8f);
            }
            if (is_check_level_bounds)
            {
                // A shot spawned outside the level stays until it first enters; only leaving after
                // that removes it.
                if (!was_in_bounds && level.IsInBounds(this))
                {
                    was_in_bounds = true;
                }
                else if (was_in_bounds && !level.IsInBounds(this))
                {
                    RemoveSelf();
                }
            }

            foreach (var b in level.Entities.FindAll<BadelineShotBarrier>()) {
                // Only frames moving toward the barrier's middle bounce, so a shot still inside
                // after its flip is not flipped back.
                if (CollideRect(b.GetRectangle) && b.IsApproached(Center, Speed)) {
                    Audio.Play("event:/mitaro/arkanoid_block2");
                    level.ParticlesFG.Emit(FinalBossShot.P_Trail, Center, particle_color * alpha);
                    b.AddAlpha(0.2f);
                    if (b.isVertical) {
                        Speed.X *= -1;
                    } else {
                        Speed.Y *= -1;
                    }
                }
            }

            // Seekers are found by distance from center, not by colliders; the first within 12 px
            // is used.
            var seeker = level.Entities.FindAll<Seeker>().FirstOrDefault(t => Vector2.Distance(t.Center, Center) <= 12f);
            if (seeker != null) {
                seekerGotBounced.Invoke(seeker, new object[] { this });
                RemoveSelf();
            }

            if (is_destroy_spinners) {
                // A spinner counts only if it contains the shot's center point.
                var e = level.Tracker.GetEntities<CrystalStaticSpinner>().FirstOrDefault(t => t.CollidePoint(Center));
                if (e != null) {
                    (e as CrystalStaticSpinner).Destroy(false);
                    RemoveSelf();
                }
            }
        }

        protected virtual void onCollideH(CollisionData data) {
            switch (walls_behaviour) {
                case "reflect":
                    ReflectWall(data.Hit, data.Direction, false);
                    return;
                case "die":
                    RemoveSelf();
                    return;
                default:
                    return;
            }
        }

        protected virtual void onCollideV(CollisionData data) {
            switch (walls_behaviour) {
                case "reflect":
                    ReflectWall(data.Hit, data.Direction, true);
                    return;
                case "die":
                    RemoveSelf();
                    return;
                default:
                    return;
            }
        }

        protected virtual void ReflectWall(Platform platform, Vector2 direction, bool is_vertical) {
            // Moves the center back by one full frame of velocity before flipping, taking the shot
            // out of the wall.
            Center -= Speed * Engine.DeltaTime;
            if (is_vertical) {
                Speed.Y *= -1;
            } else {
                Speed.X *= -1;
            }
        }

        private void OnPlayer(Player player) {
            if (is_damage_player) {
                Methods.PlayerDieFromPoint(player, Center);
            }
        }

        protected virtual Sprite CreateSprite() {
            return null;
        }

        protected virtual Collider CreateWallCollider() {
            // A 4×4 box centered on the position.
            return walls_behaviour != "" ? new Hitbox(4f, 4, -2, -2) : null;
        }

        protected virtual Collider CreatePlayerCollider() {
            return null;
        }

        /// <summary>
        /// Setting is_reflected stops RotateSpeed sprites from turning, and ReflectFromNail skips
        /// the shot from then on.
        /// </summary>
        public virtual void Reflect(Vector2 speed_new, float power = 0f) {
            Speed = speed_new;
            is_reflected = true;
            return;
        }

        public bool isReflected {
            get { return is_reflected; }
        }
        public bool isCanDamagePlayer
        {
            get { return is_damage_player; }
        }
    }
}
