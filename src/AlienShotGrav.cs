/*
 * Makes a boss shot whose speed changes each frame by a constant gravity vector until the shot is
 * reflected.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel;

internal class AlienShotGrav : BossShot
{
    // гравитация
    private Vector2 grav;
    public AlienShotGrav(Vector2 position, Vector2 speed, Vector2 grav, BulletTypeEnum type, string walls_behaviour = "") : base(position, speed, type, walls_behaviour, false)
    {
        this.grav = grav;
    }

    public override void Update()
    {
        base.Update();
        if (!is_reflected)
        {
            // This step is scaled by time. With a gravity of (0,300) and a 1/60 s frame, the shot
            // gains 5 units of downward speed each frame.
            Speed += grav * Engine.DeltaTime;
        }
    }
}
