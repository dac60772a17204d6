/*
 * An older form of the moving block, with the same three movement modes, path bookkeeping and
 * session flag, plus two extras. When its texture attribute starts with "platform:", it builds a
 * separate JumpthruPlatform and hides itself, making itself non-solid; from then on SetPath moves
 * that platform and only assigns this entity's own Position. On each frame that the player rides
 * that platform while the statistics controller is loaded, a challenge counter is incremented.
 * Activate has no blocking check, and a one-argument SetNewLocation keeps the end point.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel;
using System;
using System.Xml.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/MovingPlatform_old")]
    class MovingPlatform_old : WallTilesCustom
    {

        private Level level;
        private Player player;

        private SignalGetComponent signal;
        private JumpthruPlatform platform;
        protected Vector2 loc_start;
        protected Vector2 loc_end;
        private string type;
        private float path; //длина проделанного пути от начала уровня
        private float path_dest; //длина пути, на котором остановимся
        private float length;
        private float speed;
        private float delay;
        private float delay_timer;
        private bool is_create_sound;
        private bool is_destroy_portal_on_move;
        private bool is_show_path;
        private bool is_active;
        private bool is_activated_from_start;


        public MovingPlatform_old(EntityData data, Vector2 offset) : base(data, offset)
        {
            loc_start = Position;
            loc_end = Position + new Vector2(data.Int("dx", 0), data.Int("dy", 0));
            length = Vector2.Distance(loc_end, loc_start);
            // The empty default type matches no case, so unless the map sets a type the block
            // never moves.
            type = data.Attr("type", "");
            speed = data.Float("speed", 0f);
            delay = data.Float("delay", 0f);
            // Sounds are off unless the map turns them on.
            is_create_sound = data.Bool("createSound", false);
            is_destroy_portal_on_move = data.Bool("destroyPortalOnMove", false);
            is_show_path = data.Bool("showPath", false);
            is_activated_from_start = data.Bool("active", false);
            signal = new SignalGetComponent(data);

            string texture = data.Attr("texture", "");
            if (texture.StartsWith("platform:"))
            {
                // The text after the prefix names the jump-through texture, and the platform takes
                // this block's width.
                platform = new JumpthruPlatform(Position, (int)Width, texture.After("platform:"));
                // This entity then only steers the jump-through platform.
                Collidable = false;
                Visible = false;
            }
        }
        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;

            // EndPoint waits at the start for Activate; the other modes head for the far end at
            // once.
            switch (type)
            {
                case "Infinite Move":
                    path_dest = length;
                    break;
                case "FromStart":
                    path_dest = length;
                    break;
            }

            if (is_activated_from_start)
            {
                Activate();
            }

            // The jump-through platform joins the level here, because the constructor has no scene
            // to add it to.
            if (platform != null) level.Add(platform);
        }
        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            player = level.Tracker.GetEntity<Player>();
        }

        public void Activate()
        {
            // Toggles on every call; this class has no flag that blocks activation.
            is_active = !is_active;
            switch (type)
            {
                case "EndPoint":
                    path_dest = is_active ? length : 0f;
                    delay_timer = delay;
                    if (is_create_sound)
                    {
                        // Plays one of two sounds at random, whatever the direction.
                        Audio.Play(Calc.Random.Next(0,2) == 0 ? "event:/portal/Door Close" : "event:/portal/Door Open");
                        return;
                    }
                    break;
                case "FromStart":
                    delay_timer = 0f;
                    level.Session.SetFlag("PortalMovingPlatformActivated_D01", true);
                    if (!is_active && path > 320f) //если мы отдалились достаточно далеко - то не зацикливаемся!
                        SetPath(320f);
                    break;
                case "Infinite Move":
                    break;
            }

        }

        public override void Update()
        {
            base.Update();
            // A running delay also pauses the riding statistic below.
            if (delay_timer > 0)
            {
                delay_timer -= Engine.DeltaTime;
                return;
            }

            // Counts one per frame while the player rides the jump-through platform; with no such
            // platform, or with the controller not loaded, nothing is counted.
            if (player != null && platform != null && player.IsRiding(platform) &&
                PortalStatisticController.isLoaded())
            {
                PortalStatisticController.ChallengesAddValue(
                    level.Session, "StandingPlatforms", 1);
            }

            switch (type)
            {
                case "EndPoint":
                    if (isEndOfPath()) return;

                    // Steps toward path_dest and snaps onto it within half a step, so isEndOfPath
                    // can succeed.
                    SetPath(isCloseToEnd() ? path_dest : path + GetPathDel);
                    break;
                case "Infinite Move":
                    if (!is_active) return;

                    if (!isCloseToEnd())
                        SetPath(path + GetPathDel);
                    else
                    {
                        // Waits the delay at each end, then flips the target between 0 and length.
                        SetPath(path_dest);
                        delay_timer = delay;
                        path_dest = path_dest == 0 ? length : 0;
                    }
                    break;
                case "FromStart":
                    if (level.Session.GetFlag("PortalMovingPlatformActivated_D01"))
                    {
                        if (!is_active)
                        {
                            // Returns at four times the speed while deactivated; the subtraction
                            // works because path_dest stays at length.
                            SetPath(path < 4*speed* Engine.DeltaTime ? 0 : path - 4*GetPathDel);
                            // Shrinks path by a tenth without moving; the next SetPath moves the
                            // difference, which speeds up the return.
                            path *= 0.9f;
                            // Snaps to the start, waits, and turns itself back on to go forward
                            // again.
                            if (path <= 4 * speed * Engine.DeltaTime)
                            {
                                SetPath(0);
                                delay_timer = delay; //да, мы стоим на месте при включении
                                is_active = true;
                            }

                            break;
                        }
                        if (isEndOfPath()) break;

                        SetPath(isCloseToEnd() ? path_dest : path + GetPathDel);
                    }
                    break;
            }
        }

        public override void Render()
        {
            if(is_show_path)
            {
                //особым образом нарисовав платформу на первоначальных координатах:
                if(path != 0)
                {
                    // Ghost boxes mark each end the block is not sitting at: path 0 means at the
                    // start, and path equal to length means at the end.
                    Draw.Rect(loc_start, Width, Height, Color.Black*0.24f);
                    Draw.HollowRect(loc_start, Width, Height, Color.White*0.3f);
                }
                if (path != length)
                {
                    Draw.Rect(loc_end, Width, Height, Color.Black*0.24f);
                    Draw.HollowRect(loc_end, Width, Height, Color.White*0.3f);
                }

                // The guide line joins the centers of the two end boxes.
                Draw.Line(loc_start + new Vector2(Width, Height) / 2, loc_end + new Vector2(Width, Height) / 2, Color.White * 0.3f);
            }
            base.Render();
        }
        public virtual void SetPath(float value)
        {
            path = value;

            // Linear interpolation by path/length; for example, path 50 on a length of 200 sits a
            // quarter of the way along.
            Vector2 v = loc_end * path / length + loc_start * (1 - path / length);
            if(platform != null)
            {
                // With a jump-through platform, the hidden block is placed directly and the
                // visible platform is moved by the difference.
                Position = v;
                platform.MoveH(v.X - platform.Position.X);
                platform.MoveV(v.Y - platform.Position.Y);
            }
            else
            {
                MoveH(v.X - Position.X);
                MoveV(v.Y - Position.Y);
            }
        }
        public bool isCloseToEnd(float speed_koef = 1f)
        {
            // True within half a frame's step of the target, scaled by speed_koef.
            return Math.Abs(path_dest - path) < (speed * speed_koef * Engine.DeltaTime / 2);
        }
        public bool isEndOfPath()
        {
            // Exact equality, which holds after the snapping assignments in Update.
            return path == path_dest;
        }
        public void SetSpeed(float speed)
        {
            this.speed = speed;
        }
        /// <summary>
        /// Keeps loc_end, recomputes length from the new start and returns the block to that start.
        /// </summary>
        public void SetNewLocation(Vector2 start)
        {
            loc_start = start;
            length = Vector2.Distance(loc_end, loc_start);

            SetPath(0);
        }
        /// <summary>
        /// Replaces both ends and the speed, then restarts at the new start.
        /// </summary>
        public void SetNewLocation(Vector2 start, Vector2 end, float speed)
        {
            loc_start = start;
            loc_end = end;
            length = Vector2.Distance(loc_end, loc_start);
            this.speed = speed;

            SetPath(0);
        }

        /// <summary>
        /// Signed per-frame step toward path_dest; zero on arrival.
        /// </summary>
        public float GetPathDel => speed * Math.Sign(path_dest - path) * Engine.DeltaTime;
        public bool isDestroyPortalOnMove => is_destroy_portal_on_move;
        public SignalGetComponent GetSignalComponent => signal;
        /// <summary>
        /// True when this block drives a jump-through platform.
        /// </summary>
        public bool isPlatform => platform != null;
    }
}
