/*
 * Base class for carriable physics objects. Each frame the object is either pinned to an attach
 * point or moved by its velocity, with hits resolved through overridable bounce handlers. Then,
 * while free, it gets gravity, out-of-bounds death and portal transfer; while dead, it fades out.
 * The Holdable component's pickup and release callbacks switch state between Holding and Normal,
 * SetState with Attached records the anchor, and Die moves the object to Dead once. Subclasses
 * supply the sprite, collider, post-portal resync and extra collision responses through the
 * virtual hooks.
 */
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using System;
using System.Linq;
using Celeste.Mod.BelveRel;

namespace Celeste.Mod.BelveRel.Portaline
{
    internal class IHoldable : Actor
    {
        protected Level level;
        protected Vector2 Speed;
        protected Vector2 CenterAttached;
        protected MTexture texture;

        protected HoldableState state;
        protected Holdable holdable;

        protected float alpha;

        protected bool is_collide_pellets;
        protected bool is_collide_buttons;
        protected bool is_check_bounds;

        /// <summary>
        /// Set when the flags string contains "heavy". Heavy objects fall faster and bounce lower.
        /// </summary>
        private bool is_heavy;

        public IHoldable(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            // These virtual calls run before any subclass constructor body, so overrides still see
            // their own fields unassigned.
            texture = CreateTexture(data);
            Collider = CreateCollider();
            SetState(HoldableState.Normal);
            alpha = 1f;
            is_check_bounds = true;
        }

        public IHoldable(Vector2 position, string flags = "") : base(position)
        {
            texture = CreateTexture();
            Collider = CreateCollider();
            SetState(state);
            alpha = 1f;
            is_check_bounds = true;
            is_heavy = flags.Contains("heavy");
        }

        protected virtual MTexture CreateTexture(EntityData data = null)
        {
            return null;
        }
        protected virtual Collider CreateCollider()
        {
            return new Hitbox(8f, 9f, -4f, -9f);
        }
        protected virtual Collider CreateHoldableCollider()
        {
            return CreateCollider();
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
            // Attached objects get no Holdable component, so they cannot be picked up.
            if (state != HoldableState.Attached) CreateHoldable();
        }

        protected virtual void CreateHoldable()
        {
            Add(holdable = new Holdable
            {
                PickupCollider = CreateHoldableCollider(),
                OnPickup = OnPickup,
                OnRelease = OnRelease
            });
        }
        public override void Update()
        {
            base.Update();
            if (state == HoldableState.Attached)
            {
                // Attached objects ignore Speed and stay at the center captured when SetState
                // switched them to Attached.
                Center = CenterAttached;
            }
            else
            {
                MoveH(Speed.X * Engine.DeltaTime, onCollideH);
                MoveV(Speed.Y * Engine.DeltaTime, onCollideV);
            }

            switch (state)
            {
                case HoldableState.Normal:
                    // Adds 320 px/s² of gravity (480 when heavy) until the falling speed exceeds
                    // 960 px/s.
                    if (Speed.Y <= 960f)
                    {
                        Speed.Y += (is_heavy ? 480 : 320) * Engine.DeltaTime;
                    }

                    if (is_check_bounds)
                    {
                        Rectangle bounds = level.Bounds;
                        // The object dies only when its center is below the level's bottom edge
                        // and outside the bounds. Leaving through the sides or top does nothing
                        // here.
                        if (bounds.Bottom <= Center.Y && !level.IsInBounds(Center))
                        {
                            Die();
                        }
                    }

                    PortalCustom portal = level.Entities.FindAll<PortalCustom>().FirstOrDefault((PortalCustom t) => t.isCollideEntity(this, Center, Speed, 2));
                    if (portal != null)
                    {
                        var other = portal.GetOtherPortal;
                        if (other != null && other != portal)
                        {
                            // The exit direction rotates the velocity by the difference between
                            // the two portal angles plus π. With a velocity angle of π/2, an entry
                            // angle of −π/2 and an exit angle of 0, the result is π/2 + 0 + π/2 +
                            // π = 2π, along +X.
                            Vector2 newSpeedDir = Calc.AngleToVector(Calc.Angle(Speed) + other.GetAngle - portal.GetAngle + (float)Math.PI, 1);
                            float newSpeedLength = Speed.Length();
                            // Upward exits are raised to at least 120 px/s; all other exits keep
                            // their speed.
                            if (newSpeedDir.Y < 0 && newSpeedLength < 120)
                            {
                                newSpeedLength = 120f;
                            }
                            // The object is placed 4 px out from the exit's center along its
                            // angle. CheckMoveAfterPortal then lets a subclass resync anything
                            // tied to its position.
                            this.Center = other.Center + Calc.AngleToVector(other.GetAngle, 4f);
                            this.Speed = newSpeedDir * newSpeedLength;

                            CheckMoveAfterPortal();

                            other.IgnoreEntity(this, 0.2f);
                        }
                    }

                    break;
                case HoldableState.Dead:

                    // Alpha drops by DeltaTime/0.4 each frame, so the fade takes about 0.4 s and
                    // emits dust until the entity removes itself.
                    alpha -= Engine.DeltaTime / 0.4f;
                    if (alpha > 0)
                    {
                        level.ParticlesFG.Emit(ParticleTypes.Dust, Center, Color.White * alpha);
                    }
                    else
                    {
                        RemoveSelf();
                    }
                    break;
            }
        }

        protected virtual void CheckMoveAfterPortal()
        {

        }

        public virtual void SetState(HoldableState state)
        {
            this.state = state;
            if (state == HoldableState.Attached) CenterAttached = Center;
        }

        public virtual bool Die()
        {
            // Returns false if the object is already dead, so overrides run their death effects
            // only once.
            if (state == HoldableState.Dead) return false;

            state = HoldableState.Dead;

            // Removing the Holdable and turning off collision keep a dying object from being
            // picked up or hit during its fade.
            if (holdable != null) holdable.RemoveSelf();
            holdable = null;

            Collidable = false;

            return true;
        }

        protected virtual void onCollideH(CollisionData data)
        {
            if (state == HoldableState.Holding || state == HoldableState.Attached || state == HoldableState.Dead)
            {
                return;
            }
            Center -= Speed * Engine.DeltaTime;
            // The horizontal rebound reverses direction and is capped at 75 px/s: 100 becomes −75,
            // while 40 becomes −30.
            if (Math.Abs(Speed.X) >= 75)
            {
                Speed.X = -75 * Math.Sign(Speed.X);
            }
            else
            {
                Speed.X *= -0.75f;
            }

            if (data.Hit is FieldGlass)
            {
                (data.Hit as FieldGlass).onHoldableCollide(this, Speed);
            }
        }
        protected virtual void onCollideV(CollisionData data)
        {
            if (state == HoldableState.Holding || state == HoldableState.Attached || state == HoldableState.Dead)
            {
                return;
            }
            // Each floor or ceiling contact keeps 40% of the horizontal speed. Vertical speeds
            // under 20 px/s stop; larger ones reverse, so 200 becomes −80, or −30 when heavy.
            Speed.X *= 0.4f;
            if (Math.Abs(Speed.Y) < 20)
            {
                Speed.Y = 0;
            }
            else
            {
                Speed.Y *= is_heavy ? -0.15f : -0.40f;
            }

            if (data.Hit is FieldGlass)
            {
                (data.Hit as FieldGlass).onHoldableCollide(this, Speed);
            }
        }

        protected virtual void OnPickup()
        {
            // While it is carried, the Persistent tag keeps the object in the scene across level
            // transitions; release removes the tag.
            this.AddTag(Tags.Persistent);
            Speed = new Vector2(0f, 0f);
            state = HoldableState.Holding;
        }

        protected virtual void OnRelease(Vector2 force)
        {
            // Only the sign of force.X matters: the throw is 90 px/s sideways and 60 px/s up, or
            // straight up when force.X is zero.
            Speed = new Vector2(Math.Sign(force.X) * 90, -60f);
            this.RemoveTag(Tags.Persistent);
            state = HoldableState.Normal;
        }

        public Holdable GetHoldable
        {
            get { return holdable; }
        }
        public Vector2 GetSpeed
        {
            get { return Speed; }
            set { Speed = value; }
        }
        public HoldableState GetState
        {
            get { return state; }
        }
        public bool isCollidePellets
        {
            get { return is_collide_pellets; }
        }
        public bool isCollideButtons
        {
            get { return is_collide_buttons; }
        }
    }
}
