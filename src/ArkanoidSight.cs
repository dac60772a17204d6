/*
 * A crosshair the player steers with the menu directions while every ArkanoidBall is sent toward
 * it each frame. It lives for ttl seconds, blinks during its last 3 s, and can be extended with
 * AddLifetime. Awake locks the player. From then on, holding Talk unlocks the player and clears
 * the session flag "celestrisDontCheckPlayer", and letting go locks the player again and sets the
 * flag. Removed unlocks the player and clears the flag, and SceneEnd only clears the flag.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;


namespace Celeste.Mod.BelveRel
{
    ///<summary>
    /// Coordinator for Arkanoid artifact
    ///</summary>
    class ArkanoidSight : Entity
    {
        private Level level;
        private Player player;
        private MTexture texture;
        /// <summary>
        /// Seconds left to live. AddLifetime can raise it, and Update removes the sight once it
        /// reaches zero.
        /// </summary>
        private float ttl;
        private float speed;
        private float alpha;
        /// <summary>
        /// Starts false even though Awake locks the player. The first frame without Talk held
        /// therefore also sets the session flag.
        /// </summary>
        private bool is_player_locked;

        public ArkanoidSight(Vector2 position, float ttl) : base(position)
        {
            this.texture = GFX.Game["Evidence02/objects_ark/sight"];
            this.ttl = ttl;
            this.alpha = 1;
            // Cursor speed in pixels per second on each axis.
            this.speed = 240;
            this.Depth = -9999996;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            
            this.level = scene as Level;
            this.player = level.Tracker.GetEntity<Player>();

            Methods.PlayerLock(player, true);
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            Methods.PlayerLock(player, false);
            (scene as Level)?.Session.SetFlag("celestrisDontCheckPlayer", false);
        }

        public override void SceneEnd(Scene scene)
        {
            base.SceneEnd(scene);
            (scene as Level)?.Session.SetFlag("celestrisDontCheckPlayer", false);
        }

        public void AddLifetime(float time_seconds)
        {
            ttl += time_seconds;
            // Full opacity is restored. If the total time left is still under 3 s, the next Update
            // brings the blinking back.
            alpha = 1;
        }

        public override void Update()
        {
            base.Update();

            ttl -= Engine.DeltaTime;

            if (ttl < 3)
            {
                // A sine with a 1 s period keeps alpha between 0.4 and 1.0. At ttl 2.75 it is 0.4,
                // and at ttl 2.25 it is 1.0.
                alpha = 0.7f + 0.3f * (float)Math.Sin(ttl * 2 * Math.PI);
            }

            // RemoveSelf does not end this frame's Update, so movement and the ball pull still run
            // once more.
            if (ttl <= 0)
            {
                level.Session.SetFlag("celestrisDontCheckPlayer", false);
                RemoveSelf();
            }

            if (player != null && !player.Dead)
            {
                // Holding Talk gives movement back to the player and lets the check behind the
                // session flag apply again; releasing Talk reverses both.
                if (is_player_locked && Input.Talk.Check)
                {
                    is_player_locked = false;
                    level.Session.SetFlag("celestrisDontCheckPlayer", false);
                    Methods.PlayerLock(player, false);
                }
                else if (!is_player_locked && !Input.Talk.Check)
                {
                    is_player_locked = true;
                    level.Session.SetFlag("celestrisDontCheckPlayer", true);
                    Methods.PlayerLock(player, true);
                }
            }

            // Left beats right and up beats down when both are held. The cursor stops once it is
            // within 8 px of an edge, and the last step may pass that margin by up to one frame's
            // movement.
            if (Input.MenuLeft.Check && Position.X > level.Bounds.Left + 8)
            {
                Position.X -= speed * Engine.DeltaTime;
            }
            else if (Input.MenuRight.Check && Position.X < level.Bounds.Right - 8)
            {
                Position.X += speed * Engine.DeltaTime;
            }

            if (Input.MenuUp.Check && Position.Y > level.Bounds.Top + 8)
            {
                Position.Y -= speed * Engine.DeltaTime;
            }
            else if (Input.MenuDown.Check && Position.Y < level.Bounds.Bottom - 8)
            {
                Position.Y += speed * Engine.DeltaTime;
            }

            // Every ArkanoidBall is pulled, not only the ones that can damage the floor.
            foreach (ArkanoidBall ball in level.Entities.FindAll<ArkanoidBall>())
            {
                ball.MoveToPosition(Position);
            }
        }

        public override void Render()
        {
            base.Render();

            texture.DrawCentered(
                this.Position,
                Color.LightGreen * alpha
                );

            if (player != null && !player.Dead)
            {
                // The hint shows Talk's first gamepad button when a controller is in use, and
                // otherwise its first keyboard key.
                string keyString = Input.GuiInputController()
                    ? Input.FirstButton(Input.Talk).ToString()
                    : Input.FirstKey(Input.Talk).ToString();
                // The hint is fully white while the player is locked and dims to 30% while Talk is
                // held.
                Methods.DrawText(player.Position + new Vector2(-37, -32), "Press " + keyString + " to move", Color.White * (is_player_locked ? 1 : 0.3f));
            }
        }
    }
}
