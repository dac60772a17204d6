// Stand-in for the game's gameplay components: player and holdable colliders, holdables carried by the
// player, talk prompts, leaders and followers, and time-rate modifiers.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    /// <summary>Calls OnCollide while the player overlaps its collider (the entity's if none); the Player checks these each frame.</summary>
    [Tracked]
    public class PlayerCollider : Component
    {
        public Action<Player> OnCollide;
        public Collider Collider;
        public Collider FeatherCollider;

        public PlayerCollider(Action<Player> onCollide, Collider collider = null, Collider featherCollider = null) : base(false, false)
        {
            OnCollide = onCollide;
            Collider = collider;
            FeatherCollider = featherCollider;
        }

        public override void Added(Entity entity)
        {
            base.Added(entity);
            Collider?.Added(entity);
            FeatherCollider?.Added(entity);
        }

        public bool Check(Player player)
        {
            Collider c = Collider ?? Entity?.Collider;
            if (c == null || player.Collider == null || Entity == null || !Entity.Collidable) return false;
            Collider?.Added(Entity);
            if (!c.Collide(player.Collider)) return false;
            OnCollide?.Invoke(player);
            return true;
        }
    }

    /// <summary>Calls OnCollide while a holdable's entity overlaps its collider; each Holdable checks these each frame.</summary>
    [Tracked]
    public class HoldableCollider : Component
    {
        public Action<Holdable> OnCollide;
        public Collider Collider;

        public HoldableCollider(Action<Holdable> onCollide, Collider collider = null) : base(false, false)
        {
            OnCollide = onCollide;
            Collider = collider;
        }

        public override void Added(Entity entity)
        {
            base.Added(entity);
            Collider?.Added(entity);
        }

        public bool Check(Holdable holdable)
        {
            Collider c = Collider ?? Entity?.Collider;
            Collider other = holdable.Entity?.Collider;
            if (c == null || other == null || Entity == null || !Entity.Collidable) return false;
            Collider?.Added(Entity);
            return c.Collide(other);
        }
    }

    /// <summary>Something the player picks up with Grab, carries above the head and throws on letting go.</summary>
    [Tracked]
    public class Holdable : Component
    {
        public Collider PickupCollider;
        public Action OnPickup;
        public Action<Vector2> OnRelease;
        public Player Holder { get; private set; }
        public bool IsHeld => Holder != null;

        public Holdable() : base(true, false) { }

        public override void Added(Entity entity)
        {
            base.Added(entity);
            PickupCollider?.Added(entity);
        }

        /// <summary>True when the player is close enough to pick it up.</summary>
        public bool Check(Player player)
        {
            Collider c = PickupCollider ?? Entity?.Collider;
            if (c == null || player.Collider == null || IsHeld) return false;
            PickupCollider?.Added(Entity);
            return c.Collide(player.Collider);
        }

        public bool Pickup(Player player)
        {
            if (IsHeld) return false;
            Holder = player;
            OnPickup?.Invoke();
            return true;
        }

        public void Release(Vector2 force)
        {
            if (!IsHeld) return;
            Player holder = Holder;
            Holder = null;
            if (holder.Holding == this) holder.Holding = null;
            OnRelease?.Invoke(force);
        }

        public override void Removed(Entity entity)
        {
            if (Holder != null && Holder.Holding == this) Holder.Holding = null;
            Holder = null;
            base.Removed(entity);
        }

        public override void Update()
        {
            base.Update();
            if (Scene == null) return;
            foreach (HoldableCollider hc in Scene.Tracker.GetComponentsOf<HoldableCollider>().ToList())
                if (hc.Entity != Entity && hc.Check(this)) hc.OnCollide?.Invoke(this);
        }
    }

    /// <summary>A talk prompt: while the player stands on the ground inside Bounds it is highlighted, and Talk calls OnTalk.</summary>
    [Tracked]
    public class TalkComponent : Component
    {
        public Rectangle Bounds;
        public Vector2 DrawAt;
        public Action<Player> OnTalk;
        public bool Enabled = true;
        public bool PlayerOver { get; private set; }

        public TalkComponent(Rectangle bounds, Vector2 drawAt, Action<Player> onTalk) : base(true, false)
        {
            Bounds = bounds;
            DrawAt = drawAt;
            OnTalk = onTalk;
        }

        public override void Update()
        {
            Player player = Scene?.Tracker.GetEntity<Player>();
            Rectangle area = new Rectangle((int)Entity.X + Bounds.X, (int)Entity.Y + Bounds.Y, Bounds.Width, Bounds.Height);
            PlayerOver = Enabled && player != null && !player.Dead && player.InControl && player.OnGround() && player.CollideRect(area);
            if (PlayerOver && Input.Talk.Pressed)
            {
                Input.Talk.ConsumePress();
                OnTalk?.Invoke(player);
            }
        }
    }

    /// <summary>The player's train of followers (strawberries, keys): each follower trails the one before.</summary>
    public class Leader : Component
    {
        private const int Spacing = 10;
        private static readonly List<Follower> stored = new List<Follower>();
        public List<Follower> Followers = new List<Follower>();
        public List<Vector2> PastPoints = new List<Vector2>();
        public Vector2 Position;

        public Leader() : base(true, false) { }
        public Leader(Vector2 position) : base(true, false) { Position = position; }

        public void GainFollower(Follower follower)
        {
            if (follower.Leader == this) return;
            follower.Leader?.LoseFollower(follower);
            Followers.Add(follower);
            follower.Leader = this;
            if (follower.PersistentFollow) follower.Entity?.AddTag(Tags.Persistent);
            follower.OnGainLeader?.Invoke();
        }

        public void LoseFollower(Follower follower)
        {
            if (!Followers.Remove(follower)) return;
            follower.Leader = null;
            if (follower.PersistentFollow) follower.Entity?.RemoveTag(Tags.Persistent);
            follower.OnLoseLeader?.Invoke();
        }

        public void LoseFollowers()
        {
            foreach (Follower f in Followers.ToList()) LoseFollower(f);
        }

        public bool HasFollower<T>() => Followers.Any(f => f.Entity is T);

        /// <summary>Takes the followers off a leader that is about to go, keeping them for RestoreStrawberries.</summary>
        public static void StoreStrawberries(Leader leader)
        {
            if (leader == null) return;
            foreach (Follower f in leader.Followers.ToList())
            {
                leader.Followers.Remove(f);
                f.Leader = null;
                f.Entity?.AddTag(Tags.Persistent);
                stored.Add(f);
            }
        }

        /// <summary>Gives the stored followers to a leader in the scene; one already removed leaves them stored.</summary>
        public static void RestoreStrawberries(Leader leader)
        {
            if (leader?.Entity?.Scene == null) return;
            foreach (Follower f in stored) { leader.Followers.Add(f); f.Leader = leader; }
            stored.Clear();
        }

        public override void Update()
        {
            Vector2 at = Entity.Position + Position;
            if (PastPoints.Count == 0 || PastPoints[0] != at) PastPoints.Insert(0, at);
            int keep = (Followers.Count + 1) * Spacing;
            if (PastPoints.Count > keep) PastPoints.RemoveRange(keep, PastPoints.Count - keep);
            for (int i = 0; i < Followers.Count; i++)
            {
                Entity e = Followers[i].Entity;
                if (e != null) e.Position = PastPoints[Math.Min(PastPoints.Count - 1, (i + 1) * Spacing - 1)];
            }
        }
    }

    /// <summary>Follows a Leader once it has one; a persistent follower goes with the leader from room to room.</summary>
    public class Follower : Component
    {
        public EntityID ParentEntityID;
        public Leader Leader;
        public Action OnGainLeader;
        public Action OnLoseLeader;
        public bool PersistentFollow = true;

        public Follower(Action onGainLeader = null, Action onLoseLeader = null) : base(true, false)
        {
            OnGainLeader = onGainLeader;
            OnLoseLeader = onLoseLeader;
        }

        public Follower(EntityID entityID, Action onGainLeader = null, Action onLoseLeader = null) : this(onGainLeader, onLoseLeader)
        {
            ParentEntityID = entityID;
        }

        public bool HasLeader => Leader != null;
        public int FollowIndex => Leader?.Followers.IndexOf(this) ?? -1;

        public override void Removed(Entity entity)
        {
            Leader?.LoseFollower(this);
            base.Removed(entity);
        }
    }

    /// <summary>While enabled, multiplies the game's time rate by Multiplier (the Level applies it each frame).</summary>
    [Tracked]
    public class TimeRateModifier : Component
    {
        public float Multiplier;
        public bool Enabled;

        public TimeRateModifier(float multiplier, bool enabled = true) : base(false, false)
        {
            Multiplier = multiplier;
            Enabled = enabled;
        }
    }
}
