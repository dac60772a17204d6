/*
 * Makes an accelerating shot that waits at rest until Activate or Reflect is called. Until then
 * the whole update chain is skipped.
 */
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel;

internal class AlienShotAccelActivate : AlienShotAccel
{
    private Vector2 base_speed;
    private bool is_activated;
    public AlienShotAccelActivate(Vector2 position, Vector2 speed, BulletTypeEnum type, float accel_koef, float speed_max, string walls_behaviour = "") : base(position, speed, type, accel_koef, speed_max, walls_behaviour)
    {
        // The constructor saves the launch speed so that Activate can restore it.
        base_speed = Speed;
		Speed = Vector2.Zero;
    }

    public override void Update()
    {
        // While inactive the shot does not run base updates, so it neither moves nor accelerates.
        if (is_activated)
            base.Update();
    }
    public void Activate()
    {
        Speed = base_speed;
        is_activated = true;
    }

    public override void Reflect(Vector2 speed_new, float power = 0)
    {
        base.Reflect(speed_new, power);
        // A reflected shot becomes active even if Activate was never called.
        is_activated = true;
    }
}
