/*
 * Moves a wall-tile block along a straight segment, from its placed position to an offset read
 * from the map data, in one of three modes chosen by the type string. Progress is kept as a
 * distance along the segment (path) that chases a target distance (path_dest). Update advances
 * path by speed per second, and SetPath turns it into a position by linear interpolation. Activate
 * toggles is_active and retargets or releases the block, while a countdown in delay_timer freezes
 * all movement as long as it runs. FromStart blocks share a session flag, so activating one of
 * them lets every FromStart block in the level move.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel;
using System;
using System.Xml.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using static Celeste.PlaybackData;
using Celeste.Mod.UI;
using FMOD.Studio;
using static Celeste.LightningRenderer;
using static Celeste.Session;
using static Celeste.Puffer;
using MonoMod.Cil;
using Celeste.Mod.BelveRel.Portaline;
using Celeste.Mod.CollabUtils2;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/MovingPlatform")]
    class MovingPlatform : WallTilesCustom
    {
        protected Level level;
        private Player player;

        private SignalGetComponent signal;
        protected Vector2 loc_start;
        protected Vector2 loc_end;
        private string type;
        protected float path; //длина проделанного пути от начала уровня
        protected float path_dest; //длина пути, на котором остановимся
        /// <summary>
        /// Straight-line distance between the two ends; SetPath divides by it, so path runs from 0
        /// at loc_start to length at loc_end.
        /// </summary>
        protected float length;
        protected float speed;
        private float delay;
        private float delay_timer;
        protected bool is_active;
        /// <summary>
        /// Set only by derived classes; while true, Activate returns without toggling.
        /// </summary>
        protected bool is_activation_blocked;
        protected bool is_create_sound;
        private bool is_destroy_portal_on_move;
        private bool is_show_path;
        private bool is_activated_from_start;

        public MovingPlatform(EntityData data, Vector2 offset) : base(data, offset)
        {
            loc_start = Position;
            loc_end = Position + new Vector2(data.Int("dx", 0), data.Int("dy", 0));
            length = Vector2.Distance(loc_end, loc_start);
            // A type string that matches no case in Added, Activate or Update leaves the block
            // counting down its delay and never moving.
            type = data.Attr("type", "EndPoint");
            speed = data.Float("speed", 0f);
            delay = data.Float("delay", 0f);
            is_create_sound = data.Bool("createSound", true);
            is_destroy_portal_on_move = data.Bool("destroyPortalOnMove", false);
            is_show_path = data.Bool("showPath", false);
            is_activated_from_start = data.Bool("active", false);
            signal = new SignalGetComponent(data);
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
            
            // EndPoint keeps path_dest at 0, so it rests at the start until activated; the other
            // two modes aim for the far end from the outset.
            switch(type)
            {
                case "Infinite Move":
                    path_dest = length;
                    break;
                case "FromStart":
                    path_dest = length;
                    break;
            }

            // Activating after path_dest is set means an EndPoint block starts toward the end and
            // a FromStart block raises the shared flag.
            if (is_activated_from_start)
            {
                Activate();
            }
        }
        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            player = level.Tracker.GetEntity<Player>();
        }

        public virtual void Activate()
        {
            if (is_activation_blocked) return;

            // Every call toggles, so a second activation sends an EndPoint block back toward its
            // start.
            is_active = !is_active;
            switch (type)
            {
                case "EndPoint":
                    path_dest = is_active ? length : 0f;
                    delay_timer = delay;
                    if (is_create_sound)
                    {
                        // Picks one of two door sounds at random, whatever the direction; the
                        // early return only skips the empty end of the method.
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
            // While the delay runs nothing moves, in every mode.
            if (delay_timer > 0)
            {
                delay_timer -= Engine.DeltaTime;
                return;
            }
            switch (type)
            {
                case "EndPoint":
                    if (isEndOfPath()) return;

                    // Steps by one frame of speed and snaps exactly onto path_dest once within
                    // half a step, which lets isEndOfPath's exact comparison succeed. Example:
                    // speed 60 at 60 fps gives steps of 1; at path 9.7 heading for 10 the gap of
                    // 0.3 is under 0.5, so path becomes 10.
                    SetPath(isCloseToEnd() ? path_dest : path + GetPathDel);
                    break;
                case "Infinite Move":
                    if (!is_active) return;

                    // At each end the block waits delay seconds, then the target flips between 0
                    // and length, giving an endless back-and-forth.
                    if (!isCloseToEnd())
                        SetPath(path + GetPathDel);
                    else
                    {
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
                            // A deactivated FromStart block returns at four times its speed;
                            // GetPathDel is positive here because path_dest stays at length, hence
                            // the subtraction.
                            SetPath(path < 4 * speed * Engine.DeltaTime ? 0 : path - 4*GetPathDel);
                            // Shrinks path by a tenth without moving the block; the next SetPath
                            // applies the difference, so the return speeds up as it goes.
                            path *= 0.9f;
                            // Near the start it snaps to 0, waits the delay and turns itself back
                            // on, then heads for the end again.
                            if (path <= 4 * speed* Engine.DeltaTime)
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
                // Offsets both ends by half the block size so the guide line runs through the
                // block's center.
                Draw.Line(loc_start + new Vector2(Width, Height)/2, loc_end + new Vector2(Width, Height)/2, Color.White*0.3f);
            }

            base.Render();
        }
        public virtual void SetPath(float value)
        {
            path = value;

            // Linear interpolation by the fraction path/length; for example, path 30 on a length
            // of 120 puts the block a quarter of the way from loc_start to loc_end.
            Vector2 v = loc_end * path / length + loc_start * (1 - path / length);
            // Moves by the difference from the current position through the base class's MoveH and
            // MoveV rather than assigning Position.
            MoveH(v.X - Position.X);
            MoveV(v.Y - Position.Y);
        }
        public void SetSpeed(float speed)
        {
            this.speed = speed;
        }
        public bool isCloseToEnd(float speed_koef = 1f)
        {
            // True when the remaining distance is under half of one frame's step; speed_koef
            // scales that step.
            return Math.Abs(path_dest - path) < (speed * speed_koef * Engine.DeltaTime / 2);
        }
        public bool isEndOfPath()
        {
            // Exact float equality, which can hold because the movement code assigns path_dest
            // itself once the block is close.
            return path == path_dest;
        }
        public void SetNewLocation(Vector2 start, Vector2 end)
        {
            loc_start = start;
            loc_end = end;
            length = Vector2.Distance(loc_end, loc_start);

            // Resets progress to the new start and moves the block there.
            SetPath(0);
        }

        /// <summary>
        /// Signed per-frame step of speed times frame time, pointing toward path_dest and zero once
        /// path equals it.
        /// </summary>
        public float GetPathDel => speed * Math.Sign(path_dest - path) * Engine.DeltaTime;
        public bool isDestroyPortalOnMove => is_destroy_portal_on_move;
        public SignalGetComponent GetSignalComponent => signal;

    }
}
