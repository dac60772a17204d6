/*
 * A flying energy pellet launched from a Pellet. Each frame it counts down its lifetime, fades
 * near the end, moves and bounces off solids, is deflected by nearby holdables, is carried through
 * portals, bounces off shot barriers and has its lifetime cut by disappear barriers. Touching the
 * player kills the player and removes the shot, unless the shot has already been made harmless.
 * When its lifetime runs out or it leaves the level, it tells its parent Pellet and removes
 * itself. Once caught through Catch, it stays still and only animates.
 */
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline
{
    class PelletShot : Actor
    {
        private Level level;
        private Vector2 Speed;
        private Sprite sprite;
        private Pellet parent;
        private VertexLight light;
        private BloomPoint bloom;
        private Color color_light;

        private float ttl;
        private float burst_timer;
        private float burst_period;
        private float light_sin;
        private bool is_catched;
        private bool is_light_create;
        private bool is_disintegrate_sound;
        private bool is_destroy_fixed_figures;
        private bool is_can_damage_player;

        /// <summary>
        /// Counts portal passages; Catch uses a count of zero to award the portal-free challenge.
        /// </summary>
        private int count_portals_collide;

        public PelletShot(Pellet parent, Vector2 center, Vector2 speed, float ttl, string color_light, bool is_light_create, bool is_destroy_fixed_figures)
            : base(center)
        {
            this.parent = parent;
            this.Speed = speed;
            this.ttl = ttl;
            this.color_light = Methods.GetColorFromString(color_light);
            this.is_light_create = is_light_create;
            this.is_destroy_fixed_figures = is_destroy_fixed_figures;
            this.is_can_damage_player = true;
            // Shots without their own light use the "Orange" sprite variant.
            Add(sprite = GFX.SpriteBank.Create("Portal_PelletShot" + (is_light_create ? "" : "Orange")));
            // The 8×8 body is centered on the position. The player hitbox is larger, 12 wide and
            // 18 tall, reaching 12 px below the center.
            Collider = new Hitbox(8, 8, -4, -4);
            Add(new PlayerCollider(new Action<Player>(OnPlayer), new Hitbox(12, 18, -6, -6), null));
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = base.SceneAs<Level>();
            // light and bloom exist only when is_light_create is set, and every later use of them
            // is guarded by the same flag.
            if (is_light_create)
            {
                Add(light = new VertexLight(color_light, 1f, 32, 64));
                Add(bloom = new BloomPoint(0.4f, 64f));
            }
            SoundController.PlaySoundIfInsideCamera(level, this, SoundController.MASS_PELLET_START);
        }

        public override void Update()
        {
            base.Update();
            if (is_catched)
            {
                if (is_light_create)
                {
                    // light_sin advances 3 per second, so the radii pulse with a period near 2.1
                    // s: start radius 20 to 28, end radius and bloom 40 to 56.
                    light_sin += 3 * Engine.DeltaTime;
                    light.StartRadius = 24 + 4 * (float)Math.Sin(light_sin);
                    light.EndRadius = 48 + 8 * (float)Math.Sin(light_sin);
                    bloom.Radius = 48 + 8 * (float)Math.Sin(light_sin);
                }

                burst_timer += Engine.DeltaTime;
                if (burst_timer >= burst_period)
                {
                    burst_timer = 0f;
                    // Calc.NextFloat(Random, 0.3f) lies in [0, 0.3), so the next burst comes
                    // within 0.03 s, about every one or two frames at 60 fps.
                    burst_period = 0.1f * Calc.NextFloat(Calc.Random, 0.3f);
                    level.Displacement.AddBurst(base.Center, 0.4f, 4f, Calc.Random.Next(24, 64), 0.5f, Ease.QuadOut, Ease.QuadOut);
                }
                // A caught shot returns here, so its lifetime no longer decreases and it never
                // moves.
                return;
            }

            ttl -= Engine.DeltaTime;
            // Leaving the level bounds ends the shot just like running out of time.
            if (ttl <= 0 || !level.IsInBounds(this))
            {
                var types = new ParticleType[]{
                    ParticleTypes.Chimney, ParticleTypes.Dust,
                    ParticleTypes.SparkyDust, ParticleTypes.Steam, ParticleTypes.VentDust
                };
                foreach (ParticleType particleType in types)
                {
                    level.ParticlesFG.Emit(particleType, base.Center, Color.Yellow);
                }
                // The parent Pellet is told the shot has ended, when a parent was given.
                if (parent != null) parent.ShotDead();
                RemoveSelf();
                return;
            }
            // During the last 2.5 s the sprite fades linearly (e.g. half opacity at ttl 1.25). The
            // light shrinks from radii 32/64 at ttl 2.5 to 12/24 at 0, and bloom from 62 to 8.
            if (ttl < 2.5f)
            {
                sprite.Color = Color.White * (ttl / 2.5f);
                if (is_light_create)
                {
                    light.StartRadius = 12 + 8 * ttl;
                    light.EndRadius = 24 + 16 * ttl;
                    bloom.Radius = 8 + 21.6f * ttl;
                }
                // The flag limits the explosion sound to one play and also silences the
                // disintegrate sound in OnPlayer.
                if (ttl < 0.1 && !is_disintegrate_sound)
                {
                    SoundController.PlaySoundIfInsideCamera(level, this, "event:/portal/pellet/energy_sing_explosion2");
                    is_disintegrate_sound = true;
                }
                // The chance of a dust particle is 0.1/ttl per frame: 10% at ttl 1.0, 50% at 0.2,
                // and every frame once ttl drops below 0.1.
                if (ttl < 1.5f && Calc.NextFloat(Calc.Random, ttl) < 0.1f)
                {
                    level.ParticlesFG.Emit(ParticleTypes.Dust, base.Center, Color.Yellow);
                }
            }
            // Horizontal and vertical moves run separately, so each axis reaches its own callback
            // and only that speed component flips.
            base.MoveH(this.Speed.X * Engine.DeltaTime, onCollideH, null);
            base.MoveV(this.Speed.Y * Engine.DeltaTime, onCollideV, null);
            burst_timer += Engine.DeltaTime;
            if (burst_timer >= burst_period)
            {
                burst_timer = 0f;
                // The in-flight period is under 0.003 s, shorter than a 60 fps frame, so a
                // displacement burst is added nearly every frame.
                burst_period = 0.03f * Calc.NextFloat(Calc.Random, 0.1f);
                level.Displacement.AddBurst(base.Center, 0.4f, 8f, 64f, 0.5f, Ease.QuadOut, Ease.QuadOut);
            }

            // Each frame, holdables that react to pellets and lie within 16 px of the shot's
            // center are tested.
            foreach (IHoldable holdable in level.Entities.FindAll<IHoldable>().FindAll(t => t.isCollidePellets && Vector2.Distance(t.Center, Center) <= 16f))
            {
                var center_direction = holdable.Center - Center;
                // angle is the bearing of the holdable relative to the direction of travel,
                // wrapped into about -π..π. A value within ±π/2 means the holdable is ahead.
                var angle = Calc.Angle(center_direction) - Calc.Angle(Speed);
                while (angle <= -Math.PI) { angle += (float)Math.PI * 2f; }
                while (angle >= Math.PI) { angle -= (float)Math.PI * 2f; }
                if (Math.Abs(angle) <= Math.PI / 2)
                {
                    // The new heading, 2·bearing − heading + π, bounces the shot off a surface
                    // whose normal points at the holdable, keeping its speed. E.g. a shot moving
                    // right (0) at a holdable straight ahead gets 0 + 0 + π, a full reversal.
                    float new_direction = (float)(Calc.Angle(center_direction) + angle + Math.PI);
                    float speed = Speed.Length();
                    Speed = Calc.AngleToVector(new_direction, speed);
                    if (holdable is Turret)
                    {
                        // Deflecting off a Turret also kills the turret, makes the shot harmless
                        // and leaves it 0.2 s to fade out.
                        ttl = 0.2f;
                        this.is_can_damage_player = false;
                        (holdable as Turret).Die();
                    }
                }
            }

            // Only the first portal reporting a collision is used in a frame.
            PortalCustom portalCustom = level.Entities.FindAll<PortalCustom>().FirstOrDefault(t => t.isCollideEntity(this, this.Center, this.Speed, 2));
            if (portalCustom != null)
            {
                var another_portal = portalCustom.GetOtherPortal;
                // Exit heading = entry heading + exit portal angle − entry portal angle + π, with
                // speed kept. E.g. moving at π into a portal at 0 with the exit at π/2 gives 2π +
                // π/2, so the shot leaves along the exit's facing of π/2.
                var speed = Calc.AngleToVector(Calc.Angle(Speed) + another_portal.GetAngle - portalCustom.GetAngle + (float)Math.PI, 1f);
                var speed_len = Speed.Length();
                // The shot is placed 4 px in front of the exit portal, which then ignores it for
                // the longest possible time so it is not sent straight back.
                Center = another_portal.Center + Calc.AngleToVector(another_portal.GetAngle, 4f);
                Speed = speed * speed_len;
                another_portal.IgnoreEntity(this, float.MaxValue);
                count_portals_collide++;
            }

            foreach (PelletShotBarrier pelletShotBarrier in level.Tracker.GetEntities<PelletShotBarrier>())
            {
                // Barriers are non-collidable solids, so they are tested by rectangle here. A
                // vertical barrier flips X and a horizontal one flips Y, only in a frame in which
                // the pellet still moves toward the barrier's middle.
                Rectangle r = pelletShotBarrier.GetRectangle;
                if (base.CollideRect(r) && (pelletShotBarrier.isVertical ? (r.Center.X - Center.X) * Speed.X > 0 : (r.Center.Y - Center.Y) * Speed.Y > 0))
                {
                    // Each bounce brightens a visible barrier by 0.3.
                    pelletShotBarrier.AddAlpha();
                    if (pelletShotBarrier.isVertical)
                        Speed.X *= -1;
                    else
                        Speed.Y *= -1;
                }
            }

            foreach (PelletDisappearBarrier barrier in level.Tracker.GetEntities<PelletDisappearBarrier>())
            {
                // A disappear barrier only ever lowers the lifetime. E.g. a shot with 5 s left
                // entering one set to 1 s keeps 1 s and keeps counting down after it leaves.
                if (ttl > barrier.GetTTL && base.CollideRect(barrier.GetRectangle))
                {
                    ttl = barrier.GetTTL;
                }
            }
        }

        protected virtual void onCollideH(CollisionData data)
        {
            SoundController.PlaySoundIfInsideCamera(level, this, SoundController.MASS_PELLET_BOUNCE);
            // Backing off by one frame of full velocity on both axes pulls the shot out of the
            // surface before the X speed flips.
            base.Center -= Speed * Engine.DeltaTime;
            if (data.Hit != null)
            {
                // Breakable blocks react to the hit, and the shot still bounces off them.
                if (data.Hit is PelletDestructiveBlock)
                {
                    (data.Hit as PelletDestructiveBlock).Destroy();
                }
                else if (data.Hit is TempleCrackedBlock)
                {
                    (data.Hit as TempleCrackedBlock).Break(Center);
                }
                else if (data.Hit is DashBlock)
                {
                    (data.Hit as DashBlock).Break(Center, data.Hit.Center - Center, true, true);
                }
                else if (data.Hit is TetrisBlock && is_can_damage_player)
                {
                    // A Tetris block is destroyed only while the shot is still harmful, and a
                    // fixed one only if the shot may destroy fixed figures. After that the shot
                    // becomes harmless and ends within 0.18 s.
                    if (is_destroy_fixed_figures || !(data.Hit as TetrisBlock).isFixed)
                    {
                        (data.Hit as TetrisBlock).Destroy();
                        is_can_damage_player = false;
                        ttl = 0.18f;
                    }
                }
            }
            Speed.X *= -1;
        }

        /// <summary>
        /// Works like onCollideH, but flips the Y speed.
        /// </summary>
        protected virtual void onCollideV(CollisionData data)
        {
            SoundController.PlaySoundIfInsideCamera(level, this, SoundController.MASS_PELLET_BOUNCE);
            base.Center -= Speed * Engine.DeltaTime;

            if (data.Hit != null)
            {
                if (data.Hit is PelletDestructiveBlock)
                {
                    (data.Hit as PelletDestructiveBlock).Destroy();
                }
                else if (data.Hit is TempleCrackedBlock)
                {
                    (data.Hit as TempleCrackedBlock).Break(Center);
                }
                else if (data.Hit is DashBlock)
                {
                    (data.Hit as DashBlock).Break(Center, data.Hit.Center - Center, true, true);
                }
                else if (data.Hit is TetrisBlock && is_can_damage_player)
                {
                    if (is_destroy_fixed_figures || !(data.Hit as TetrisBlock).isFixed)
                    {
                        (data.Hit as TetrisBlock).Destroy();
                        is_can_damage_player = false;
                        ttl = 0.18f;
                    }
                }
            }

            Speed.Y *= -1;
        }

        private void OnPlayer(Player player)
        {
            // Если он может повредить игроку
            if (is_can_damage_player)
            {
                if (player != null)
                {
                    // The shot's center is passed as the point the player's death comes from.
                    Methods.PlayerDieFromPoint(player, Center);
                }
                // Skipped when the end-of-life explosion sound has already played.
                if (!is_disintegrate_sound)
                {
                    Audio.Play("event:/portal/pellet/energy_disintegrate4");
                }
                var types = new ParticleType[]{
                    ParticleTypes.Dust, ParticleTypes.Chimney,
                    ParticleTypes.SparkyDust, ParticleTypes.Steam, ParticleTypes.VentDust
                };
                foreach (ParticleType particleType in types)
                {
                    level.ParticlesFG.Emit(particleType, base.Center, Color.Yellow);
                }
                RemoveSelf();
            }
        }

        /// <summary>
        /// Returns true when the given angle lies within π/3 of the current heading; e.g. with
        /// heading 0, π/2 gives false and 0.5 rad gives true.
        /// </summary>
        public bool MoveSameDirection(float angle)
        {
            float angle_movement = angle - Calc.Angle(Speed);
            while (angle_movement < -Math.PI) { angle_movement += (float)Math.PI * 2f; }
            while (angle_movement > Math.PI) { angle_movement -= (float)Math.PI * 2f; }
            return Math.Abs(angle_movement) < Math.PI / 3;
        }

        public void Catch(Vector2 center)
        {
            // Snaps the shot to the catch point, stops it, restores full opacity and switches
            // Update to the caught branch.
            base.Center = center;
            Speed = Vector2.Zero;
            sprite.Color = Color.White;
            is_catched = true;
            // Catching a shot that never passed through a portal completes the portal-free pellet
            // challenge.
            if (count_portals_collide == 0)
            {
                PortalStatisticController.ChallengeComplete("CC_PORTAL_CHALLENGE_PEL");
            }
            // When the Celestris goal type is PortalPellets, each catch adds 1 to the goal's
            // progress.
            if (Celestris.GameController.GoalType() == GoalEnum.PortalPellets)
            {
                Celestris.GameController.AddGoalCurrent(1f, true);
            }
        }

        public Pellet GetParent { get { return parent; } }
        public float GetLifetime { get { return ttl; } }
        public Vector2 GetSpeed { get { return Speed; } set { Speed = value; } }
    }
}
