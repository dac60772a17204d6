/*
 * Runs a small projectile that flies under gravity, spins and trails coloured steam, and explodes
 * on its first collision with a solid or when it is squished. Explode acts on everything within
 * radius. It launches the player and refills their dash, removes or destroys nearby spinners,
 * pushes holdables and pellet shots away from its center, then spawns debris particles, a sound
 * and a displacement burst before removing itself. A LemonExplodePreventTrigger covering the
 * center can name object kinds that the blast leaves out or, for holdables and pellets, pushes
 * with the trigger's power factor. The level is cached in Added, so Update expects a Level scene.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline;

class ExplosiveLemon : Actor
{
    private Level level;
    private MTexture texture;

    /// <summary>
    /// Unit vector of the launch speed, fixed in the constructor; it does not follow the path as
    /// gravity bends it.
    /// </summary>
    private Vector2 direction;

    /// <summary>
    /// Velocity in pixels per second; Update adds 200 to Y every second.
    /// </summary>
    private Vector2 speed;

    /// <summary>
    /// Speed added to each pushed holdable or pellet shot, before the trigger factor multiplies it.
    /// </summary>
    private float power;
    /// <summary>
    /// Blast reach in pixels, compared with the distance from center to center.
    /// </summary>
    private float radius;

    /// <summary>
    /// Seconds since the lemon was added, summed up in Update.
    /// </summary>
    private float lifetime;

    private float angle;
    /// <summary>
    /// Spin rate in radians per second, picked once per lemon; angle is the current sprite rotation
    /// it drives.
    /// </summary>
    private float angle_del;

    public ExplosiveLemon(Vector2 center, Vector2 speed, float power, float radius) : base(center)
    {
        this.speed = speed;
        this.direction = Vector2.Normalize(speed);

        this.power = power;
        this.radius = radius;

        // Random value in [0, 2π), so each lemon turns at its own rate.
        angle_del = Calc.NextAngle(Calc.Random);

        texture = GFX.Game["Evidence02/objects_portal/explosive_lemon/idle00"];

        // A 2×2 box offset by −1 on each axis, so Position and Center are the same point.
        Collider = new Hitbox(2, 2, -1, -1);
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        // Cached for the particle trail and the bounds check; Explode looks the level up again
        // itself.
        level = scene as Level;
    }

    public override void Update()
    {
        base.Update();

        // A wall hit has exploded the lemon, so it does not move on into the floor as well.
        if (MoveH(speed.X * Engine.DeltaTime, onCollideWall))
            return;
        // A floor or ceiling hit explodes the lemon through the same callback.
        MoveV(speed.Y * Engine.DeltaTime, onCollideWall);

        // Gravity is added after moving, so the first frame uses the launch speed unchanged.
        speed.Y += 200f * Engine.DeltaTime;

        angle += angle_del * Engine.DeltaTime;

        lifetime += Engine.DeltaTime;

        // True whenever scene time crosses a multiple of 0.01 s, which happens every frame when
        // frames last longer than that.
        if (Scene.OnInterval(0.01f))
        {
            Color clr = mass_clr[Calc.Random.Next(0, mass_clr.Length)];
            level.ParticlesFG.Emit(ParticleTypes.Steam, this.Center, clr);
        }

        // Leaving the level bounds removes the lemon without an explosion.
        if (!level.IsInBounds(this.Center))
        {
            RemoveSelf();
        }
    }

    /// <summary>
    /// Shared by the trail and the debris; repeated entries weight the random pick, so yellow comes
    /// up 3 times in 8.
    /// </summary>
    private static Color[] mass_clr = new Color[]{ Color.Yellow, Color.Yellow, Color.Yellow,
                                                Color.LightYellow, Color.OrangeRed, Color.OrangeRed, Color.Red, Color.DarkRed};


    /// <summary>
    /// Collision callback for both axes. It explodes first, then acts on the solid that was hit:
    /// FieldGlass takes a huge damage value, a DashBlock breaks, and a TetrisBlock is destroyed.
    /// </summary>
    protected void onCollideWall(CollisionData data)
    {
        Explode(data.Direction);

        if (data.Hit is FieldGlass)
            (data.Hit as FieldGlass)!.TakeDamage(9999999f);

        if (data.Hit is DashBlock)
            (data.Hit as DashBlock)!.Break(Center, new(0, 1), true, true);

        if (data.Hit is TetrisBlock)
        {
            TetrisBlock block = (data.Hit as TetrisBlock)!;
            CelestrisGridEntity? grid = block.GetGrid;
            // A block with no grid is still destroyed; one with a grid is first taken out of it
            // and the grid's tiles rebuilt.
            if (grid != null)
            {
                grid.RemoveBlock(block);
                grid.CreateTilegrid();
            }
            block.Destroy();
        }
    }


    /// <summary>
    /// Being crushed also explodes the lemon, and the squish direction sets which way the debris
    /// spreads.
    /// </summary>
    protected override void OnSquish(CollisionData data)
    {
        base.OnSquish(data);
        Explode(data.Direction);
    }

    public override void Render()
    {
        base.Render();

        texture.DrawCentered(this.Center, Color.White, 1f, angle);
    }

    /// <summary>
    /// Spreads the debris against the current flight direction.
    /// </summary>
    public void Explode()
    {
        Explode(Vector2.Normalize(speed));
    }

    public void Explode(Vector2 collide_direction)
    {
        Level level = this.SceneAs<Level>();

        // The first trigger whose rectangle holds the truncated center supplies the exclusion list
        // and the power factor; with no trigger the list is empty, so nothing is left out.
        LemonExplodePreventTrigger? trigger = level.Entities.FindAll<LemonExplodePreventTrigger>().FirstOrDefault(t => t.GetRect.Contains(new Point((int)Center.X, (int)Center.Y)));

        // The list is matched by substring; "cube" is matched as a whole name, apart from
        // "cubeOnButton".
        string list = trigger == null ? "" : trigger.GetListObjects;

        if (!list.Contains("player"))
        {
            Player? player = level.Tracker.GetEntity<Player>();
            if (player != null)
            {
                // A player within radius gets a dash refill and an explosion launch away from the
                // lemon's center.
                if (Vector2.Distance(Center, player.Center) <= radius)
                {
                    player.RefillDash();
                    player.ExplodeLaunch(Center, false, false);
                }
            }
        }

        if (!list.Contains("spinner"))
        {
            List<DustStaticSpinner> mass_dust = level.Entities.FindAll<DustStaticSpinner>()
                                                         .FindAll(t => Vector2.Distance(Center, t.Center) <= radius);


            foreach (DustStaticSpinner spin in mass_dust)
            {
                // Dust spinners in range are removed at once, with no destruction effect.
                spin.RemoveSelf();
            }
        }
        if (!list.Contains("dustbunny"))
        {
            List<CrystalStaticSpinner> mass_dustbunny = level.Entities.FindAll<CrystalStaticSpinner>()
                                                         .FindAll(t => Vector2.Distance(Center, t.Center) <= radius);

            foreach (CrystalStaticSpinner spin in mass_dustbunny)
            {
                //спинер это не removeSelf
                spin.Destroy(false);
            }
        }

        // Only holdables whose GetState is 0 and that lie within radius are pushed.
        List<IHoldable> mass = level.Entities.FindAll<IHoldable>()
                                             .FindAll(t => t.GetState == 0 && Vector2.Distance(Center, t.Center) <= radius);

        foreach (IHoldable holdable in mass)
        {
            // Push multiplier: 1 unless the trigger lists this holdable's kind. For example, with
            // power 300 and a factor of 0.5, the holdable gains 150 px/s away from the lemon.
            float count = 1f;
            if ((((list + ";").Contains(";cube;") && holdable is Cube) ||
                (list.Contains("turret") && holdable is Turret) ||                                     //тоже самое с компанионом
                (list.Contains("turret") && holdable is TurretCompanion) ||
                list.Contains("cubeOnButton") && holdable is Cube && level.Entities.FindAll<Button>().Exists(t => t.GetCollider.Collide(holdable!)))
                && trigger != null)
            {
                count = trigger!.GetExplodePowerKoef;
            }

            // A nearly resting holdable (speed under 12) with no solid 8 pixels above it is lifted
            // 2 pixels before the push.
            if (Math.Abs(holdable.GetSpeed.Length()) < 12 && Math.Abs(holdable.GetSpeed.Y) < 12 &&
                    !level.CollideCheck<Solid>(holdable.Position + new Vector2(0, -8)))
                holdable.Position.Y -= 2;

            // A turret that is not already dead is made to explode as well as being pushed.
            if (holdable is Turret && !(holdable as Turret)!.isKindaDead)
                (holdable as Turret)!.Explode(9);


            // Added to the object's current speed along the line from the lemon's center to the
            // object's center.
            holdable.GetSpeed += power * count * Vector2.Normalize(holdable.Center - Center);
        }

        List<PelletShot> mass_pellets = level.Entities.FindAll<PelletShot>()
                                                      .FindAll(t => Vector2.Distance(Center, t.Center) <= radius);

        foreach (PelletShot shot in mass_pellets)
        {
            // Every pellet shot in range uses the trigger factor once the list contains "pellet";
            // there is no further type check.
            float count = list.Contains("pellet") && trigger != null ? trigger.GetExplodePowerKoef : 1f;
            shot.GetSpeed += power * count * Vector2.Normalize(shot.Center - Center);
        }


        // Eleven debris pieces. Each heads within ±90° of the reversed collision direction at
        // 100–199 px/s, and piece i lives 0.3 + 0.2·i s before fading, so the last piece waits 2.3
        // s.
        for (int i = 0; i < 11; i++)
        {
            float rot = Calc.Angle(-collide_direction) + MathF.PI / 2f * (-1 + Calc.NextFloat(Calc.Random, 2));
            float speed = Calc.Random.Next(100, 200);
            float ttl = 0.3f + 0.2f * i;

            // The starting alpha of 0.5 means each piece fades out over a further 0.5 s after its
            // ttl ends.
            level.Add(new ExplosiveLemonParticle(Center, Calc.AngleToVector(rot, speed), mass_clr[Calc.Random.Next(0, mass_clr.Length)], ttl, 0.5f));
        }

        Audio.Play("event:/new_content/game/10_farewell/puffer_splode");
        level.Displacement.AddBurst(Center, 0.6f, 8f, 64f, 1f, Ease.QuadOut, Ease.QuadOut);

        // The lemon ends here on every explosion path.
        this.RemoveSelf();
    }

}
