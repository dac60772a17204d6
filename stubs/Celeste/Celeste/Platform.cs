// Stand-in for the game's platforms, solids, jump-throughs and actors: whole-pixel movement that stops
// at solids, solids that carry their riders and push actors.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public struct CollisionData
    {
        public Vector2 Direction;
        public Vector2 Moved;
        public Vector2 TargetPosition;
        public Platform Hit;
        public Solid Pusher;
    }

    public delegate void Collision(CollisionData data);
    public delegate DashCollisionResults DashCollision(Player player, Vector2 direction);

    public enum DashCollisionResults { NormalCollision, NormalOverride, Bounce, Rebound, Ignore }

    [Tracked(true)]
    public abstract class Platform : Entity
    {
        public Vector2 LiftSpeed;
        public bool Safe;
        public bool BlockWaterfalls = true;
        public int SurfaceSoundIndex = 8;
        public DashCollision OnDashCollide;
        public Action<Vector2> OnCollide;
        protected Vector2 movementCounter;

        public Platform(Vector2 position, bool safe) : base(position) { Safe = safe; }

        public new Vector2 ExactPosition => Position + movementCounter;

        /// <summary>
        /// Unlike the game's Platform.MoveH, which also sets LiftSpeed.X to the move divided by the
        /// frame's delta time, this stub leaves LiftSpeed unchanged; only the two-argument
        /// overloads set it here.
        /// </summary>
        public void MoveH(float moveH)
        {
            movementCounter.X += moveH;
            int move = (int)Math.Round(movementCounter.X);
            if (move != 0) { movementCounter.X -= move; MoveHExact(move); }
        }

        public void MoveV(float moveV)
        {
            movementCounter.Y += moveV;
            int move = (int)Math.Round(movementCounter.Y);
            if (move != 0) { movementCounter.Y -= move; MoveVExact(move); }
        }

        public void MoveH(float moveH, float liftSpeedH) { LiftSpeed.X = liftSpeedH; MoveH(moveH); }
        public void MoveV(float moveV, float liftSpeedV) { LiftSpeed.Y = liftSpeedV; MoveV(moveV); }
        public void MoveTo(Vector2 position) { MoveH(position.X - ExactPosition.X); MoveV(position.Y - ExactPosition.Y); }
        public void MoveTo(Vector2 position, Vector2 liftSpeed) { LiftSpeed = liftSpeed; MoveTo(position); }
        public void MoveToX(float x) => MoveH(x - ExactPosition.X);
        public void MoveToY(float y) => MoveV(y - ExactPosition.Y);
        public void MoveToX(float x, float liftSpeedX) => MoveH(x - ExactPosition.X, liftSpeedX);
        public void MoveToY(float y, float liftSpeedY) => MoveV(y - ExactPosition.Y, liftSpeedY);
        public void ZeroRemainderX() => movementCounter.X = 0;
        public void ZeroRemainderY() => movementCounter.Y = 0;
        public void MoveToNaive(Vector2 position) { Position = position; movementCounter = Vector2.Zero; }

        public abstract void MoveHExact(int move);
        public abstract void MoveVExact(int move);

        public virtual void OnStaticMoverTrigger(StaticMover sm) { }
        public virtual void OnShake(Vector2 amount) { }
        /// <summary>
        /// Empty here, while in the game StartShaking shakes the platform for the given time,
        /// passing the offsets to OnShake, and StopShaking ends the shake.
        /// </summary>
        public void StartShaking(float time = 0f) { }
        public void StopShaking() { }
        public virtual void Added_Platform(Scene scene) { }

        /// <summary>
        /// These do nothing in this stub; the game's versions call OnDestroy, OnDisable or OnEnable
        /// on each StaticMover attached to the platform.
        /// </summary>
        public void DestroyStaticMovers() { }
        public void DisableStaticMovers() { }
        public void EnableStaticMovers() { }
    }

    [Tracked(true)]
    public class Solid : Platform
    {
        public Vector2 Speed;
        public bool AllowStaticMovers = true;
        public bool EnableAssistModeChecks = true;
        public bool DisableLightsInside = true;
        public bool StopPlayerRunIntoAnimation = true;
        public bool SquishEvenInAssistMode;

        public Solid(Vector2 position, float width, float height, bool safe) : base(position, safe)
        {
            Collider = new Hitbox(width, height);
        }

        public override void Update()
        {
            base.Update();
            MoveH(Speed.X * Engine.DeltaTime);
            MoveV(Speed.Y * Engine.DeltaTime);
        }

        private List<Actor> Riders() => Scene == null ? new List<Actor>() : Scene.Tracker.GetEntitiesOf<Actor>().Where(a => a.IsRiding(this)).ToList();

        public override void MoveHExact(int move) => MoveExact(move, true);
        public override void MoveVExact(int move) => MoveExact(move, false);

        /// <summary>Moves along one axis: actors it now overlaps are pushed out (squished when blocked), riders carried.</summary>
        private void MoveExact(int move, bool horizontal)
        {
            // The game's solids also carry their attached StaticMovers with every move; this stub
            // moves only the solid and the actors it pushes or carries.
            List<Actor> riders = Riders();
            if (horizontal) X += move; else Y += move;
            if (!Collidable) return;
            Collidable = false;
            foreach (Actor a in Scene?.Tracker.GetEntitiesOf<Actor>().ToList() ?? new List<Actor>())
            {
                if (!a.AllowPushing) continue;
                Collidable = true;
                bool overlap = a.Collidable && CollideCheck(a);
                Collidable = false;
                if (overlap && horizontal)
                    a.MoveHExact(move > 0 ? (int)(Right - a.Left) : (int)(Left - a.Right), a.SquishCallback, this);
                else if (overlap)
                    a.MoveVExact(move > 0 ? (int)(Bottom - a.Top) : (int)(Top - a.Bottom), a.SquishCallback, this);
                else if (riders.Contains(a) && horizontal)
                    a.MoveHExact(move, null, null);
                else if (riders.Contains(a))
                    a.MoveVExact(move, null, null);
            }
            Collidable = true;
        }

        public Player GetPlayerRider() => Scene?.Tracker.GetEntitiesOf<Player>().FirstOrDefault(p => p.IsRiding(this));
        public Player GetPlayerOnTop() => Scene?.Tracker.GetEntitiesOf<Player>().FirstOrDefault(p => p.CollideCheck(this, p.Position + Vector2.UnitY));
        public bool HasPlayerRider() => GetPlayerRider() != null;
        public bool HasPlayerOnTop() => GetPlayerOnTop() != null;
        public bool HasRider() => Riders().Count > 0;
        public bool HasPlayerClimbing() => GetPlayerClimbing() != null;
        public Player GetPlayerClimbing() => Scene?.Tracker.GetEntitiesOf<Player>().FirstOrDefault(p => p.StateMachine.State == Player.StClimb
            && p.CollideCheck(this, p.Position + Vector2.UnitX * (int)p.Facing));
    }

    [Tracked(true)]
    public class JumpThru : Platform
    {
        public JumpThru(Vector2 position, int width, bool safe) : base(position, safe)
        {
            Collider = new Hitbox(width, 5);
        }

        /// <summary>
        /// Attached StaticMovers are not moved here either, unlike the game's jump-throughs.
        /// </summary>
        public override void MoveHExact(int move)
        {
            var riders = Scene?.Tracker.GetEntitiesOf<Actor>().Where(a => a.IsRiding(this)).ToList() ?? new List<Actor>();
            X += move;
            foreach (Actor a in riders) a.MoveHExact(move);
        }

        public override void MoveVExact(int move)
        {
            var riders = Scene?.Tracker.GetEntitiesOf<Actor>().Where(a => a.IsRiding(this)).ToList() ?? new List<Actor>();
            if (move < 0) foreach (Actor a in riders) a.MoveVExact(move);
            Y += move;
            if (move > 0) foreach (Actor a in riders) a.MoveVExact(move);
        }

        public bool HasPlayerRider() => Scene?.Tracker.GetEntitiesOf<Player>().Any(p => p.IsRiding(this)) ?? false;
        public Player GetPlayerRider() => Scene?.Tracker.GetEntitiesOf<Player>().FirstOrDefault(p => p.IsRiding(this));
        public bool HasRider() => Scene?.Tracker.GetEntitiesOf<Actor>().Any(a => a.IsRiding(this)) ?? false;
    }

    [Tracked(true)]
    public class Actor : Entity
    {
        public Collision SquishCallback;
        public bool TreatNaive;
        public bool IgnoreJumpThrus;
        public bool AllowPushing = true;
        public float LiftSpeedGraceTime = 0.16f;
        /// <summary>
        /// A plain value in this stub: nothing here sets it when the actor rides a moving platform,
        /// and LiftSpeedGraceTime is never applied, whereas the game keeps the last lift speed for
        /// that grace time after the actor leaves the platform.
        /// </summary>
        public Vector2 LiftSpeed;
        protected Vector2 movementCounter;

        public Actor(Vector2 position) : base(position) { SquishCallback = OnSquish; }

        public new Vector2 ExactPosition => Position + movementCounter;
        public Vector2 PositionRemainder => movementCounter;

        protected virtual void OnSquish(CollisionData data)
        {
            if (!TrySquishWiggle(data)) RemoveSelf();
        }

        protected bool TrySquishWiggle(CollisionData data, int wiggleX = 3, int wiggleY = 3)
        {
            for (int i = 0; i <= wiggleX; i++)
                for (int j = 0; j <= wiggleY; j++)
                    foreach (int sx in new[] { 1, -1 }) foreach (int sy in new[] { 1, -1 })
                    {
                        Vector2 at = Position + new Vector2(i * sx, j * sy);
                        if (!CollideCheck<Solid>(at)) { Position = at; return true; }
                    }
            return false;
        }

        public virtual bool IsRiding(JumpThru jumpThru) => !IgnoreJumpThrus && CollideCheckOutside(jumpThru, Position + Vector2.UnitY);
        public virtual bool IsRiding(Solid solid) => CollideCheck(solid, Position + Vector2.UnitY);

        public bool OnGround(int downCheck = 1) => OnGround(Position, downCheck);
        public bool OnGround(Vector2 at, int downCheck = 1) =>
            CollideCheck<Solid>(at + Vector2.UnitY * downCheck) || !IgnoreJumpThrus && CollideCheckOutside<JumpThru>(at + Vector2.UnitY * downCheck);
        public bool OnSafeGround => OnGround();

        public void ZeroRemainderX() => movementCounter.X = 0;
        public void ZeroRemainderY() => movementCounter.Y = 0;
        public void NaiveMove(Vector2 amount) { movementCounter += amount; int x = (int)Math.Round(movementCounter.X), y = (int)Math.Round(movementCounter.Y); Position += new Vector2(x, y); movementCounter -= new Vector2(x, y); }

        public bool MoveH(float moveH, Collision onCollide = null, Solid pusher = null)
        {
            movementCounter.X += moveH;
            int move = (int)Math.Round(movementCounter.X);
            if (move == 0) return false;
            movementCounter.X -= move;
            return MoveHExact(move, onCollide, pusher);
        }

        public bool MoveV(float moveV, Collision onCollide = null, Solid pusher = null)
        {
            movementCounter.Y += moveV;
            int move = (int)Math.Round(movementCounter.Y);
            if (move == 0) return false;
            movementCounter.Y -= move;
            return MoveVExact(move, onCollide, pusher);
        }

        public bool MoveHExact(int moveH, Collision onCollide = null, Solid pusher = null)
        {
            Vector2 target = Position + Vector2.UnitX * moveH;
            int sign = Math.Sign(moveH), moved = 0;
            while (moveH != 0)
            {
                Solid solid = TreatNaive ? null : CollideFirst<Solid>(Position + Vector2.UnitX * sign);
                if (solid != null && solid != pusher)
                {
                    movementCounter.X = 0;
                    onCollide?.Invoke(new CollisionData { Direction = Vector2.UnitX * sign, Moved = Vector2.UnitX * moved, TargetPosition = target, Hit = solid, Pusher = pusher });
                    return true;
                }
                moved += sign;
                moveH -= sign;
                X += sign;
            }
            return false;
        }

        public bool MoveVExact(int moveV, Collision onCollide = null, Solid pusher = null)
        {
            Vector2 target = Position + Vector2.UnitY * moveV;
            int sign = Math.Sign(moveV), moved = 0;
            while (moveV != 0)
            {
                Platform platform = TreatNaive ? null : CollideFirst<Solid>(Position + Vector2.UnitY * sign);
                if (platform == null && sign > 0 && !IgnoreJumpThrus && !TreatNaive)
                    platform = CollideFirstOutside<JumpThru>(Position + Vector2.UnitY * sign);
                if (platform != null && platform != pusher)
                {
                    movementCounter.Y = 0;
                    onCollide?.Invoke(new CollisionData { Direction = Vector2.UnitY * sign, Moved = Vector2.UnitY * moved, TargetPosition = target, Hit = platform, Pusher = pusher });
                    return true;
                }
                moved += sign;
                moveV -= sign;
                Y += sign;
            }
            return false;
        }

        public void MoveTowardsX(float targetX, float maxAmount, Collision onCollide = null) =>
            MoveToX(Calc.Approach(ExactPosition.X, targetX, maxAmount), onCollide);
        public void MoveTowardsY(float targetY, float maxAmount, Collision onCollide = null) =>
            MoveToY(Calc.Approach(ExactPosition.Y, targetY, maxAmount), onCollide);
        public void MoveToX(float toX, Collision onCollide = null) => MoveH(toX - ExactPosition.X, onCollide);
        public void MoveToY(float toY, Collision onCollide = null) => MoveV(toY - ExactPosition.Y, onCollide);

        public virtual void Squish(CollisionData data) => SquishCallback?.Invoke(data);
    }
}

namespace Celeste
{
    /// <summary>Attaches an entity to the platform it touches, moving with it.</summary>
    [Tracked]
    public class StaticMover : Component
    {
        public Func<Solid, bool> SolidChecker;
        public Func<JumpThru, bool> JumpThruChecker;
        public Action<Vector2> OnMove;
        public Action<Vector2> OnShake;
        public Action<Platform> OnAttach;
        public Action OnDestroy;
        public Action OnDisable;
        public Action OnEnable;
        public Platform Platform;

        public StaticMover() : base(false, false) { }

        public void Move(Vector2 amount)
        {
            if (OnMove != null) OnMove(amount); else Entity.Position += amount;
        }
    }
}
