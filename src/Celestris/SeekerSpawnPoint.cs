/*
 * Spawns a limited number of Seeker enemies one at a time, each after a 3.6-second warning that is
 * driven by the countdown in delay. While the countdown runs, four crystal images circle the spawn
 * point, displacement bursts and a warning sound play, and Render draws a shrinking aim marker.
 * Update then waits until the current seeker is gone from the level. It either decrements
 * count_seekers and restarts the countdown, or removes this entity once the count runs out.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Linq;

namespace Celeste.Mod.BelveRel.Celestris
{
	[CustomEntity("BelveRel/SeekerSpawnPoint")]
	class SeekerSpawnPoint : Entity
	{
		Level level;
		Player player;
		Seeker seeker;
		MTexture texture_aim;
		Image[] mass_images;

		int player_dx;
		int player_dy;
		/// <summary>
		/// Seekers left to spawn. The entity removes itself when this reaches zero or below, so a
		/// value of 0 or less still yields one seeker.
		/// </summary>
		int count_seekers;
		float angle;
		float radius_sin;
		float burst_timer;
		/// <summary>
		/// Seconds until the next spawn. Update stages the warning at the 3, 1.6, 1.2 and 0
		/// thresholds.
		/// </summary>
		float delay;
		float scale_aim;
		bool is_show_aim;
		bool is_move_to_player;
		bool is_seeker_created;
		bool is_render;


		public SeekerSpawnPoint(EntityData data, Vector2 offset) : base(data.Position + offset)
		{
			MTexture texture_mass = GFX.Game["danger/crystal/bg_purple00"];
			texture_aim = GFX.Game["Evidence02/objects_mitaro/seeker_aim"];
			is_move_to_player = data.Bool("moveToPlayer", true);
			player_dx = data.Int("playerDX", 0);
			player_dy = data.Int("playerDY", 0);
			count_seekers = data.Int("countSeekers", 3);

			mass_images = new Image[4];
			for (int i = 0; i < mass_images.Length; i++)
			{
				mass_images[i] = new Image(texture_mass);
				mass_images[i].Position = Calc.AngleToVector(i * MathHelper.PiOver2, 16f);
				mass_images[i].Origin = new Vector2(12, 12);
				mass_images[i].Scale = new Vector2(1.6f, 1.6f);
				mass_images[i].Color = Color.White * 0.5f;
				Add(mass_images[i]);
			}

			// These starting values are restored in Update after each seeker is gone, so every
			// cycle repeats the same timeline.
			is_render = false;
			delay = 3.6f;
			scale_aim = 1f;
		}

		public override void Awake(Scene scene)
		{
			base.Awake(scene);
			level = scene as Level;
			player = level.Tracker.GetEntity<Player>();
		}

		public override void Update()
		{
			base.Update();
			// Everything, including the countdown, freezes while Methods.PlayerCanMove returns
			// false.
			if (!Methods.PlayerCanMove(player)) return;

			if (is_seeker_created)
			{
				// A seeker that has left the level counts as finished. With countSeekers 3, the
				// third loss removes the spawner.
				if (seeker == null || !this.level.Contains(seeker))
				{
					count_seekers--;
					if(count_seekers <= 0)
					{
						RemoveSelf();
						return;
					}
					seeker = null;
					is_seeker_created = false;
					is_show_aim = false;
					scale_aim = 1;
					delay = 3.6f;
				}
			}
			else
			{
				delay -= Engine.DeltaTime;
				// After 0.6 seconds (3.6 down to 3) the ring appears and may jump to the player's
				// center plus the offset, so each cycle aims at the player's position at that
				// moment.
				if (!is_render && delay <= 3)
				{
					if (is_move_to_player) Position = player.Center + new Vector2(player_dx, player_dy);
					is_render = true;
				}
				if (is_render)
				{
					angle += Engine.DeltaTime * 6;
					radius_sin += Engine.DeltaTime * 8;
					// The ring spins at 6 radians per second while its radius swings between 8 and
					// 16 pixels.
					float radius = 12 + (float)Math.Sin(radius_sin) * 4;
					for(int i = 0; i < mass_images.Length; i++)
					{
						mass_images[i].Position = Calc.AngleToVector(angle + i * MathHelper.PiOver2, radius);
					}
					// During the last 1.6 seconds each image emits a burst every 0.18 seconds.
					if(delay <= 1.6f)
					{
						burst_timer += Engine.DeltaTime;
						if (burst_timer >= 0.18f)
						{
							burst_timer = 0;
							foreach (Image image in mass_images)
							{
                                level.Displacement.AddBurst(Center + image.Position, 0.4f, 8f, 32f, 0.5f, Ease.QuadOut, Ease.QuadOut);
							}
						}
					}

					if (!is_show_aim && delay <= 1.2f)
					{
						Audio.Play("event:/mitaro/th_warning");
						is_show_aim = true;
					}
					// At 1/0.3 per second, the scale falls from 1 to about 0.4 in roughly 0.18
					// seconds and then holds.
					if (is_show_aim && scale_aim > 0.4f)
					{
                        scale_aim -= Engine.DeltaTime / 0.3f;
					}
				}
				if (delay <= 0)
				{
					is_seeker_created = true;
					// Clearing is_render hides the ring and aim as the seeker appears. The
					// seeker's four points lie 40 pixels right, left, below and above the spawn
					// point.
					is_render = false;
                    level.Displacement.AddBurst(Center, 0.4f, 16, 64f, 0.5f, Ease.QuadOut, Ease.QuadOut);
                    seeker = new Seeker(Position, new Vector2[]
					{
						Position + new Vector2(40, 0),
						Position + new Vector2(-40, 0),
						Position + new Vector2(0, 40),
						Position + new Vector2(0, -40),
					});
					level.Add(seeker);
				}
			}
		}

		public override void Render()
		{
			if (is_render)
			{
				base.Render();
				if (is_show_aim)
				{
					texture_aim.Draw(Position, new Vector2(25, 25), Color.White, scale_aim);
                }
			}
        }
	}
}
