/*
 * Runs a pellet launcher variant that turns toward the player within a cone around its placed
 * direction. It draws two aiming rails with a translucent beam between them, and while charging it
 * plays a sound and moves a strip of markers along the beam. The base Pellet drives the firing
 * cycle through state, timer_shoot and timer_shoot_after; this class reads them to decide when to
 * aim, when to brighten or dim the rails and when to start the strip. Eight extra lights sit along
 * the aim and are moved in SetAngle. Update does nothing until the launcher is active.
 */
using Monocle;
using System;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntityAttribute("Portal/PelletUpgraded")]
class PelletUpgraded : Pellet
{
    private Player? player;
    /// <summary>
    /// Player center from the previous frame, so the target angle is worked out again only when the
    /// player moves.
    /// </summary>
    private Vector2 player_center;

    private float angle;
    /// <summary>
    /// Target angle, clamped to the cone around angle_center.
    /// </summary>
    private float angle_dest;
    private float angle_center;
    /// <summary>
    /// Half-width of the cone, in radians.
    /// </summary>
    private float angle_scatter;
    /// <summary>
    /// Turning rate in degrees per second; it is converted to radians where the angle steps.
    /// </summary>
    private float rotate_speed;

    /// <summary>
    /// Opacity of the rails, starting faint at 0.1.
    /// </summary>
    private float alpha_rails;
    private bool is_active;

    private bool had_sound;

    private MTexture texture_rect;
    private VertexLight[]? mass_lights;
    /// <summary>
    /// Distance in pixels along the aim of the marker strip's lead marker.
    /// </summary>
    private float rect_position;
    private float rect_timer;
    private bool is_show_rect;

    public PelletUpgraded(EntityData data, Vector2 offset) : base(data, offset)
    {
        rotate_speed = data.Float("rotateSpeed");
        is_active = !data.Bool("dontActivateOnStart");
        is_destroy_fixed_figures = data.Bool("destroyFixedFigures", true);

        texture_rect = GFX.Game["Evidence02/objects_portal/pellet/rect"];

        alpha_rails = 0.1f;

        angle_center = Calc.Angle(direction);

        angle_scatter = data.Float("angleScatter");
        // The default cone half-width is 1.88·π/4 ≈ 1.48 rad (about 85°) for an axis-aligned
        // launcher and π/4 (45°) for a diagonal one.
        if (angle_scatter == 0f) //0 angle is wrong in all views
            angle_scatter = ((direction.X == 0 || direction.Y == 0) ? 1.88f : 1) * MathF.PI * 2f/8f; //с запасом, для прицела лежа нужно 25 градусов!
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        player = level.Tracker.GetEntity<Player>();
        player_center = player == null ? Vector2.Zero : player.Center + new Vector2(1f, 0f); //чтобы стрелка наверняка двинулась

        angle = Calc.Angle(direction);

        shot_create_distance = 19;
    }

    /// <summary>
    /// The eight lights are created only once, so repeated calls do not add more. They take their
    /// colour from color_light and fade between 24 and 48 pixels.
    /// </summary>
    public override void CreateLight()
    {
        if (mass_lights == null)
        {
            mass_lights = new VertexLight[8];

            Color clr = Methods.GetColorFromString(color_light);
            for (int i = 0; i < mass_lights.Length; i++)
            {
                Add(mass_lights[i] = new VertexLight(clr, 1, 24, 48));
            }
        }

        base.CreateLight();
    }

    public override void Update()
    {
        if (!is_active)
            return;

        base.Update();

        if (state == PelletState.Waiting)
        {
            // had_sound latches, so the sound and the strip start once per charge; the latch
            // resets when timer_shoot is above 0.8 again.
            if (timer_shoot < 0.8f && !had_sound)
            {
                Audio.Play("event:/portal/pellet/energy_charging");
                // The strip starts 32 pixels out along the aim.
                rect_position = 32;
                is_show_rect = true;
                had_sound = true;
            }
        }

        if (is_show_rect)
        {
            rect_timer += Engine.DeltaTime;
            // The strip moves 6 pixels every 0.02 s.
            if (rect_timer >= 0.02f)
            {
                rect_timer -= 0.02f;
                rect_position += 6;
            }
        }

        if (timer_shoot > 0.8f)
            had_sound = false;

        // && binds tighter than ||, so aiming runs either while waiting with timer_shoot above 1
        // or whenever timer_shoot_after is below 0.75.
        if (state == PelletState.Waiting && timer_shoot > 1f || timer_shoot_after < 0.75f) //не доворачивать за лучом
        {
            if (player != null)
            {
                if (player.Center != player_center)
                {
                    // The angle to the player is wrapped into angle_center ± π before clamping;
                    // for example, with center 0 an angle of 3π/2 becomes −π/2.
                    angle_dest = Calc.Angle(player.Center - Center); while (angle_dest < angle_center - MathF.PI) angle_dest += MathF.PI * 2;
                    while (angle_dest > angle_center + MathF.PI) angle_dest -= MathF.PI * 2;

                    if (angle_dest < angle_center - angle_scatter) angle_dest = angle_center - angle_scatter;
                    if (angle_dest > angle_center + angle_scatter) angle_dest = angle_center + angle_scatter;

                    while (angle < angle_dest - MathF.PI) angle += MathF.PI * 2;
                    while (angle > angle_dest + MathF.PI) angle -= MathF.PI * 2;
                }

                player_center = player.Center;
            }
            if (angle != angle_dest)
            {
                // Snaps to the target once the gap is smaller than one step, so the angle cannot
                // overshoot; at 90°/s and 60 fps a step is 1.5°.
                if (MathF.Abs(angle_dest - angle) < rotate_speed * MathF.PI / 180f * Engine.DeltaTime)
                    angle = angle_dest;
                else
                    angle += MathF.Sign(angle_dest - angle) * rotate_speed * MathF.PI / 180f * Engine.DeltaTime;

                SetAngle(angle);
            }
        }

        // Rails brighten at 2 per second, taking 0.45 s from 0.1 to full. Later they dim at 1/0.28
        // per second and stop once at or below 0.24.
        if (state == PelletState.Waiting && timer_shoot <= 1 && alpha_rails < 1) //полная яркость для лучей замысленно в последнюю секунду зарядки
            alpha_rails += Engine.DeltaTime / 0.5f;
        else if (timer_shoot_after < 1 && alpha_rails > 0.24f)
            alpha_rails -= Engine.DeltaTime / 0.28f;
    }

    public override void Render()
    {
        base.Render();

        if (is_active || is_light_created)
        {
            // The rails run 3 pixels either side of the aim, from 16 to 320 pixels out.
            Draw.Line(Center + 16 * direction - 3 * perp, Center + 320f * direction - 3 * perp, Color.OrangeRed * alpha_rails);
            Draw.Line(Center + 16 * direction + 3 * perp, Center + 320f * direction + 3 * perp, Color.OrangeRed * alpha_rails);

            // Two triangles forming the quad between the rails, drawn as a faint filled beam.
            VertexPositionColor[] verts = new VertexPositionColor[6];
            float alpha = 0.2f;
            verts[0] = new VertexPositionColor(new Vector3(Center + 16 * direction - 3 * perp, 0f), Color.OrangeRed * alpha);
            verts[1] = new VertexPositionColor(new Vector3(Center + 16 * direction + 3 * perp, 0f), Color.OrangeRed * alpha);
            verts[2] = new VertexPositionColor(new Vector3(Center + 320 * direction + 3 * perp, 0f), Color.OrangeRed * alpha);

            verts[3] = new VertexPositionColor(new Vector3(Center + 320 * direction + 3 * perp, 0f), Color.OrangeRed * alpha);
            verts[4] = new VertexPositionColor(new Vector3(Center + 320 * direction - 3 * perp, 0f), Color.OrangeRed * alpha);
            verts[5] = new VertexPositionColor(new Vector3(Center + 16 * direction - 3 * perp, 0f), Color.OrangeRed * alpha);

            // Ending the gameplay batch lets the raw vertices draw in the camera's space in order
            // with the sprites; Begin then restores the batch for later drawing.
            GameplayRenderer.End();

            GFX.DrawVertices(level.Camera.Matrix, verts, verts.Length);

            GameplayRenderer.Begin();
            if (is_show_rect)
            {
                // Eight markers trailing 3 pixels apart, shrinking by 0.12 each (scale 1.0 down to
                // 0.16), turned to lie across the beam.
                for(int i = 0; i < 8; i++)
                    texture_rect.DrawCentered(Center + (rect_position - 3 * i) * direction, Color.OrangeRed, 1f - 0.12f * i, angle + MathF.PI/2);
            }
        }
    }

    public override void SetAngle(float angle)
    {
        base.SetAngle(angle);
        if (mass_lights != null)
        {
            for (int i = 0; i < Math.Min(8, mass_lights.Length); i++)
            {
                // Lights sit at 32, 64, … 256 pixels along the angle, relative to the entity.
                mass_lights[i].Position = Calc.AngleToVector(angle, 32 + 32 * i);
            }
        }
    }

    public override void Activate()
    {
        // Repeated activations are ignored, so base.Activate runs only once.
        if (is_active)
            return;

        base.Activate();
        is_active = true;
    }

    protected override string GetImageFilename { get { return "adv"; } }
}
