// Stand-in for the game's Player extras the mod calls: its sprite and hair, followers, carrying
// holdables with Grab, player colliders, scripted walks for cutscenes, sprite resets and launches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public partial class Player
    {
        public const float WalkSpeed = 64f;
        public static ParticleType P_Split = new ParticleType();

        public PlayerSprite Sprite;
        public PlayerHair Hair;
        public Leader Leader;
        public Holdable Holding;
        public bool AutoJump;
        public Vector2? OverrideDashDirection;
        private PlayerSpriteMode? nextSpriteMode;
        /// <summary>No dash until this runs out (the mod sets it after a bounce).</summary>
        private float dashCooldownTimer;
        /// <summary>The x a launch would steer towards; only the mod touches it (it clears it by reflection).</summary>
        private float? launchApproachX;

        private void AddGameplayParts(PlayerSpriteMode mode)
        {
            Add(Sprite = new PlayerSprite(mode));
            Add(Hair = new PlayerHair(Sprite));
            Add(Leader = new Leader(new Vector2(0, -8)));
        }

        /// <summary>Each frame: sprite reset, carrying, then the player colliders it overlaps.</summary>
        private void UpdateGameplayParts()
        {
            dashCooldownTimer = Math.Max(0, dashCooldownTimer - Engine.DeltaTime);
            if (nextSpriteMode.HasValue) { ResetSprite(nextSpriteMode.Value); nextSpriteMode = null; }
            if (AutoJump && OnGround()) AutoJump = false;
            UpdateHolding();
            foreach (PlayerCollider pc in Scene.Tracker.GetComponentsOf<PlayerCollider>().ToList())
            {
                if (Dead || Scene == null) break;
                if (pc.Entity != null && pc.Entity != this) pc.Check(this);
            }
        }

        /// <summary>Holding Grab picks up a holdable in reach; it is carried above the head while Grab is held and thrown when let go.</summary>
        private void UpdateHolding()
        {
            if (Holding != null)
            {
                Entity held = Holding.Entity;
                if (held == null || held.Scene == null) Holding = null;
                else if (!Input.Grab.Check || !InControl) Holding.Release(new Vector2((int)Facing, 0));
                else held.Position += new Vector2(CenterX, Top) - held.BottomCenter;
            }
            else if (Input.Grab.Check && InControl)
            {
                foreach (Holdable h in Scene.Tracker.GetComponentsOf<Holdable>().ToList())
                    if (h.Entity != null && h.Check(this) && h.Pickup(this)) { Holding = h; break; }
            }
        }

        public void ResetSprite(PlayerSpriteMode mode)
        {
            Remove(Sprite);
            Add(Sprite = new PlayerSprite(mode));
            Hair.Sprite = Sprite;
        }

        public void ResetSpriteNextFrame(PlayerSpriteMode mode) => nextSpriteMode = mode;

        /// <summary>In the dummy state, walks to x (stopping at a wall unless told to keep on).</summary>
        public IEnumerator DummyWalkTo(float x, bool walkBackwards = false, float speedMultiplier = 1f, bool keepWalkingIntoWalls = false) =>
            DummyMoveTo(x, WalkSpeed * speedMultiplier, walkBackwards, keepWalkingIntoWalls);

        public IEnumerator DummyRunTo(float x, bool fastAnimation = false) => DummyMoveTo(x, MaxRun, false, false);

        private IEnumerator DummyMoveTo(float x, float speed, bool backwards, bool intoWalls)
        {
            StateMachine.State = StDummy;
            DummyMoving = true;
            while (Math.Abs(x - X) > speed * Engine.DeltaTime)
            {
                int dir = Math.Sign(x - X);
                Facing = (Facings)(backwards ? -dir : dir);
                if (!intoWalls && CollideCheck<Solid>(Position + Vector2.UnitX * dir)) break;
                Speed.X = dir * speed;
                yield return null;
            }
            if (Math.Abs(x - X) <= speed * Engine.DeltaTime) MoveToX(x);
            Speed.X = 0;
            DummyMoving = false;
        }

        /// <summary>Thrown away from an explosion at <paramref name="from"/>, dash refilled; returns the direction.</summary>
        public Vector2 ExplodeLaunch(Vector2 from, bool snapUp = true, bool sidesOnly = false)
        {
            Vector2 dir = Center - from;
            dir = dir == Vector2.Zero ? -Vector2.UnitY : Vector2.Normalize(dir);
            if (sidesOnly) dir = new Vector2(dir.X >= 0 ? 1 : -1, 0);
            else if (snapUp && dir.Y > -0.5f && Math.Abs(dir.X) < 0.5f) dir = -Vector2.UnitY;
            if (StateMachine.State == StDash) StateMachine.State = StNormal;
            Speed = dir * DashSpeed;
            RefillDash();
            RefillStamina();
            return dir;
        }
    }

    /// <summary>The player's sprite: the "player" (or, for Badeline's looks, "badeline") animations of the sprite bank.</summary>
    public class PlayerSprite : Sprite
    {
        public PlayerSpriteMode Mode { get; private set; }

        public PlayerSprite(PlayerSpriteMode mode) : base(null, "")
        {
            Mode = mode;
            string id = mode == PlayerSpriteMode.Badeline || mode == PlayerSpriteMode.MadelineAsBadeline ? "badeline" : "player";
            if (GFX.SpriteBank.Has(id)) Animations = GFX.SpriteBank.Create(id).Animations;
        }
    }

    /// <summary>The player's hair: a chain of nodes trailing from the head.</summary>
    public class PlayerHair : Component
    {
        private const float Spacing = 3f;
        public PlayerSprite Sprite;
        public List<Vector2> Nodes = new List<Vector2>();
        public Color Color = Color.White;

        public PlayerHair(PlayerSprite sprite) : base(true, true)
        {
            Sprite = sprite;
            for (int i = 0; i < 5; i++) Nodes.Add(Vector2.Zero);
        }

        public override void Added(Entity entity)
        {
            base.Added(entity);
            for (int i = 0; i < Nodes.Count; i++) Nodes[i] = entity.Position + new Vector2(0, -9 + i * Spacing);
        }

        public override void Update()
        {
            Nodes[0] = Entity.Position + new Vector2(0, -9);
            for (int i = 1; i < Nodes.Count; i++)
            {
                Vector2 d = Nodes[i] - Nodes[i - 1];
                if (d.Length() > Spacing) Nodes[i] = Nodes[i - 1] + Vector2.Normalize(d) * Spacing;
            }
        }
    }
}
