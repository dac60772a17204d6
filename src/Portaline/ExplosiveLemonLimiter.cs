/*
 * Shows a heat gauge under the player and meters a repeated action. TryAddValue adds one step of
 * heat and succeeds only while the total stays at or below 1. After each accepted step, Update
 * waits delay seconds and then drains the gauge at 1/period per second. When the optional session
 * flag is unset, the gauge is inactive: TryAddValue always succeeds and Render draws nothing. The
 * bar goes from green to red, and an OVERHEAT label appears once another step would no longer fit.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("BelveRel/ExplosiveLemonLimiter")]
public class ExplosiveLemonLimiter : Entity
{
    private Player player;

    /// <summary>
    /// Bar width in pixels, from "size" (default 24); the height is fixed at 4.
    /// </summary>
    private int width;
    private int height;

    /// <summary>
    /// Pixel width of the OVERHEAT label, used to center it over the player.
    /// </summary>
    private int width_label;

    /// <summary>
    /// Heat level in [0, 1]; it is also the fraction of the bar that is filled.
    /// </summary>
    private float value;

    private float step;         //кол-во за 1 раз
    private float period;       //за какое время полностью заполнится
    private float delay;        //задержка обновления перед первым использованием
    /// <summary>
    /// Countdown that holds off draining after each accepted step.
    /// </summary>
    private float delay_cur;
    private string flag_only;
    private bool is_active;

    public ExplosiveLemonLimiter(EntityData data, Vector2 offset)
    {
        width = data.Int("size", 24);
        height = 4;

        step = data.Float("step", 0.3f);
        period = data.Float("period", 10);
        delay = data.Float("delay", 0.5f);
        flag_only = data.Attr("flagOnly", "");
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        Level level = scene as Level;
        // The player may be missing; Render then skips drawing.
        player = level!.Tracker.GetEntity<Player>()!;

        width_label = Methods.GetTextLength("OVERHEAT");

        // An empty flag name means always active; otherwise the flag is read again every frame in
        // Update.
        is_active = flag_only == "" || level!.Session.GetFlag(flag_only);

        Depth = -9999999;
    }

    public override void Update()
    {
        base.Update();

        if (flag_only != "")
            is_active = SceneAs<Level>()!.Session.GetFlag(flag_only);

        if (delay_cur > 0)
            delay_cur -= Engine.DeltaTime;
        else if (value > 0)
        {
            // For example, with period 10 a full gauge drains in 10 s, and one default step of 0.3
            // drains in 3 s.
            value -= Engine.DeltaTime / period;
            if (value < 0)
                value = 0;
        }
    }

    public override void Render()
    {
        if (is_active && player != null && value > 0)
        {
            float hue;
            // Green (120) below 0.3, red (0) once another step would not fit, linear in between:
            // with step 0.3 and value 0.5 this gives 120 − 120·0.2/0.4 = 60.
            if (value < 0.3)
                hue = 120;
            else if (value > 1 - step)
                hue = 0;
            else
                hue = 120 - 120 * (value - 0.3f) / (1 - step - 0.3f);

            int y = 8;
            // Centered horizontally on the player, with its top edge 8 + height/2 pixels below the
            // player's center.
            Draw.Rect(player.Center + new Vector2(-width, height) / 2f + new Vector2(0, y), width, height, Color.Black);
            Draw.Rect(player.Center + new Vector2(-width, height) / 2f + new Vector2(0, y), value * width, height, Methods.GetColorHSV(hue));
            Draw.HollowRect(player.Center + new Vector2(-width, height) / 2f + new Vector2(0, y), width, height, Color.White);

            if (value + step > 1)
                Methods.DrawText(player.Center + new Vector2(-width_label/2, -32), "OVERHEAT", Color.Red);
        }
    }

    public bool TryAddValue()
    {
        if (!is_active)
            return true;

        // With step 0.3 the gauge accepts three steps from empty (0.9); a fourth would reach 1.2,
        // so it is refused until the heat drains to 0.7.
        if (value + step <= 1)
        {
            value += step;
            delay_cur = delay;
            return true;
        }

        return false;
    }
}
