/*
 * A bouncing boss orb alternates between a settling phase and an aggressive homing phase until the
 * player's nail hits use up its hit count. Each frame Update moves it by Speed. In states 0 and 1
 * a damped spring pulls it toward destination. In state 2, gravity and a pull toward the player
 * drive it, and each wall bounce spends count_hits_calm. When that budget runs out, from a bounce
 * or a nail hit, GoToCalmState sends it back to state 0. ReflectFromNail is registered only when
 * Kelper is loaded, and it is the only code that lowers count_hits and removes the boss.
 */
using System;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using FMOD.Studio;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// Both ids map to this same class, so maps using either name get identical behaviour.
    /// </summary>
    [CustomEntity("BelveRel/HKBossMarmuUpgraded", "BelveRel/NightmareKingMarmu")]
    class HKBossMarmuUpgraded : Actor
    {
        private Level level;
        private MTexture texture;
        private Player player;

        private Vector2 Speed;
        private Vector2 start_location;
        private Vector2 destination;

        private float max_speed;
        private float grav;
        /// <summary>
        /// Factor applied to speed on every wall bounce, and in state 2 also to the speed kept
        /// after a nail hit.
        /// </summary>
        private float reflect_mult_koef;

        /// <summary>
        /// Cooldown after a counted nail hit; while it is positive, further nail hits are ignored.
        /// Update counts it down.
        /// </summary>
        private float timer_reflect;


        private float texture_scale;
        private float texture_angle;
        /// <summary>
        /// Spin rate added to texture_angle only in state 2. Hits and bounces raise it, and in
        /// state 2 it decays by 1% per frame.
        /// </summary>
        private float texture_angle_del;
        private float radius;
        private float state_timer;

        /// <summary>
        /// Nail hits left before the boss is removed; the default is 8.
        /// </summary>
        private int count_hits;
        /// <summary>
        /// Budget for one aggro phase: a wall bounce takes 1, a nail hit takes 4, and reaching zero
        /// calls GoToCalmState.
        /// </summary>
        private int count_hits_calm;

        // 0 - start
        // 1 - calm
        // 2 - aggro
        private int state;

        /// <summary>
        /// Limits the start sound to the first exit from state 0; later returns through
        /// GoToCalmState pass silently.
        /// </summary>
        private bool has_start_sound;

        public HKBossMarmuUpgraded(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            radius = data.Float("radius", 20f);
            texture = GFX.Game[data.Attr("texture", "Evidence02/objects_hk/marmu")];
            // Scales the texture so its drawn width equals the diameter; radius 20 on an
            // 80-px-wide texture gives 0.5.
            texture_scale = 2 * radius / texture.Width;

            count_hits = data.Int("countHits", 8);
            max_speed = data.Float("maxSpeed", 400f);
            grav = data.Float("gravity", 120f);
            reflect_mult_koef = data.Float("reflectSpeedMultKoef", 0.9f);

            Add(new PlayerCollider(OnPlayer, new Circle(data.Float("radiusPlayerHitbox", 12f))));
            
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            level = SceneAs<Level>();

            player = level.Tracker.GetEntity<Player>();
            start_location = Center;

            // The solid-collision box is a 1.5×radius square centred on Position, e.g. 30×30 with
            // offset -15 for radius 20. The lethal player circle is a separate collider, 12 px by
            // default.
            Collider = new Hitbox(1.5f * radius, 1.5f * radius, -0.75f * radius, -0.75f * radius);

            Add(new VertexLight(Color.Green, 0.4f, 32, 64));
            Add(new BloomPoint(0.4f, 32f));

            state = 0;
            state_timer = 1.2f;

            destination = start_location;
            
            // The nail collider is built through reflection and a delegate, so Kelper types are
            // only touched when that mod is loaded. ReflectFromNail must stay private static with
            // (Player, Vector2) parameters, or GetMethod and CreateDelegate cannot bind it.
            if (BelveRelModule.KelperLoaded)
            {
                System.Reflection.MethodInfo methodInfo = typeof(HKBossMarmuUpgraded).GetMethod("ReflectFromNail", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                Delegate handler = Delegate.CreateDelegate(typeof(Action<Player, Vector2>), methodInfo);
                Add(Mod.Kelper.KelperAPI.CreateNailCollider(handler));
            }
        }

        /// <summary>
        /// The handler has no instance, so it scans every boss in the level. It applies the hit to
        /// each boss whose centre lies within radius of the point radius pixels from the player
        /// along dir.
        /// </summary>
        private static void ReflectFromNail(Player player, Vector2 dir)
        {
            foreach (HKBossMarmuUpgraded marmu in player.SceneAs<Level>().Entities.FindAll<HKBossMarmuUpgraded>())
            {
                if (marmu.timer_reflect <= 0f && Vector2.Distance(player.Center + dir * marmu.radius, marmu.Center) <= marmu.radius)
                {
                    
                    if (--marmu.count_hits <= 0)
                    {
                        Audio.Play("event:/hk/marmu_end");
                        marmu.RemoveSelf();
                    }
                    else
                    {
                        SoundController.PlaySound(SoundController.MASS_HK_MARMU_VOICE);
                        marmu.timer_reflect = 0.2f;
                        marmu.texture_angle_del += 12f;

                        // In aggro, the new direction blends the swing direction with the reverse
                        // of current travel. Example: moving right gives dir_angle2 = π. An upward
                        // swing (0,-1) has angle -π/2 and is unwrapped to 3π/2, so 0.6·3π/2 +
                        // 0.4·π = 1.3π. A speed of 300 becomes 0.9·300 + 80 = 350.
                        if (marmu.state == 2)
                        {
                            float dir_angle1 = (float)Calc.Angle(dir);
                            float dir_angle2 = (float)(Calc.Angle(marmu.Speed) + Math.PI);

                            // Unwraps dir_angle1 to within π of dir_angle2 before the weighted
                            // average, so the blend does not swing across the wrong side of the
                            // circle.
                            if (dir_angle1 < dir_angle2 - Math.PI) dir_angle1 += 2 * (float)Math.PI;
                            if (dir_angle1 > dir_angle2 + Math.PI) dir_angle1 -= 2 * (float)Math.PI;

                            float new_angle = 0.6f * dir_angle1 + 0.4f * dir_angle2;
                            float new_speed = marmu.reflect_mult_koef * marmu.Speed.Length() + 80f;

                            marmu.Speed = Calc.AngleToVector(new_angle, new_speed);

                            marmu.count_hits_calm -= 4;
                            if (marmu.count_hits_calm <= 0)
                            {
                                marmu.GoToCalmState();
                            }
                        }
                    }
                }
            }
        }

        public override void Update()
        {
            base.Update();

            if (state == 2)
            {
                // Only the aggro state has gravity, the map's "gravity" stored in grav.
                Speed.Y += grav * Engine.DeltaTime;

                texture_angle += texture_angle_del * Engine.DeltaTime;
                texture_angle_del *= 0.99f;
            }
            else
            {
                // In states 0 and 1 this acts as a damped spring. Each frame keeps 90% of the
                // speed and adds a quarter of the offset to destination, so the boss settles
                // there.
                Speed *= 0.9f;
                Speed += 0.25f * (destination - Center);
            }

            MoveH(Speed.X * Engine.DeltaTime, onCollideH);
            MoveV(Speed.Y * Engine.DeltaTime, onCollideV);

            // The clamp runs after moving, so it limits the speed used from the next frame on.
            if (Speed.Length() >= max_speed)
            {
                Speed = max_speed * Vector2.Normalize(Speed);
            }

            switch (state)
            {
                case 0:
                    state_timer -= Engine.DeltaTime;
                    if (state_timer <= 0f)
                    {
                        if (!has_start_sound)
                        {
                            Audio.Play("event:/hk/marmu_start");
                            has_start_sound = true;
                        }

                        state++;
                        // Adds to the timer instead of resetting it, so any overshoot past zero in
                        // state 0 shortens the 0.4 s of state 1.
                        state_timer += 0.4f;

                        // Picks a point 40 px up and 40 px horizontally away from the player for
                        // the spring to drift toward.
                        destination = Center + new Vector2((player.Center.X < Center.X ? 1 : -1) * 40, -40f);
                    }
                    break;
                case 1:
                    state_timer -= Engine.DeltaTime;
                    if (state_timer <= 0f)
                    {
                        state++;
                        texture_angle_del += 6f;

                        // A fresh bounce budget is drawn each time aggro begins.
                        count_hits_calm = Methods.GetRandomizer().Next(32, 40);
                    }
                    break;
                case 2:
                    if (player != null)
                    {
                        // Two pulls toward the player: one grows with distance, the other has a
                        // fixed 32 px/s² magnitude so it does not vanish up close.
                        Speed += 0.03f * (player.Center - Center);
                        Speed += 32f * Engine.DeltaTime * Vector2.Normalize(player.Center - Center);

                        texture_angle_del += 0.1f * Engine.DeltaTime;
                    }

                    // Each aggro frame activates any touch switch within 0.8×radius of the centre.
                    List<TouchSwitch> switches = level.Entities.FindAll<TouchSwitch>()
                        .FindAll(t => Vector2.Distance(t.Center, Center) <= 0.8f * radius);
                    foreach (TouchSwitch ach in switches)
                    {
                        InteractionController.ActivateTouchSwitch(ach);
                    }
                    break;
            }
            
            if (timer_reflect > 0f)
            {
                timer_reflect -= Engine.DeltaTime;
            }
        }

        public override void Render()
        {
            base.Render();

            texture.DrawCentered(this.Center, Color.White, texture_scale, texture_angle);
        }

        /// <summary>
        /// Returns the boss to state 0 for 2.4 s, after which it passes through state 1 into a new
        /// aggro phase.
        /// </summary>
        public void GoToCalmState()
        {
            state = 0;
            state_timer = 2.4f;

            // Destination X is the current X clamped to within 48 px of the player, e.g. boss at
            // 300 and player at 200 gives 248. Y returns to the spawn height.
            float destination_x = Center.X;
            if (player != null)
            {
                if (destination_x < player.X - 48f) destination_x = player.X - 48f;
                if (destination_x > player.X + 48f) destination_x = player.X + 48f;
            }
            destination = new Vector2(destination_x, start_location.Y);
        }

        private void OnPlayer(Player player)
        {
            Methods.PlayerDieFromPoint(player, Center);
        }

        protected virtual void onCollideH(CollisionData data)
        {
            SoundController.PlaySound(SoundController.MASS_HK_MARMU_VOICE);
            // Steps back one frame of movement before reflecting, so the boss leaves the wall it
            // touched.
            Center -= Speed * Engine.DeltaTime;
            Speed.X *= -1;

            Speed *= reflect_mult_koef;

            texture_angle_del += 8f;

            if (state == 2 && --count_hits_calm <= 0)
            {
                GoToCalmState();
            }
        }

        protected virtual void onCollideV(CollisionData data)
        {
            SoundController.PlaySound(SoundController.MASS_HK_MARMU_VOICE);
            Center -= Speed * Engine.DeltaTime;
            Speed.Y *= -1;

            Speed *= reflect_mult_koef;

            texture_angle_del += 4f;

            // After damping, a |Speed.Y| below 200 is raised to 200 with its sign kept, e.g. -150
            // becomes -200. A Speed.Y of exactly 0 stays 0 because Math.Sign gives 0.
            if (Math.Abs(Speed.Y) <= 200f)
            {
                Speed.Y = 200 * Math.Sign(Speed.Y);
            }

            if (state == 2 && --count_hits_calm <= 0)
            {
                GoToCalmState();
            }
        }
        /// <summary>
        /// Gives other code read and write access to the private velocity.
        /// </summary>
        public Vector2 GetSpeed { get => Speed; set => Speed = value; }
    }
}
