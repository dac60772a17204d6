using System;
using System.Collections;
using System.Reflection;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using Celeste.Mod.Kelper;

namespace Celeste.Mod.BelveRel;

/// <summary>
/// The Radiance. Once its activation flag is set (or at once when it has none) it teleports
/// between its position and its nodes and attacks with beams, swords and homing orbs. Nail hits
/// wound it: after hitsPhase1 hits comes phase 2 (flagPhase2 is set, the boss moves to its last
/// node and attacks with beams and orbs only) and after hitsPhase2 more the final cutscene. The
/// Radiance_SkipPhase2 setting goes from phase 1 straight to the final cutscene.
/// </summary>
[CustomEntity("BelveRel/HKRadianceBoss")]
class HKRadianceBoss : Entity
{
    public string GetActivationFlag => flag_activation;

    private Level level;
    private Player player;
    private Sprite sprite;
    private Vector2[] positions;
    private string flag_activation, flag_phase2;
    private int hits_phase1, hits_phase2, hits;
    private float radius, attack_delay, timer_hit;
    /// <summary>
    /// 0 waits for the flag, 1 and 2 are the phases, 3 is the final cutscene.
    /// </summary>
    private int phase;

    public HKRadianceBoss(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Add(sprite = GFX.SpriteBank.Create(data.Attr("sprite", "HollowKnight_Radiance")));
        flag_activation = data.Attr("activationFlag", "radiance_boss");
        flag_phase2 = data.Attr("flagPhase2", "radiance_phase2");
        hits_phase1 = data.Int("hitsPhase1", 24);
        hits_phase2 = data.Int("hitsPhase2", 12);
        radius = data.Float("radius", 32f);
        attack_delay = data.Float("attackDelay", 1.2f);
        Collider = new Hitbox(2 * radius, 2 * radius, -radius, -radius);
        // The teleport spots: the boss's own position and every node. In phase 2 it rises to the
        // last one.
        positions = new Vector2[data.Nodes.Length + 1];
        positions[0] = Position;
        for (int i = 0; i < data.Nodes.Length; i++)
        {
            positions[i + 1] = data.Nodes[i] + offset;
        }
        Depth = -9999;
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        level = SceneAs<Level>();
        player = level.Tracker.GetEntity<Player>();
        if (BelveRelModule.KelperLoaded)
        {
            // As with Marmu, one static handler serves every Radiance in the level.
            MethodInfo info = typeof(HKRadianceBoss).GetMethod(nameof(HitFromNail), BindingFlags.Static | BindingFlags.NonPublic);
            Add(KelperAPI.CreateNailCollider(info.CreateDelegate(typeof(Action<Player, Vector2>))));
        }
    }

    public void PlayAnimationIfExists(string id)
    {
        if (sprite.Has(id)) sprite.Play(id);
    }

    public override void Update()
    {
        base.Update();
        if (timer_hit > 0f) timer_hit -= Engine.DeltaTime;
        if (phase == 0 && (flag_activation == "" || level.Session.GetFlag(flag_activation)))
        {
            phase = 1;
            Add(new Coroutine(AttackLoop()));
        }
    }

    private static void HitFromNail(Player player, Vector2 dir)
    {
        foreach (HKRadianceBoss boss in player.SceneAs<Level>().Entities.FindAll<HKRadianceBoss>())
        {
            // A swing counts when the point 16 px along it lies within the boss's radius, at most
            // once every 0.2 s.
            if ((boss.phase == 1 || boss.phase == 2) && boss.timer_hit <= 0f && Vector2.Distance(player.Center + 16f * dir, boss.Center) <= boss.radius)
            {
                boss.timer_hit = 0.2f;
                boss.hits++;
                Audio.Play(SoundController.HK_RADIANCE_HIT, boss.Center);
                boss.CheckPhase();
            }
        }
    }

    private void CheckPhase()
    {
        if (phase == 1 && hits >= hits_phase1)
        {
            if (BelveRelModule.Settings.Radiance_SkipPhase2)
            {
                StartFinal();
                return;
            }
            phase = 2;
            hits = 0;
            if (flag_phase2 != "") level.Session.SetFlag(flag_phase2);
            Position = positions[positions.Length - 1];
        }
        else if (phase == 2 && hits >= hits_phase2)
        {
            StartFinal();
        }
    }

    private void StartFinal()
    {
        phase = 3;
        player = level.Tracker.GetEntity<Player>();
        if (player != null)
        {
            level.Add(new HKRadiance_FinalCutscene(player, this));
        }
    }

    private IEnumerator AttackLoop()
    {
        while (phase == 1 || phase == 2)
        {
            player = level.Tracker.GetEntity<Player>();
            if (player == null || player.Dead)
            {
                yield return null;
                continue;
            }
            // Phase 1 teleports among all spots but the last (the phase 2 spot), when there are
            // several.
            if (phase == 1 && positions.Length > 2)
            {
                Position = positions[Calc.Random.Next(0, positions.Length - 1)];
            }
            int attack = phase == 1 ? Calc.Random.Next(0, 4) : 2 * Calc.Random.Next(0, 2);
            switch (attack)
            {
                case 0: AttackBeams(); break;
                case 1: AttackSwordRain(); break;
                case 2: AttackOrbs(); break;
                case 3: AttackSwordWall(); break;
            }
            yield return attack_delay + 1.6f;
        }
    }

    /// <summary>
    /// Eight beams from the centre, evenly spread from a random starting angle.
    /// </summary>
    private void AttackBeams()
    {
        float start = Calc.NextAngle(Calc.Random);
        for (int i = 0; i < 8; i++)
        {
            level.Add(new HKRadianceBeam(Center, start + i * MathExt.PI2 / 8f, i == 0));
        }
    }

    /// <summary>
    /// Vertical swords along the top of the room, 32 px apart, falling one after another.
    /// </summary>
    private void AttackSwordRain()
    {
        Audio.Play(SoundController.HK_RADIANCE_SWORD, Center);
        int count = level.Bounds.Width / 32;
        for (int i = 0; i < count; i++)
        {
            Vector2 pos = new Vector2(level.Bounds.Left + 16 + 32 * i, level.Bounds.Top + 24);
            level.Add(new HKRadianceSword(pos, new Vector2(0f, 240f), 0.6f + 0.08f * i, "Vertical"));
        }
    }

    /// <summary>
    /// Horizontal swords from the side away from the player, at and around the player's height.
    /// </summary>
    private void AttackSwordWall()
    {
        Audio.Play(SoundController.HK_RADIANCE_SWORD, Center);
        bool from_left = player.CenterX > level.Bounds.Center.X;
        float x = from_left ? level.Bounds.Left + 20 : level.Bounds.Right - 20;
        for (int i = -2; i <= 2; i++)
        {
            Vector2 pos = new Vector2(x, player.CenterY + 24 * i);
            level.Add(new HKRadianceSword(pos, new Vector2(from_left ? 300f : -300f, 0f), 0.8f + 0.15f * Math.Abs(i), "Horizontal"));
        }
    }

    /// <summary>
    /// Three homing orbs thrown out from the centre.
    /// </summary>
    private void AttackOrbs()
    {
        Audio.Play(SoundController.HK_RADIANCE_BULLET, Center);
        for (int i = 0; i < 3; i++)
        {
            level.Add(new HKRadianceAttractiveBullet(Center, Calc.AngleToVector(-MathExt.PI2 / 4f + (i - 1) * 0.8f, 120f)));
        }
    }
}

/// <summary>
/// A sprite particle that drifts at its speed, slowing down, and fades out over its time to live.
/// </summary>
class HKRadianceParticle : Entity
{
    private Vector2 speed;
    private Color color;
    private float scale, alpha, ttl, ttl_start;
    private MTexture texture;

    public HKRadianceParticle(Vector2 position, Vector2 speed, Color color, float scale, float alpha, float ttl, string texture) : base(position)
    {
        this.speed = speed;
        this.color = color;
        this.scale = scale;
        this.alpha = alpha;
        this.ttl = ttl_start = ttl;
        this.texture = GFX.Game[texture];
        Depth = -9999990;
    }

    public override void Update()
    {
        base.Update();
        Position += speed * Engine.DeltaTime;
        speed *= 0.98f;
        ttl -= Engine.DeltaTime;
        if (ttl <= 0f) RemoveSelf();
    }

    public override void Render()
    {
        base.Render();
        texture.DrawCentered(Position, color * (alpha * Math.Max(0f, ttl / ttl_start)), scale, 0f);
    }
}
