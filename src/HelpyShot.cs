/*
 * A violet pellet that flies under gravity and bounces off solids, the player and holdables that
 * collide with pellets. It can destroy Tetris blocks and turrets it hits. It has three states: -2
 * waits for Activate and is used when its signal component has entries, -1 plays a shrinking
 * pick-up animation, and 0 is free flight, where all movement and bouncing happen. With
 * helpyRobotTrace set, every bounce recomputes a predicted path and sends the first HelpyRobot in
 * the level to where that path enters it. The robot and the pellet are both removed once the
 * pellet falls 48 pixels below the robot.
 */
using Celeste.Mod.Entities;
using Monocle;
using System;
using System.Linq;
using Celeste.Mod.BelveRel.Portaline;
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel;

[CustomEntity("BelveRel/HelpyShot")]
class HelpyShot : Actor
{
    private Level level;
    private MTexture texture_border;
    private SignalGetComponent signal;
    private Player player;
    /// <summary>
    /// Velocity in pixels per second; Y grows downward, so gravity adds to it.
    /// </summary>
    private Vector2 Speed;
    private float max_speed;
    private float power_grav;
    private float reflect_mult_koef;
    /// <summary>
    /// Timer and random interval for the displacement bursts drawn around the pellet in every
    /// state.
    /// </summary>
    private float burst_timer, burst_period;
    /// <summary>
    /// Cooldown after a player or holdable bounce, so the same contact does not reflect the pellet
    /// again on the next frames.
    /// </summary>
    private float timer_reflect;
    private float angle_rects;
    private float koef_size;
    private int state;
    private bool is_destroy_fixed_figures;
    private bool is_throw_up_on_reflect;

    private HelpyRobot helpy;
    private Vector2[] mass_traces;
    private bool is_robot_trace;

    public HelpyShot(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        texture_border = GFX.Game["Evidence02/objects_portal/pellet_shot/border"];
        max_speed = data.Float("maxSpeed", 400f);
        power_grav = data.Float("gravity", 120f);
        reflect_mult_koef = data.Float("reflectSpeedMultKoef", 0.9f);
        is_robot_trace = data.Bool("helpyRobotTrace");
        is_throw_up_on_reflect = data.Bool("throwUpOnReflect");
        is_destroy_fixed_figures = data.Bool("destroyFixedFigures", true);

        signal = new SignalGetComponent(data);
        // With signal entries the pellet starts dormant (-2) and waits for Activate; otherwise it
        // flies at once.
        state = signal.isEmpty ? 0 : -2;
        koef_size = 1;
    }

    /// <summary>
    /// Spawned from code with default physics, no signals and no trace, and active immediately.
    /// </summary>
    public HelpyShot(Vector2 position) : base(position)
    {
        texture_border = GFX.Game["Evidence02/objects_portal/pellet_shot/border"];
        max_speed = 400f;
        power_grav = 120f;
        reflect_mult_koef = 0.9f;
        is_destroy_fixed_figures = true;

        signal = new SignalGetComponent(new string[0]);
        state = 0;
        koef_size = 1;
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        level = SceneAs<Level>();
        player = level.Tracker.GetEntity<Player>();
        // 8 by 8 hitbox centred on Position.
        Collider = new Hitbox(8, 8, -4, -4);
        Add(GFX.SpriteBank.Create("Portal_PelletShotViolet"));
        Add(new VertexLight(Color.Violet, 0.4f, 32, 64));
        Add(new BloomPoint(0.4f, 32));

        if (is_robot_trace)
        {
            helpy = level.Entities.FindFirst<HelpyRobot>();
            // 240 trace points of three simulated steps each, giving about 720 frames of
            // prediction.
            mass_traces = new Vector2[240];
        }
    }

    public override void Update()
    {
        base.Update();

        if (state < 0)
        {
            angle_rects += MathF.PI * 2 * Engine.DeltaTime; //Скорость вращения ромбов
        }

        if (state == -1)
        {
            // Shrinking at 2.4 per second from size 1 takes about 0.42 seconds before flight
            // starts.
            koef_size -= 2.4f * Engine.DeltaTime; //Скорость уменьшения пульки в режиме подбора
            if (koef_size < 0)
            {
                state = 0;
            }
        }

        if (state == 0)
        {
            // Gravity is applied before the move and speed is capped only after it, so one frame
            // can travel slightly above max_speed.
            Speed.Y += power_grav * Engine.DeltaTime;

            MoveH(Speed.X * Engine.DeltaTime, onCollideH);
            MoveV(Speed.Y * Engine.DeltaTime, onCollideV);

            if (Speed.Length() >= max_speed)
            { Speed = max_speed * Vector2.Normalize(Speed); }

            if (Calc.NextFloat(Calc.Random) < 0.1f)
            { level.ParticlesFG.Emit(ParticleTypes.Dust, Center, Color.Violet); }

            if (timer_reflect > 0)
            { timer_reflect -= Engine.DeltaTime; }

            if (player != null && timer_reflect <= 0 && Vector2.Distance(player.Center, Center) <= 18f) //Отражение от игрока
            {
                Vector2 dif = player.Center - Center;

                // The difference of two angles lies between -2π and 2π; the two checks below fold
                // it into the range -π to π.
                float angle_between = Calc.Angle(dif) - Calc.Angle(Speed); //Угол между точкой игрока и пулькой

                //Нормализация угла
                if (angle_between <= -MathF.PI)
                { angle_between += 2 * MathF.PI; }

                if (angle_between >= MathF.PI)
                { angle_between -= 2 * MathF.PI; }

                // Reflects only when the player lies within 90 degrees of the direction of travel,
                // that is, when the pellet is heading toward the player.
                if (Math.Abs(angle_between) <= MathF.PI / 2)
                {
                    SoundController.PlaySoundIfInsideCamera(level, this, SoundController.MASS_PELLET_BOUNCE); //Звук

                    // Example: moving right at 200 with the player straight ahead gives
                    // angle_between 0 and angle_new π, so the pellet goes left at 0.9 × 200 + 60 =
                    // 240 before the cap.
                    float angle_new = (float)(Calc.Angle(dif) + angle_between + MathF.PI); //Новый угол
                    float lenght_new = this.reflect_mult_koef * this.Speed.Length() + 60; //Длина вектора

                    Speed = Calc.AngleToVector(angle_new, lenght_new); //Скорость пульки
                    // With throwUpOnReflect, every bounce ends with the pellet moving up at 90
                    // pixels per second or faster.
                    if (is_throw_up_on_reflect && Speed.Y > -90)
                    { this.Speed.Y = -90; }
                    timer_reflect = 0.2f;
                    this.RecalculateTrace();
                }
            }

            //Отражение от турелей и кубиков
            foreach (IHoldable helpy_hold in level.Entities.FindAll<IHoldable>().FindAll(t => t.isCollidePellets && timer_reflect <= 0f && Vector2.Distance(t.Center, Center) <= 16f))
            {
                // Holdables use the same reflection as the player, but the pellet keeps its speed,
                // with no damping and no added 60.
                Vector2 dif = helpy_hold.Center - Center;

                float angle_between = Calc.Angle(dif) - Calc.Angle(Speed); //Угол между точкой игрока и пулькой

                //Нормализация угла
                if (angle_between <= -MathF.PI)
                { angle_between += 2 * MathF.PI; }

                if (angle_between >= MathF.PI)
                { angle_between -= 2 * MathF.PI; }

                if (Math.Abs(angle_between) <= MathF.PI / 2)
                {
                    SoundController.PlaySound(SoundController.MASS_PELLET_BOUNCE); //Звук
                    // A cube is pushed with the pellet's horizontal speed taken as positive X, and
                    // at least 20 downward.
                    if (helpy_hold is Cube)
                    { helpy_hold.GetSpeed = new Vector2(Math.Abs(this.Speed.X), Math.Max(20f, helpy_hold.GetSpeed.Y)); }

                    float angle_new = (float)(Calc.Angle(dif) + angle_between + MathF.PI); //Новый угол
                    float lenght_new = this.Speed.Length(); //Длина вектора

                    Speed = Calc.AngleToVector(angle_new, lenght_new); //Скорость пульки

                    if (is_throw_up_on_reflect && Speed.Y > -90)
                    { this.Speed.Y = -90; }

                    timer_reflect = 0.2f;
                    this.RecalculateTrace();
                    // A turret hit this way dies after the bounce.
                    if (helpy_hold is Turret)
                    { (helpy_hold as Turret).Die(); }
                    
                }
            }
        }

        burst_timer += Engine.DeltaTime;

        // burst_period is drawn again at random after each burst; the first burst happens on the
        // first frame, since both values start at zero.
        if (burst_timer >= burst_period)
        {
            burst_timer = 0;
            burst_period = 0.03f * Calc.NextFloat(Calc.Random, 0.1f);
            level.Displacement.AddBurst(Center, 0.4f, 8, 64, 0.5f, Ease.QuadOut, Ease.QuadOut);
        }

        //Диспелл роботом Хелпи
        if (state == 0 && helpy != null && helpy.Y + 48f < Y)
        {
            // Falling more than 48 pixels below the robot kills the robot and removes the pellet;
            // this only happens in flight.
            helpy.Die(); RemoveSelf();
        }
    }
    public override void Render()
    {
        base.Render();
        // The border and two counter-rotating triangles of dots are drawn only while dormant or
        // shrinking, all scaled by koef_size.
        if (state < 0)
        {
            texture_border.DrawCentered(Center, Color.Violet, koef_size);
            for (int q = 0; q < 3; q++)
            {
                // The outer triangle at radius 26 turns with angle_rects, and the inner one at
                // radius 22 turns 1.1 times as fast the other way.
                Draw.Rect(Center + Calc.AngleToVector(angle_rects + q * MathF.PI * 2 / 3, koef_size * 26) - new Vector2(1), 2, 2, Color.Violet);
                Draw.Rect(Center + Calc.AngleToVector(-1.1f * angle_rects + q * MathF.PI * 2 / 3, koef_size * 22) - new Vector2(1), 2, 2, Color.Violet);

                Draw.Line(
                    Center + Calc.AngleToVector(angle_rects + q * MathF.PI * 2 / 3, koef_size * 26),
                    Center + Calc.AngleToVector(angle_rects + (q + 1) * MathF.PI * 2 / 3, koef_size * 26),
                    Color.Violet * 0.3f);

                Draw.Line(
                    Center + Calc.AngleToVector(-1.1f * angle_rects + q * MathF.PI * 2 / 3, koef_size * 22),
                    Center + Calc.AngleToVector(-1.1f * angle_rects + (q + 1) * MathF.PI * 2 / 3, koef_size * 22),
                    Color.Violet * 0.3f);


            }
        }
    }

    //Пересчет траектории
    private void RecalculateTrace()
    {
        // Only pellets that trace for the robot predict their path.
        if (! this.is_robot_trace)
        { return; }

        //Убивает игрока при попадании в него целью
        if (player != null && !player.Dead && level.Entities.FindAll<HelpySpikes>().FirstOrDefault(t => t.isVectorInside(Center)) != null)
        {
            // If the pellet's centre is inside any HelpySpikes when a bounce happens, the player
            // dies, pushed away from the pellet, and no path is computed.
            player.Die(Vector2.Normalize(this.Center - player.Center));
            return;
        }

        Vector2 pos = Center;
        Vector2 speed = this.Speed;
        int times = 3;

        Solid solid;

        // The prediction replays the flight physics from the current centre and speed, using this
        // frame's DeltaTime for every simulated step.
        for (int p = 0; p < mass_traces.Length; p++)
        {
            for (int g = 0; g < times; g++)
            {
                speed.Y += power_grav * Engine.DeltaTime;

                pos += speed * Engine.DeltaTime;

                //Резервация позиции
                if (this.helpy != null && helpy.isVectorInside(pos))
                {
                    // The robot gets the entry point and the number of simulated steps needed to
                    // reach it; the remaining trace points are zeroed.
                    helpy.GotoPoint(pos, p * times + g);
                    for (int q = p; q < mass_traces.Length; q++) //Обнуление векторов, что бы не отображать маркер
                    { mass_traces[q] = Vector2.Zero; }

                    return;
                }

                // Tests the pellet's hitbox, placed at the simulated point, against solids.
                solid = CollideFirst<Solid>(pos);

                if (solid != null)
                {
                    // Steps back out of the solid, then picks the axis to flip: a point within the
                    // solid's horizontal span is above or below it and flips Y; otherwise X flips.
                    pos -= speed * Engine.DeltaTime;

                    if (solid.Left < pos.X && pos.X < solid.Right)
                    {
                        if (solid.Bottom < pos.Y || pos.Y < solid.Top)
                        { speed.Y *= -1; }
                        else
                        { speed.X *= -1; }
                    }
                    else
                    { speed.X *= -1; }


                    // Each simulated bounce loses speed by the same factor as a real one.
                    speed *= this.reflect_mult_koef;
                }

                if (speed.Length() >= max_speed)
                { speed = max_speed * Vector2.Normalize(speed); }
            }

            mass_traces[p] = pos;
        }
    }

    protected virtual void onCollideH(CollisionData data)
    {
        SoundController.PlaySound(SoundController.MASS_PELLET_BOUNCE);
        // Undoes this frame's motion before reversing, so the pellet stays outside the solid.
        Center -= Speed * Engine.DeltaTime;
        if (data.Hit != null)
        {
            if (data.Hit is TetrisBlock)
            {
                // Fixed Tetris blocks break only if destroyFixedFigures is on, which is the
                // default; loose ones always break.
                if (is_destroy_fixed_figures || !(data.Hit as TetrisBlock).isFixed)
                { (data.Hit as TetrisBlock).Destroy(); }
            }
        }

        Speed.X *= -1; Speed *= this.reflect_mult_koef;
        RecalculateTrace();
    }
    protected virtual void onCollideV(CollisionData data)
    {
        SoundController.PlaySound(SoundController.MASS_PELLET_BOUNCE);
        Center -= Speed * Engine.DeltaTime;
        if (data.Hit != null)
        {
            if (data.Hit is TetrisBlock)
            {
                if (is_destroy_fixed_figures || !(data.Hit as TetrisBlock).isFixed)
                { (data.Hit as TetrisBlock).Destroy(); }
            }
        }

        Speed.Y *= -1; Speed *= this.reflect_mult_koef;
        RecalculateTrace();
    }

    /// <summary>
    /// Wakes a dormant pellet; calls in any other state do nothing.
    /// </summary>
    public void Activate()
    {
        if (state == -2)
        {
            Audio.Play("event:/portal/player/changeweapon");
            koef_size = 1;
            state = -1;
        }
    }

    public SignalGetComponent GetSignalComponent { get { return signal; } }
    public Vector2 GetSpeed { get { return Speed; } set { Speed = value; } }
}
