/*
 * Makes a boss shot whose speed grows by a fixed factor every frame until it reaches a maximum.
 * Reflected shots stop growing.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel;

internal class AlienShotAccel : BossShot
{
    // политика ускорения
    private float accel_koef, speed_max;
    bool is_accelerated;
    public AlienShotAccel(Vector2 position, Vector2 speed, BulletTypeEnum type, float accel_koef, float speed_max, string walls_behaviour = "")
        : base(position, speed, type, walls_behaviour, false)
    {
        this.accel_koef = accel_koef;
        this.speed_max = speed_max;
        is_accelerated = true;
    }

    public override void Update()
    {
		base.Update();
        if (!is_reflected && is_accelerated)
        {
            // The factor is applied once per frame and is not scaled by time. From 100 with a
            // factor of 1.05, the speed passes 200 after 15 frames.
            Speed *= accel_koef;
            // Once the limit is reached the flag stays false, so the shot never accelerates again.
            if (Speed.Length() >= speed_max) 
                is_accelerated = false;
        }
    }
}
