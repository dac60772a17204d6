/*
 * Builds chains of hidden platforms that extend one after another. Each platform in a group
 * carries a step number, and at Awake it adopts as parent the nearest platform of the same group
 * with the previous step that lies in its direction. A platform starts offset toward its parent by
 * distance and, when activated, becomes visible and collidable and slides to its placed position,
 * and it cannot be activated a second time. On reaching its end, SetPath activates every child, so
 * the chain unfolds one step at a time from the root.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel;
using System;
using System.Collections.Generic;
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
    [CustomEntity("Portal/MovingPlatformTree")]
    class MovingPlatformTree : MovingPlatform
    {
        private MovingPlatformTree parent;
        private MTexture textureLine;
        private Vector2 direction;
        private string group;
        private int step;
        private float distance; //distance between platforms
        public MovingPlatformTree(EntityData data, Vector2 offset) : base(data, offset)
        {
            group = data.Attr("group", "");
            step = data.Int("step", 0);
            direction = PortalController.GetVectorFromDirection(data.Attr("direction", ""));
            distance = data.Float("distance", 0f);

            // The line texture name combines the colorLine attribute with H or V, depending on the
            // axis of direction.
            textureLine = GFX.Game["decals/CC/Evidence02/line"+data.Attr("colorLine", "") + (direction.X != 0 ? "H" : "V")];
        }
        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            // Stays invisible and non-solid until Activate or ActivateImmediately.
            Visible = false;
            Collidable = false;

            Player player = (scene as Level).Tracker.GetEntity<Player>();
            // Keeps the platform at least one depth behind the player.
            if (player != null && Depth < player.Depth + 1)
                Depth = player.Depth + 1;

            if (step > 0)
            {
                // Candidate parents are in the same group and exactly one step lower.
                List< MovingPlatformTree > maybe_parents = level.Entities.FindAll<MovingPlatformTree>().FindAll(t => t.group == group && t.step == step - 1);
                foreach (var platform in maybe_parents)
                {
                    Vector2 del = platform.Center - Center;
                    // Skips candidates that are not on the side direction points to; the parent
                    // must lie that way from this platform's center.
                    if (direction.X > 0 && del.X <= 0f) continue;
                    if (direction.X < 0 && del.X >= 0f) continue;
                    if (direction.Y > 0 && del.Y <= 0f) continue;
                    if (direction.Y < 0 && del.Y >= 0f) continue;

                    if (parent == null)
                        parent = platform;
                    else
                    {
                        Vector2 del2 = parent.Center - Center;
                        // Among valid candidates, keeps the one nearest along the direction's
                        // axis; on a tie the later candidate wins.
                        if((direction.X != 0 &&  Math.Abs(del.X) <= Math.Abs(del2.X))
                            ||(direction.Y != 0 && Math.Abs(del.Y) <= Math.Abs(del2.Y)))
                            parent = platform;
                    }
                }
            }
            if (parent != null)
                GetSignalComponent.Clear();
            if (distance == 0f && parent != null)
                distance = direction.X != 0 ? Math.Abs(parent.loc_end.X - Position.X) : Math.Abs(parent.loc_end.Y - Position.Y);
            if (speed == 0f && parent != null)
                speed = parent.speed;
            // The start is pushed toward the parent by distance and the end is the placed
            // position, so activation slides the platform outward; SetPath(0) inside places it at
            // that start.
            SetNewLocation(Position + distance*direction, Position);
        }

        public override void Activate()
        {
            base.Activate();
            Visible = true;
            Collidable = true;
            // Blocks every later toggle, so the base Activate runs once and the platform never
            // retracts.
            is_activation_blocked = true;
        }

        /// <summary>
        /// Jumps straight to the extended state without sound. It assigns Position and path
        /// directly instead of calling SetPath, so children are not activated from here.
        /// </summary>
        public void ActivateImmediately()
        {
            if (is_activation_blocked) return;

            is_create_sound = false;
            is_activation_blocked = true;
            is_active = true;
            Visible = true;
            Collidable = true;
            path_dest = length;
            path = length;
            Position = loc_end;
            
        }

        public override void SetPath(float value)
        {
            base.SetPath(value);
            // Reaching the end once activated cascades activation to every direct child, one step
            // at a time.
            if (is_active && isEndOfPath())
            {
                // Scans every tree platform in the level for those whose parent is this one; a
                // child that is already activated does not toggle again.
                List<MovingPlatformTree> maybe_childs = level.Entities.FindAll<MovingPlatformTree>().FindAll(t => t.group == group && t.parent == this);
                foreach (var platform in maybe_childs)
                {
                    platform.Activate();
                }
            }
        }

        public override void Render()
        {
            base.Render();

            if(is_active)
            {
                // Line scale is how far the platform has traveled beyond its own width, in texture
                // widths; for example, path 48, Width 16 and texture width 8 give a scale of 4.
                float del = ((path - Width) / textureLine.Width);
                if (del > 0)
                    textureLine.Draw(Position + new Vector2(
                        direction.X > 0 ? 16f : direction.X < 0 ? Width-path : 0,
                        direction.Y > 0 ? 16f : direction.Y < 0 ? Width-path : 0),
                        Vector2.Zero, Color.White, new Vector2(direction.X == 0f ? 1f : del, direction.Y == 0f ? 1f :del));
            }

            // Marks a non-root platform that found no parent.
            if(step > 0 && parent == null)
            {
                ActiveFont.Draw("adopted!", Position, Vector2.Zero, new Vector2(0.24f), Color.Red);
            }

        }


        /// <summary>
        /// Follows parent links up to the root and reports the root's active state.
        /// </summary>
        private bool isTreeActivated()
        {
            if (parent == null) return is_active;
            return parent.isTreeActivated();
        }
        public string GetGroup => group;
    }
}
