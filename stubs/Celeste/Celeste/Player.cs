// Stand-in for the game's Player: moves by input with plain gravity, run, jump, wall jump, climb and dash,
// collides with solids (dying when squished by one), enters triggers, and runs the dash and death through
// the hooked methods.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Host;

namespace Celeste
{
    [Tracked]
    public partial class Player : Actor
    {
        public enum IntroTypes { Transition, Respawn, WalkInRight, WalkInLeft, Jump, WakeUp, Fall, TempleMirrorVoid, None, ThinkForABit }

        public const int StNormal = 0, StClimb = 1, StDash = 2, StSwim = 3, StBoost = 4, StRedDash = 5, StHitSquash = 6,
            StLaunch = 7, StPickup = 8, StDreamDash = 9, StSummitLaunch = 10, StDummy = 11, StIntroWalk = 12, StIntroJump = 13,
            StIntroRespawn = 14, StIntroWakeUp = 15, StBirdDashTutorial = 16, StFrozen = 17, StReflectionFall = 18,
            StStarFly = 19, StTempleFall = 20, StCassetteFly = 21, StAttract = 22;

        public const float MaxFall = 160f, Gravity = 900f, MaxRun = 90f, RunAccel = 1000f, JumpSpeed = -105f,
            WallJumpHSpeed = 130f, DashSpeed = 240f, DashTime = 0.15f, ClimbMaxStamina = 110f, VarJumpTime = 0.2f, ClimbSpeed = 45f;

        public Vector2 Speed;
        public StateMachine StateMachine;
        public Facings Facing = Facings.Right;
        public bool Dead { get; private set; }
        public int Dashes;
        public int MaxDashes = 1;
        public float Stamina = ClimbMaxStamina;
        public Vector2 DashDir;
        public IntroTypes IntroType;
        public bool DummyAutoAnimate = true;
        public bool DummyGravity = true;
        public bool DummyFriction = true;
        public bool DummyMoving;
        public bool ForceCameraUpdate;
        public bool JustRespawned;
        public Vector2 CameraAnchor;
        public float JumpGraceTimer;
        public Collider hurtbox = new Hitbox(8, 9, -4, -11);
        public PlayerSpriteMode DefaultSpriteMode;
        private Vector2 lastAim = Vector2.UnitX;
        private bool dashDone = true;
        /// <summary>While it runs and Jump is held, the jump keeps its upward speed.</summary>
        private float varJumpTimer;
        private readonly HashSet<Trigger> triggersInside = new HashSet<Trigger>();

        public Player(Vector2 position, PlayerSpriteMode spriteMode) : base(position)
        {
            DefaultSpriteMode = spriteMode;
            Collider = new Hitbox(8, 11, -4, -11);
            Depth = 0;
            Add(StateMachine = new StateMachine(23));
            StateMachine.SetCallbacks(StNormal, NormalUpdate);
            StateMachine.SetCallbacks(StClimb, ClimbUpdate);
            StateMachine.SetCallbacks(StDash, DashUpdate, DashCoroutine, DashBegin, DashEnd);
            StateMachine.SetCallbacks(StDummy, DummyUpdate);
            // Every other state runs the normal update in this stub, unlike the game, where swim,
            // boost, launch and the rest each have their own behavior.
            for (int s = 0; s < 23; s++)
                if (s != StNormal && s != StClimb && s != StDash && s != StDummy) StateMachine.SetCallbacks(s, NormalUpdate);
            Dashes = MaxDashes;
            AddGameplayParts(spriteMode);
        }

        public Level Level => Scene as Level;
        public bool InControl => StateMachine.State != StDummy && !Dead;
        public bool CanDash => Seen(Input.Dash, ref dashFrame) && Dashes > 0 && dashCooldownTimer <= 0;

        /// <summary>A press one player takes is still seen by the other players of that frame (the mod's AdditionalPlayer answers the same input).</summary>
        private static ulong dashFrame, jumpFrame;
        private static bool Seen(VirtualButton button, ref ulong frame)
        {
            if (button.Pressed) frame = Engine.FrameCounter;
            return button.Check && frame == Engine.FrameCounter;
        }
        public bool OnSafeGround_ => OnGround();
        /// <summary>
        /// This is a plain offset from the position; unlike the game, it does no clamping to the
        /// room's bounds.
        /// </summary>
        public Vector2 CameraTarget => new Vector2(X - 160, Y - 90);

        public override void Update() => On.Celeste.Player.Update_Invoke(this);

        internal void orig_Update()
        {
            base.Update();
            if (OnGround() && StateMachine.State != StDash) { Dashes = Math.Max(Dashes, MaxDashes); Stamina = ClimbMaxStamina; }
            if (Scene == null || Dead) return;
            MoveH(Speed.X * Engine.DeltaTime, OnCollideH);
            MoveV(Speed.Y * Engine.DeltaTime, OnCollideV);
            UpdateTriggers();
            if (Scene != null && !Dead) UpdateGameplayParts();
        }

        private void UpdateTriggers()
        {
            foreach (Trigger t in Scene.Tracker.GetEntitiesOf<Trigger>().ToList())
            {
                bool inside = t.Collidable && CollideCheck(t);
                if (inside && triggersInside.Add(t)) { t.OnEnter(this); t.Triggered = true; }
                else if (inside) t.OnStay(this);
                else if (triggersInside.Remove(t)) t.OnLeave(this);
            }
            triggersInside.RemoveWhere(t => t.Scene == null);
        }

        private void OnCollideH(CollisionData data) { if (!DashCollide(data)) Speed.X = 0; }
        private void OnCollideV(CollisionData data) { if (!DashCollide(data)) Speed.Y = 0; }

        /// <summary>A dash into a platform asks its OnDashCollide (with the side hit); Rebound throws the player back, Ignore keeps the speed.</summary>
        private bool DashCollide(CollisionData data)
        {
            if (StateMachine.State != StDash || data.Hit?.OnDashCollide == null) return false;
            DashCollisionResults result = data.Hit.OnDashCollide(this, data.Direction);
            // A side rebound here only reverses the hit axis at 120, while the game's Rebound also
            // sets an upward speed of 120; Bounce acts as a plain hit here rather than reflecting
            // the player.
            if (result == DashCollisionResults.Rebound) { Speed = -data.Direction * 120f; StateMachine.State = StNormal; return true; }
            return result == DashCollisionResults.Ignore;
        }

        private int NormalUpdate()
        {
            int moveX = Input.MoveX.Value;
            if (moveX != 0) Facing = (Facings)moveX;
            Speed.X = Calc.Approach(Speed.X, MaxRun * moveX, RunAccel * Engine.DeltaTime);
            bool onGround = OnGround();
            if (!onGround) Speed.Y = Calc.Approach(Speed.Y, MaxFall, Gravity * Engine.DeltaTime);
            if (varJumpTimer > 0) varJumpTimer = Input.Jump.Check ? varJumpTimer - Engine.DeltaTime : 0;
            if (varJumpTimer > 0) Speed.Y = Math.Min(Speed.Y, JumpSpeed);
            if (Seen(Input.Jump, ref jumpFrame))
            {
                // Unlike the game's WallJump, wall jumps here start no variable-jump timer, so
                // holding Jump does not lengthen them.
                if (onGround) Jump();
                else if (WallJumpCheck(1)) { Input.Jump.ConsumePress(); Speed = new Vector2(-WallJumpHSpeed, JumpSpeed); Facing = Facings.Left; }
                else if (WallJumpCheck(-1)) { Input.Jump.ConsumePress(); Speed = new Vector2(WallJumpHSpeed, JumpSpeed); Facing = Facings.Right; }
            }
            if (CanDash)
            {
                Input.Dash.ConsumePress();
                return StDash;
            }
            if (Input.Grab.Check && Holding == null && CollideCheck<Solid>(Position + Vector2.UnitX * (int)Facing)) return StClimb;
            return StateMachine.State;
        }

        /// <summary>Held to the wall it faces while Grab is held: up and down climb, jump and dash leave it; letting go or
        /// losing the wall falls.</summary>
        private int ClimbUpdate()
        {
            if (!Input.Grab.Check || !CollideCheck<Solid>(Position + Vector2.UnitX * (int)Facing)) return StNormal;
            // Unlike the game, climbing never drains Stamina in this stub.
            Speed = Vector2.UnitY * Input.MoveY.Value * ClimbSpeed;
            if (Seen(Input.Jump, ref jumpFrame)) { Jump(); return StNormal; }
            if (CanDash) { Input.Dash.ConsumePress(); return StDash; }
            return StClimb;
        }

        /// <summary>
        /// The particles and playSfx arguments are ignored here; the game's Jump uses them for dust
        /// and the jump sound.
        /// </summary>
        public void Jump(bool particles = true, bool playSfx = true)
        {
            Input.Jump.ConsumePress();
            Speed.Y = JumpSpeed;
            varJumpTimer = VarJumpTime;
            Speed.X += 40 * Input.MoveX.Value;
        }

        private int DummyUpdate()
        {
            if (DummyGravity && !OnGround()) Speed.Y = Calc.Approach(Speed.Y, MaxFall, Gravity * Engine.DeltaTime);
            if (DummyFriction && !DummyMoving) Speed.X = Calc.Approach(Speed.X, 0, RunAccel * Engine.DeltaTime);
            return StDummy;
        }

        private int DashUpdate() => dashDone ? StNormal : StDash;

        public void DashBegin() => On.Celeste.Player.DashBegin_Invoke(this);

        internal void orig_DashBegin()
        {
            // No dash cooldown is set here, while the game's DashBegin sets one of 0.2 seconds.
            Dashes = Math.Max(0, Dashes - 1);
            dashDone = false;
            lastAim = Input.GetAimVector(Facing);
            Speed = Vector2.Zero;
        }

        public void DashEnd() => On.Celeste.Player.DashEnd_Invoke(this);

        /// <summary>
        /// Empty in this stub; the game's DashEnd sends any dash events not yet sent.
        /// </summary>
        internal void orig_DashEnd() { }

        public IEnumerator DashCoroutine() => On.Celeste.Player.DashCoroutine_Invoke(this);

        internal IEnumerator orig_DashCoroutine()
        {
            yield return null;
            DashDir = OverrideDashDirection ?? lastAim;
            Speed = DashDir * DashSpeed;
            yield return DashTime;
            // A rightward dash at 240 leaves at 120 here, while the game ends dashes at 160 and
            // scales any upward speed by 0.75.
            Speed *= 0.5f;
            dashDone = true;
        }

        public bool WallJumpCheck(int dir) => On.Celeste.Player.WallJumpCheck_Invoke(this, dir);

        internal bool orig_WallJumpCheck(int dir) => CollideCheck<Solid>(Position + Vector2.UnitX * dir * 3);

        public PlayerDeadBody Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true) =>
            On.Celeste.Player.Die_Invoke(this, direction, evenIfInvincible, registerDeathInStats);

        internal PlayerDeadBody orig_Die(Vector2 direction, bool evenIfInvincible, bool registerDeathInStats)
        {
            if (Dead || Scene == null || !evenIfInvincible && SaveData.Instance.Assists.Invincible) return null;
            Level level = Level;
            // The registerDeathInStats argument is ignored, so Session.Deaths is never raised
            // here, while the game counts the death when that argument is true.
            Dead = true;
            HostLog.Print("death", "Player " + HostLog.Pos(Position) + " in " + level?.Session.Level);
            var body = new PlayerDeadBody(this, direction);
            Scene.Add(body);
            RemoveSelf();
            return body;
        }

        /// <summary>Squished by a solid with no room to wiggle out: a death.</summary>
        protected override void OnSquish(CollisionData data)
        {
            if (!TrySquishWiggle(data)) Die(Vector2.Zero);
        }

        public bool RefillDash()
        {
            if (Dashes >= MaxDashes) return false;
            Dashes = MaxDashes;
            return true;
        }

        public bool RefillStamina()
        {
            bool refilled = Stamina < 20;
            Stamina = ClimbMaxStamina;
            return refilled;
        }

        public override bool IsRiding(Solid solid) => StateMachine.State == StClimb
            ? CollideCheck(solid, Position + Vector2.UnitX * (int)Facing) : base.IsRiding(solid);
    }

    /// <summary>What is left of the player for a moment after a death; then the room restarts.</summary>
    public class PlayerDeadBody : Entity
    {
        public Action DeathAction;
        public bool HasGolden;
        private readonly Player player;
        private float timer = 0.5f;

        public PlayerDeadBody(Player player, Vector2 direction) : base(player.Position)
        {
            this.player = player;
        }

        public override void Update()
        {
            base.Update();
            if ((timer -= Engine.DeltaTime) > 0) return;
            Level level = Scene as Level;
            RemoveSelf();
            if (DeathAction != null) DeathAction();
            else level?.Reload();
        }
    }

    public enum PlayerSpriteMode { Madeline, MadelineNoBackpack, Badeline, MadelineSoul, MadelineAsBadeline, Playback }
}
