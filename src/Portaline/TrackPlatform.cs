/*
 * Moves a platform along a straight line from its placed position to a dx, dy offset. path is the
 * distance travelled from the start, from 0 to length, and SetPath turns it into a position. Each
 * type's Activate picks or flips the target path_dest, and Update steps toward it at speed pixels
 * per second, snapping once within half a step. A delay timer pauses movement after certain
 * events, and an optional separate Solid follows the platform when it is not jumpthru.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.BelveRel.Portaline
{
    // Это платформа, которая перемещается по прямой линии
    // Если type FromStart, то она активируется сигналом
    // Если EndPoint, стартует с начальной точки и каждый раз при срабатывании сигнала двигается в одну из точек: старт или конец
    // Если Infinite Move, то двигается от старта в конец и обратно всегда
    [CustomEntity("Portal/TrackPlatform")]
    internal class TrackPlatform: JumpthruPlatform
    {
        protected Level level;
        protected Player player;
        protected SignalGetComponent signal;

        protected MTexture[] mass_textures;

        protected TrackPlatformSolid solid;

        protected Vector2 loc_start;
        protected Vector2 loc_end;

        protected string type;
        protected float path;
        protected float path_dest;
        protected float length;
        protected float speed;
        protected float delay;
        protected float delay_timer;
        protected bool is_create_sound;
        protected bool is_show_path;

        protected bool is_active;
        protected bool is_activated_from_start = false;

        public TrackPlatform(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Attr("texture", ""), -1)
        {
            loc_start = Position;
            loc_end = Position + new Vector2(data.Int("dx", 0), data.Int("dy", 0));

            length = Vector2.Distance(loc_end, loc_start);

            type = data.Attr("type", "");
            speed = data.Float("speed", 0);
            delay = data.Float("delay", 0);
            is_create_sound = data.Bool("createSound");
            is_show_path = data.Bool("showPath");
            is_activated_from_start = data.Bool("active", false);

            signal = new SignalGetComponent(data);

            // The texture is a 24 px wide strip cut into a left cap, a middle tile and a right
            // cap, 8 by 8 each.
            MTexture mtexture = GFX.Game[data.Attr("texture", "")];
            mass_textures = new MTexture[3];
            mass_textures[0] = mtexture.GetSubtexture(0, 0, 8, 8);
            mass_textures[1] = mtexture.GetSubtexture(8, 0, 8, 8);
            mass_textures[2] = mtexture.GetSubtexture(16, 0, 8, 8);

            if (!data.Bool("jumpthru", true))
                solid = new TrackPlatformSolid(Position, (int)Width);
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;

            // Infinite Move and FromStart head for the end first; EndPoint keeps 0 until Activate
            // sets its target.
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
                Activate();

            if (solid != null)
                level.Add(solid);
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            player = level.Tracker.GetEntity<Player>();
        }

        public void Activate()
        {
            // The toggle happens for every type, even when the default branch returns with no
            // other effect.
            is_active = !is_active;

            switch (type)
            {
                case "EndPoint":
                    path_dest = is_active ? length : 0;
                    delay_timer = delay;
                    
                    if (is_create_sound)
                    {
                        Audio.Play(Calc.Random.Next(0,2)==0 ? "event:/portal/Door Close" : "event:/portal/Door Open");
                    }
                    break;
                case "Infinite Move":
                    break;
                case "FromStart":
                    delay_timer = 0;

                    // This flag is shared by the whole session, so once any FromStart platform is
                    // activated, every FromStart platform starts moving in Update.
                    level.Session.SetFlag("PortalMovingPlatformActivated_D01");

                    // Turning off far along the track snaps the platform back to 320 px before the
                    // return run.
                    if (!is_active && path > 320)
                        SetPath(320);
                    break;
                default:
                    return;
            }
        }

        public override void Update()
        {
            base.Update();

            if(delay_timer > 0)
            {
                delay_timer -= Engine.DeltaTime;
                return;
            }

            // Adds one per frame while the player rides, so the count grows with the time spent on
            // the platform.
            if (player != null && player.IsRiding(this) && PortalStatisticController.isLoaded())
                PortalStatisticController.ChallengesAddValue(level.Session, "StandingPlatforms", 1);

            switch (type)
            {
                case "EndPoint":
                    // Steps toward the target and lands exactly on it when close, so that
                    // isEndOfPath's equality test can succeed. At speed 60 and 60 fps the steps
                    // are 1 px, and the snap happens when less than 0.5 px away.
                    if (!isEndOfPath())
                        SetPath(isCloseToEnd() ? path_dest : path + GetPathDel);
                    break;
                case "Infinite Move":
                    if (is_active)
                    {
                        if (!isCloseToEnd())
                            SetPath(path + GetPathDel);
                        else
                        {
                            SetPath(path_dest);
                            delay_timer = delay;
                            // At either end it waits delay seconds and then heads for the opposite
                            // end.
                            path_dest = path_dest == 0 ? length : 0f;
                        }
                    }
                    break;
                case "FromStart":
                    if (level.Session.GetFlag("PortalMovingPlatformActivated_D01"))
                    {
                        if (!is_active)
                        {
                            // While off, it returns at four times speed, and scaling path by 0.9
                            // afterwards shortens the remaining distance each frame, so the return
                            // speeds up; the position catches up on the next SetPath. Near 0 it
                            // snaps there, waits delay and switches itself back on to travel to
                            // the end again.
                            SetPath(path < 4f * speed * Engine.DeltaTime ? 0 : path - 4 * GetPathDel);
                            path *= 0.9f;
                            if (path <= 4f * speed * Engine.DeltaTime)
                            {
                                SetPath(0);
                                delay_timer = delay;
                                is_active = true;
                            }
                        }
                        else
                        {
                            if (!isEndOfPath())
                                SetPath(isCloseToEnd() ? path_dest : path + GetPathDel);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        public override void Render()
        {
            if(is_show_path)
            {
                // Ghost outlines mark whichever end the platform is not sitting at, joined by a
                // line between the two centers.
                if(path != 0)
                {
                    Draw.Rect(loc_start, Width, Height, Color.Black * 0.24f);
                    Draw.HollowRect(loc_start, Width, Height, Color.White * 0.3f);
                }
                if (path != length)
                {
                    Draw.Rect(loc_end, Width, Height, Color.Black * 0.24f);
                    Draw.HollowRect(loc_end, Width, Height, Color.White * 0.3f);
                }

                Draw.Line(loc_start + new Vector2(Width, Height)/2,
                    loc_end + new Vector2(Width, Height) / 2,
                    Color.White * 0.3f);
            }

            //Рисуем 3 куска платформы
            mass_textures[0].Draw(Position);
            mass_textures[2].Draw(Position + new Vector2(Width - 8, 0));
            // Middle tiles fill the space between the caps, e.g. width 32 draws caps at 0 and 24
            // and tiles at 8 and 16. base.Render is not called, so only these pieces are drawn.
            for(int i = 1; i < Width/8 - 1; i++)
            {
                mass_textures[1].Draw(Position + new Vector2(8 * i, 0));
            }
        }

        /// <summary>
        /// Interpolates between start and end by path / length and moves with MoveH and MoveV,
        /// which carry riders, rather than setting Position. The solid is simply placed at the same
        /// point.
        /// </summary>
        public virtual void SetPath(float value)
        {
            path = value;
            Vector2 point = loc_end * path / length + loc_start * (1 - (path / length));
            MoveH(point.X - Position.X);
            MoveV(point.Y - Position.Y);

            if(solid != null)
                solid.Position = point;
        }

        public bool isCloseToEnd(float speed_koef = 1)
        {
            // True when the target is less than half a frame's step away, with speed_koef scaling
            // the step.
            return Math.Abs(path_dest - path) < speed * speed_koef * Engine.DeltaTime / 2;
        }

        public bool isEndOfPath()
        {
            return path == path_dest;
        }

        public void SetSpeed(float speed)
        {
            this.speed = speed;
        }

        /// <summary>
        /// Keeps the end and recomputes length. If the platform was heading away from the start, it
        /// retargets to the new length, e.g. from 100 to 80, and then snaps to the new start.
        /// </summary>
        public void SetNewLocation(Vector2 start)
        {
            loc_start = start;
            length = Vector2.Distance(loc_end, loc_start);
            if (path_dest != 0)
                path_dest = length;
            SetPath(0);
        }

        public void SetNewLocation(Vector2 start, Vector2 end, float speed)
        {
            loc_start = start;
            loc_end = end;
            length = Vector2.Distance(loc_end, loc_start);
            this.speed = speed;
            SetPath(0);
        }

        public float GetPathDel
        {
            // Signed step for this frame: positive toward the end, negative toward the start, zero
            // at the target.
            get => speed * Math.Sign(path_dest - path) * Engine.DeltaTime;
        }
        public SignalGetComponent GetSignalComponent => signal;
    }
}
