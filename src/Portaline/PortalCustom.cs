using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// A blue or red portal on a wall face. Its entity is a 16x8 box lying in front of the face;
    /// the player, holdables and pellet shots that move into it come out of the other portal.
    /// Made only through PortalController.CreatePortal.
    /// </summary>
    class PortalCustom : Entity
    {
        private Level level;
        private Solid solid;
        private Vector2 solid_offset;
        private Vector2 creation_center;
        private DirectionEnum direction;
        private bool is_blue;
        private bool is_active;
        private Dictionary<Entity, float> ignored = new Dictionary<Entity, float>();

        public PortalCustom(Solid solid, Vector2 center, DirectionEnum direction, bool is_blue) : base(center)
        {
            this.solid = solid;
            this.creation_center = center;
            this.direction = direction;
            this.is_blue = is_blue;
            is_active = true;
            Rectangle rect = GetRectangle(center, direction);
            Collider = new Hitbox(rect.Width, rect.Height, rect.X - center.X, rect.Y - center.Y);
            Depth = -10000;
            if (solid != null)
                solid_offset = Position - solid.Position;
        }

        /// <summary>
        /// A portal shot onto a wall is the player's and is counted; a free-standing one (a
        /// PortalGenerator's) is not. Attached cameras next to a new portal fall off.
        /// </summary>
        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
            Audio.Play(is_blue ? SoundController.PORTAL_OPEN_BLUE : SoundController.PORTAL_OPEN_RED, Center);
            if (solid != null)
            {
                BelveRelModule.Instance.Session.PortalsCountRoom++;
                BelveRelModule.Instance.Session.PortalsCountTotal++;
            }
            foreach (Camera camera in level.Entities.FindAll<Camera>())
                camera.CheckCreatedPortal(this);
        }

        public override void Removed(Scene scene)
        {
            is_active = false;
            base.Removed(scene);
        }

        public override void Update()
        {
            base.Update();
            foreach (Entity entity in ignored.Keys.ToList())
            {
                ignored[entity] -= Engine.DeltaTime;
                // Kept while the entity is still in the box, so one that just came out is not taken back.
                if (ignored[entity] <= 0 && !isInside(entity.Center, 2)) ignored.Remove(entity);
            }

            // Rides along with its wall; a moving platform set to destroyPortalOnMove closes it.
            if (solid != null && solid.Position + solid_offset != Position)
            {
                if (solid is MovingPlatform platform && platform.isDestroyPortalOnMove
                    || solid is MovingPlatform_old platform_old && platform_old.isDestroyPortalOnMove)
                {
                    Destroy();
                    return;
                }
                Position = solid.Position + solid_offset;
            }

            Player player = level.Tracker.GetEntity<Player>();
            if (player != null && !player.Dead && isCollideEntity(player, player.Center, player.Speed, 2))
            {
                // Same turn as for holdables: by the difference of the portal angles plus pi, with
                // at least 120 px/s for an upward exit, 4 px out of the exit portal's face.
                PortalCustom other = GetOtherPortal;
                Vector2 direction_new = Calc.AngleToVector(Calc.Angle(player.Speed) + other.GetAngle - GetAngle + (float)Math.PI, 1f);
                float length = player.Speed.Length();
                if (direction_new.Y < 0 && length < 120)
                    length = 120f;
                player.Center = other.Center + Calc.AngleToVector(other.GetAngle, 4f);
                player.Speed = direction_new * length;
                other.IgnoreEntity(player, 0.2f);
                BelveRelModule.Instance.Session.MoveThroughPortalsCurrent++;
                BelveRelModule.Instance.Session.MoveThroughPortalsTotal++;
                CustomLogger.Log("PortalCustom", $"player left the {(other.is_blue ? "blue" : "red")} portal at {(int)other.Center.X},{(int)other.Center.Y}");
            }
        }

        public override void Render()
        {
            Color color = is_blue ? Color.RoyalBlue : Color.OrangeRed;
            Draw.Rect(GetRectangle(), color * 0.4f);
            // The mouth: a 2 px line on the wall face.
            Vector2 v = PortalController.GetVectorFromDirection(direction);
            Vector2 face = Center - v * (PortalController.PORTAL_DEPTH / 2);
            Vector2 half = new Vector2(v.Y, -v.X) * (PortalController.PORTAL_LENGTH / 2);
            Draw.Line(face + half, face - half, color, 2f);
        }

        /// <summary>
        /// Closes the portal; the close sound plays unless is_play_sound is false.
        /// </summary>
        public void Destroy(bool is_play_sound = true)
        {
            if (!is_active) return;
            is_active = false;
            if (is_play_sound)
                Audio.Play(is_blue ? SoundController.PORTAL_CLOSE_BLUE : SoundController.PORTAL_CLOSE_RED, Center);
            RemoveSelf();
        }

        /// <summary>
        /// True when the entity's centre lies in this portal's box (grown by margin px), the entity
        /// is moving into the face, is not ignored, and the other portal is open.
        /// </summary>
        public bool isCollideEntity(Entity entity, Vector2 center, Vector2 speed, int margin)
        {
            if (!is_active || ignored.ContainsKey(entity) || GetOtherPortal == this)
                return false;
            if (Vector2.Dot(speed, PortalController.GetVectorFromDirection(direction)) >= 0)
                return false;
            return isInside(center, margin);
        }

        private bool isInside(Vector2 center, int margin) =>
            center.X >= Left - margin && center.X <= Right + margin && center.Y >= Top - margin && center.Y <= Bottom + margin;

        /// <summary>
        /// The portal will not take this entity for the given time, and after it only once the
        /// entity has left the box, e.g. right after it came out.
        /// </summary>
        public void IgnoreEntity(Entity entity, float seconds)
        {
            ignored[entity] = seconds;
        }

        /// <summary>
        /// The portal's box in world pixels for an entity centre and facing.
        /// </summary>
        public static Rectangle GetRectangle(Vector2 center, DirectionEnum direction)
        {
            bool is_vertical_wall = direction == DirectionEnum.Left || direction == DirectionEnum.Right;
            int w = is_vertical_wall ? PortalController.PORTAL_DEPTH : PortalController.PORTAL_LENGTH;
            int h = is_vertical_wall ? PortalController.PORTAL_LENGTH : PortalController.PORTAL_DEPTH;
            return new Rectangle((int)Math.Round(center.X - w / 2f), (int)Math.Round(center.Y - h / 2f), w, h);
        }

        public Rectangle GetRectangle() => GetRectangle(Center, direction);

        /// <summary>
        /// The other colour's open portal, or this one while it is alone.
        /// </summary>
        public PortalCustom GetOtherPortal => PortalController.GetPortal(!is_blue) ?? this;
        /// <summary>
        /// The outward facing in radians: Right 0, Down pi/2, Left pi, Up -pi/2.
        /// </summary>
        public float GetAngle => Calc.Angle(PortalController.GetVectorFromDirection(direction));
        public DirectionEnum GetDirection => direction;
        public Vector2 GetCreationCenter => creation_center;
        public bool isBlue => is_blue;
        public bool isActive => is_active;
    }
}
