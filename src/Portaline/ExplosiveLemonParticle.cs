/*
 * Draws one spinning debris piece from a lemon explosion. It moves by its own velocity under 360
 * px/s² gravity and ignores collisions. Once ttl runs out it fades alpha by 1 per second and
 * removes itself when alpha drops below zero.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework.Graphics;

namespace Celeste.Mod.BelveRel.Portaline;

class ExplosiveLemonParticle : Entity
{
    private Vector2 speed;
    private Color color;

    private float angle;
    private float angle_del;
    private float ttl;
    private float alpha;

    /// <summary>
    /// Loaded once for the whole class and shared by every particle.
    /// </summary>
    private static MTexture texture = GFX.Game["Evidence02/objects_portal/explosive_lemon/particle00"];
    public ExplosiveLemonParticle(Vector2 position, Vector2 speed, Color color, float ttl, float alpha) : base(position)
    {
        this.speed = speed;
        this.color = color;
        this.ttl = ttl;
        this.alpha = alpha;

        angle = Calc.NextAngle(Calc.Random);
        angle_del = Calc.NextAngle(Calc.Random);
    }

    public override void Update()
    {
        base.Update();

        Position += speed * Engine.DeltaTime;

        speed.Y += 360f * Engine.DeltaTime;

        angle += angle_del * Engine.DeltaTime;

        ttl -= Engine.DeltaTime;

        if(ttl < 0)
        {
            alpha -= Engine.DeltaTime;
            if (alpha < 0)
                this.RemoveSelf();
        }
    }

    public override void Render()
    {
        base.Render();

        // Scaling the colour by alpha fades the tint toward transparent.
        texture.DrawCentered(this.Center, color * alpha, 1f, angle);
    }
}
