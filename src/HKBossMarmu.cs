/*
 * Runs a bouncing boss ball that waits until the player comes near or a start flag is set, then
 * falls under gravity, rebounds off solids with damping, kills the player on contact and can be
 * struck with a nail to redirect it. Update drives a small state machine: 0 waits, 1 runs the
 * physics, spin and touch-switch checks, and 2 (set by Stop) only spins. Nail hits arrive through
 * the static ReflectFromNail, which finds every ball in the level and updates its Speed,
 * timer_reflect and count_hits. Running out of hits or activating every touch switch starts the
 * die cutscene once, guarded by is_dead.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using HonlyHelper;
using System.Collections.Generic;
using Celeste.Mod.Kelper;
using System.Reflection;

namespace Celeste.Mod.BelveRel;

[CustomEntity("BelveRel/HKBossMarmu", "BelveRel/DefaultMarmu")]
class HKBossMarmu : Actor
{
    /// <summary>
    /// Exposes the private Speed field so other code can read or set the velocity.
    /// </summary>
    public Vector2 GetSpeed { get => Speed; set => Speed = value; }


    public HKBossMarmu(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        this.radius = data.Float("radius", 20f);
        this.texture = GFX.Game[data.Attr("texture", "Evidence02/objects_hk/marmu")];
        // Makes the drawn width equal 2.5 × radius whatever the texture size: radius 20 with a
        // 50-pixel texture gives scale 1.
        this.texture_scale = 2.5f * radius / texture.Width;
        this.count_hits = data.Int("countHits", 8);
        this.flag_start = data.Attr("flagStart", "");
        this.flag_finish = data.Attr("flagFinish", "");
        this.max_speed = data.Float("maxSpeed", 400f);
        this.power_grav = data.Float("gravity", 120f);
        this.reflect_mult_koef = data.Float("reflectSpeedMultKoef", 0.9f);

        // Player Collider
        Add(new PlayerCollider(OnPlayer, new Circle(data.Float("radiusPlayerHitbox", 12f)), null));
        this.is_activate_by_player = data.Bool("activateByPlayer", true);
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        // объект уровня
        this.level = SceneAs<Level>();
        // объект игрока
        this.player = level.Tracker.GetEntity<Player>();
        // лист активированных тоуч свичей
        this.list_switches_activated = new List<TouchSwitch>();
        // размер
        Collider = new Hitbox(2 * radius, 2 * radius, -radius, -radius);
        Add(new BloomPoint(0.4f, 32f));
        // Clears a leftover start flag so the fight starts only after the flag is set again.
        if (flag_start != "" && level.Session.GetFlag(flag_start)) level.Session.SetFlag(flag_start, false);
        // A finish flag already set means the ball is not spawned again.
        if (flag_finish != "" && level.Session.GetFlag(flag_finish)) RemoveSelf();
        if (BelveRelModule.KelperLoaded)
        {
            // The method is looked up by name, so renaming ReflectFromNail or changing its static
            // (Player, Vector2) signature makes CreateDelegate fail at runtime.
            MethodInfo info = typeof(HKBossMarmu).GetMethod(nameof(ReflectFromNail), BindingFlags.Static | BindingFlags.NonPublic);
            Delegate receiver = info.CreateDelegate(typeof(Action<Player, Vector2>));
            Add(KelperAPI.CreateNailCollider(receiver));
        }
    }

    //for reflecting
    private static void ReflectFromNail(Player player, Vector2 dir)
    {
        foreach (HKBossMarmu marmu in player.SceneAs<Level>().Entities.FindAll<HKBossMarmu>())
        {
            // Hits only if the point one radius from the player along dir lies inside the ball,
            // and only after the 0.2 s cooldown has run out.
            if (marmu.timer_reflect <= 0f && Vector2.Distance(player.Center + marmu.radius * dir, marmu.Center) <= marmu.radius)
            {
                // With the default of 8, the eighth accepted hit starts the cutscene instead of a
                // bounce.
                if (--marmu.count_hits <= 0)
                {
                    marmu.LoadDieCutscene();
                    continue;
                }

                SoundController.PlaySound(SoundController.MASS_HK_MARMU_VOICE);

                float angle_player = (float)Calc.Angle(dir);
                // Adding π turns the travel direction into the direction the ball came from.
                float angle_marmu = (float)Calc.Angle(marmu.Speed) + (float)Math.PI;

                // Shifts the swing angle into marmu ± π so the blend takes the short arc. Example:
                // swing -2.8, ball 3.0 gives -2.8 + 2π ≈ 3.48, and the blend is about 3.29.
                // Without the shift it would be -0.48, close to the opposite way.
                if (angle_player < angle_marmu - Math.PI) angle_player += 2 * (float)Math.PI;
                if (angle_player > angle_marmu + Math.PI) angle_player -= 2 * (float)Math.PI;

                float angle_final = 0.6f * angle_player + 0.4f * angle_marmu;

                // Keeps the damped speed and adds 60, so a ball at 300 leaves at 0.9 × 300 + 60 =
                // 330. The max_speed cap is only applied in state 1.
                float power = marmu.reflect_mult_koef * marmu.Speed.Length() + 60f;

                marmu.Speed = Calc.AngleToVector(angle_final, power);

                marmu.timer_reflect = 0.2f;
                marmu.texture_angle_del += 12f;
            }
        }
    }

    public override void Update()
    {
        base.Update();

        switch (state)
        {

            case 0:
                // Near means within 56 px horizontally and with the player's center no more than
                // 48 px above the ball's center.
                if ((is_activate_by_player && player != null && !player.Dead && Math.Abs(player.Center.X - Center.X) <= 56f && player.Center.Y > Center.Y - 48f) || flag_start != "" && level.Session.GetFlag(flag_start))
                {
                    Audio.Play("event:/hk/marmu_start");
                    // Starts a slow ±40 roll toward the player; Math.Sign gives 0 when both
                    // centers are aligned.
                    Speed.X = 40 * Math.Sign(player.Center.X - Center.X);
                    this.texture_angle_del += 12f;
                    this.state = 1;
                }
                break;


            case 1:
                if (flag_finish != "" && level.Session.GetFlag(flag_finish))
                {
                    Die();
                }
                break;


            case 2:
                this.texture_angle += texture_angle_del * Engine.DeltaTime;
                // In state 2 the spin speeds up by 0.3% each frame with no movement, while in
                // state 1 it decays by 1% per frame.
                this.texture_angle_del *= 1.003f;
                break;

            default: break;

        }

        if (state == 1)
        {

            Speed.Y += power_grav * Engine.DeltaTime;
            this.texture_angle += texture_angle_del * Engine.DeltaTime;
            this.texture_angle_del *= 0.99f;

            // Both move calls run before the speed cap, so a bounce or nail hit can exceed
            // max_speed for one frame.
            MoveH(Speed.X * Engine.DeltaTime, onCollideH);
            MoveV(Speed.Y * Engine.DeltaTime, onCollideV);

            // Rescales to max_speed while keeping the direction.
            if (Speed.Length() >= max_speed) Speed = max_speed * Vector2.Normalize(Speed);

            if (timer_reflect > 0f) timer_reflect -= Engine.DeltaTime;

            // Each switch within 1.6 × radius is activated once and remembered in
            // list_switches_activated, so it never fires twice.
            foreach (TouchSwitch switch_ in level.Entities.FindAll<TouchSwitch>().FindAll(t => Vector2.Distance(t.Center, Center) <= 1.6f * radius && !list_switches_activated.Contains(t)))
            {
                InteractionController.ActivateTouchSwitch(switch_);
                list_switches_activated.Add(switch_);
                // Once no switch in the level is missing from the list, the ball dies.
                // LoadDieCutscene ignores repeat calls.
                if (!level.Entities.FindAll<TouchSwitch>().Exists(t => !list_switches_activated.Contains(t))) LoadDieCutscene();
            }

        }
    }

    public override void Render()
    {
        base.Render();
        texture.DrawCentered(Center, Color.White, texture_scale, texture_angle);
    }

    private void LoadDieCutscene()
    {
        if (is_dead)
            return;
        is_dead = true;
        level.Add(new HKBossMarmu_DieCutscene(this));
    }

    /// <summary>
    /// Stops physics and switch checks, leaving only the growing spin.
    /// </summary>
    public void Stop() => this.state = 2;
    public void Die()
    {
        Audio.Play("event:/hk/marmu_end");
        RemoveSelf();
    }
    /// <summary>
    /// Any touch with the player's circle kills the player, pushed away from the ball's center.
    /// </summary>
    private void OnPlayer(Player player) => Methods.PlayerDieFromPoint(player, Center);

    protected virtual void onCollideH(CollisionData data)
    {
        SoundController.PlaySound(SoundController.MASS_HK_MARMU_VOICE);
        // Undoes this frame's step before flipping the axis, then damps both components by
        // reflect_mult_koef.
        Center -= Speed * Engine.DeltaTime;
        Speed.X *= -1;
        Speed *= reflect_mult_koef;
        this.texture_angle_del += 2f;
    }

    protected virtual void onCollideV(CollisionData data)
    {
        SoundController.PlaySound(SoundController.MASS_HK_MARMU_VOICE);
        Center -= Speed * Engine.DeltaTime;
        Speed.Y *= -1;
        Speed *= reflect_mult_koef;
        this.texture_angle_del += 2f;
        // Keeps floor bounces alive: falling at 100 gives -90 after damping, which is raised to
        // -120.
        if (Speed.Y < 0 && Speed.Y > -120f) Speed.Y = -120f;
    }

    private Level level;
    private Player player;

    private List<TouchSwitch> list_switches_activated;
    private MTexture texture;

    private Vector2 Speed;

    private string flag_start;
    private string flag_finish;

    private float max_speed;
    private float power_grav;
    private float reflect_mult_koef;

    /// <summary>
    /// Cooldown in seconds between accepted nail hits; it only counts down in state 1.
    /// </summary>
    private float timer_reflect;

    private float texture_scale;
    private float texture_angle, texture_angle_del;

    private float radius;

    private int count_hits;
    /// <summary>
    /// 0 waits to start, 1 is active, 2 is stopped by Stop; any other value does nothing in Update.
    /// </summary>
    private int state;

    private bool is_activate_by_player;
    private bool is_dead;
}
