/*
 * Schedules one timed bullet attack around a fixed center point. The component starts its
 * coroutine once it is attached to an entity. The coroutine plays a sound, shows an aim sign and
 * draws a particle ring during the charge time. It then spawns bullets according to attack_type
 * and finally removes itself. The color patterns spawn bullets that hold still and only get their
 * new speeds after later passes. Removing the component cancels the coroutine.
 */
using Monocle;
using System.Collections;
using Microsoft.Xna.Framework;
using static Celeste.Mod.BelveRel.BelveRelModule;
using Celeste.Mod.HonlyHelper.Entities.SKN;

namespace Celeste.Mod.BelveRel;

internal class AlienAttackComponent : Component
{
    Player player;
    private Coroutine attack_coroutine;
    private Vector2 center;
    private Color particle_color;
    private string texture_color, attack_type;
    /// <summary>
    /// delay is counted down to zero by the coroutine, so each instance runs its attack only once.
    /// </summary>
    private float delay, delay_sign;
    private int id;

    /// <summary>
    /// The color is stored as a string, and "white" selects the five-color particle palette in
    /// place of one color.
    /// </summary>
    public AlienAttackComponent(Player player, Vector2 center, string attack_type, string texture_color = "white", float delay = 1.6f, float delay_sign = 0, int id = 0) : base(true, true)
    {
        this.player = player;
        this.center = center;
        this.attack_type = attack_type;
        this.texture_color = texture_color;
        // The color is not used for white, because the five-color palette takes its place.
        particle_color = texture_color == "white" ? Color.Transparent : Methods.GetColorFromString(texture_color);
        this.delay = delay;
        // A delay_sign of 0 makes the aim sign last exactly as long as the charge delay.
        this.delay_sign = delay_sign == 0 ? delay : delay_sign;
        this.id = id;
    }

    public override void Added(Entity entity)
    {
        base.Added(entity);
        // The coroutine is added to the entity, not to this component, so Removed has to cancel it
        // on its own.
        entity.Add(attack_coroutine = new Coroutine(AttackCoroutine()));
    }

    public override void Removed(Entity entity)
    {
        base.Removed(entity);
        // Cancels the attack if it is still running, so no more bullets spawn once the component
        // is gone.
        if (attack_coroutine != null && !attack_coroutine.Finished)
            attack_coroutine.Cancel();
    }

    private static Color[] mass_particle_colors = new Color[] { Color.Red, Color.Yellow, Color.ForestGreen, Color.RoyalBlue, Color.Violet };

    IEnumerator AttackCoroutine()
    {
        Level level = player?.SceneAs<Level>();
        // The coroutine exits at once if there is no live player in a level.
        if (player is null || player.Dead || level is null)
            yield break;
        float radius = 48;
        Audio.Play("event:/mitaro/th_powerup");
        Entity.Add(new AimSignComponent(center, "Evidence02/objects_mitaro/sign_aim_" + texture_color, delay_sign, radius / 44, true));
        while (delay > 0)
        {
            for (int i = 0; i < 5; i++)
            {
                // Five particles are spaced 72 degrees apart at radius 48. Their angle follows the
                // remaining delay, so the ring turns as the delay counts down.
                level.ParticlesFG.Emit(ParticleTypes.VentDust, center + Calc.AngleToVector(delay + i * 2 * float.Pi / 5, radius), texture_color == "white" ? mass_particle_colors[i] : particle_color);
            }
            delay -= Engine.DeltaTime;
            yield return null;
		}
		switch (attack_type)
		{
            case "FinalBattle01_Red":
            case "FinalBattle01_Green":
            case "FinalBattle01_Blue":
            case "FinalBattle01_StartRed":
            case "FinalBattle01_StartGreen":
            case "FinalBattle01_StartBlue":
            case "AlterBattle01_Red":
            case "AlterBattle01_Green":
            case "AlterBattle01_Blue":
            case "ExtendBattle01_Red":
            case "ExtendBattle01_Green":
            case "ExtendBattle01_Blue":
				string color = attack_type.Replace("FinalBattle01_", "").Replace("AlterBattle01_", "").Replace("ExtendBattle01_", "").Replace("Start", "");
                bool is_extend = attack_type.Contains("Extend");
                // Bullet counts are 48 for the Extend variants, 16 for Alter and 24 for the rest.
                int count_bullets = is_extend ? 48 : attack_type.Contains("Alter") ? 16 : 24;
                var mass_bullets = new AlienShotSlowdownActivate[count_bullets];
                BulletTypeEnum type = color == "Red" ? BulletTypeEnum.MarisaMagic : color == "Blue" ? BulletTypeEnum.MarisaHeart : color == "Green" ? BulletTypeEnum.MarisaStar : BulletTypeEnum.MarisaStarDark;
				for (int i = 0; i < count_bullets; i++)
				{
					// Odd indices point opposite even ones. With 24 bullets, i=0 points at 0, i=1
					// at π, i=2 at π/12 and i=3 at π/12+π. Together they make an even ring with a
					// step of 2π/count at speed 80.
					level.Add(mass_bullets[i] = new AlienShotSlowdownActivate(type, center, Calc.AngleToVector((i - i % 2) * float.Pi / count_bullets + (i % 2) * float.Pi, 80), 0.15f));
					if (i % 2 == 1)
					{
						Audio.Play("event:/mitaro/baddy_shot_standart");
						yield return 0.02f;
					}
				}
                if (!is_extend)
					yield return 0.8f - 0.05f * id;
				Color color_lines = Methods.GetColorFromString(color);
				for (int i = 0; i < count_bullets; i++)
                {
                    AlienShotSlowdownActivate t = mass_bullets[i];
					Vector2 speed = Vector2.One;
					// Red aims at the player at 360. Blue keeps its own direction at 240. Green
					// picks a random angle with a magnitude from 180 up to, but not including,
					// 360.
					switch (color)
					{
						case "Red":
							if (player == null)
								break;
							speed = 360 * Vector2.Normalize(player.Center - t.Center);
							break;
						case "Blue":
							speed = 240 * Vector2.Normalize(t.GetSpeed);
							break;
						case "Green":
							speed = Calc.AngleToVector(Calc.NextAngle(Methods.GetRandomizer()), Methods.GetRandomizer().Next(180, 360));
							break;
						default:
							break;
					}
                    if (attack_type.Contains("Extend"))
                    {
						speed *= 1.6f;
                    }
					t.GetSpeedNew = speed;
					// Each bullet gets a line along its new heading. Green lines use different
					// timing values from Red and Blue.
					level.Add(new VisualBossLine(color_lines, t.Center, speed.Angle(), t.Depth + 1, 1, color == "Green" ? 0.5f : 0.2f, color == "Green" ? 0.8f : 0.1f, color == "Green" ? 0.4f : 0.3f));
					if (i % 4 == 3)
						SoundController.PlaySoundFreakout();
                    if (i % 2 == 1)
						yield return 0.02f;
				}
                if (!is_extend)
					yield return 0.4f - 0.02f * id;
				Audio.Play("event:/mitaro/th_twinkle");
				for (int i = 0; i < count_bullets; i++)
				{
					mass_bullets[i].Activate();
					// Blue bullets all activate in the same frame. Other colors activate one pair
					// every 0.02 s.
					if (color != "Blue" && i % 2 == 1)
                        yield return 0.02f;
				}
                break;
            case "FinalBattle01_All":
                int count = 12;
                float timer_red = 2.1f, timer_all = 2.1f;
                var mass_multi_colors = new string[] { "Red", "Blue", "Green" };
                // There are twelve steps, 0.02 s apart. Each step fires two opposite directions,
                // π/12 apart from the last step, so all 24 directions are filled. Each direction
                // gets three rings at speeds 80, 105 and 130, and the middle ring is offset by
                // half a step. Every bullet picks a random color.
                for (int i = 0; i < count; i++)
                {
                    Audio.Play("event:/mitaro/baddy_shot_standart");
                    for (int x = 0; x < 2; x++)
                    {
                        for (int y = 0; y < 3; y++)
                        {
                            string multicolor = mass_multi_colors[Methods.GetRandomizer().Next(0, mass_multi_colors.Length)];
                            level.Add(new AlienShotSlowdownAction(multicolor == "Red" ? BulletTypeEnum.MarisaMagic : multicolor == "Green" ? BulletTypeEnum.MarisaStar : multicolor == "Blue" ? BulletTypeEnum.MarisaHeart : BulletTypeEnum.MarisaStarDark, center, Calc.AngleToVector(i * float.Pi / count + x * float.Pi + 0.5f * (y % 2) * float.Pi / count, 80 + 25 * y), "Sakuya" + multicolor, multicolor == "Red" ? timer_red : timer_all, 0.15f));
                        }
                    }
                    yield return 0.02f;
                }
                break;
            default:
                break;
        }
		RemoveSelf();
    }
}
