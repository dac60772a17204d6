/*
 * Defines bullet variants built on BossShot, plus a map-placed eye decoration. Each shot runs
 * base.Update first and then adjusts Speed, Center or sprite rotation, relying on the inherited
 * level, sprite and is_reflected state. Several shots slow down by a per-second factor and then
 * retarget once a timer runs out. AlienShotSlowdownActivate instead waits for an outside Activate
 * call. Another shot homes on a point and bursts into child shots, and the twist shots weave
 * sideways around a moving center. EyeAlien blinks on a random schedule and turns its pupil toward
 * the player.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.ModInterop;

using Celeste.Mod.Entities;

namespace Celeste.Mod.BelveRel
{
	class AlienShotSlowdownAction : BossShot
	{
		string action;
		float timer;
		float slowdown;

		public AlienShotSlowdownAction(BulletTypeEnum type, Vector2 position, Vector2 speed, string action, float timer = 1.2f, float slowdown = 0.15f)
			: base(position, speed, type, "", false)
		{
			this.timer = timer;
			this.slowdown = slowdown;
			this.action = action;
		}

		public override void Update()
		{
			base.Update();
			if (timer > 0f)
			{
				timer -= Engine.DeltaTime;
				// Multiplying by slowdown^DeltaTime each frame gives slowdown^(elapsed seconds)
				// whatever the frame rate. With the defaults (0.15 over 1.2 s), the shot keeps
				// about 0.15^1.2 ≈ 0.10 of its launch speed.
				this.Speed *= (float)(Math.Pow(slowdown, Engine.DeltaTime));
				// The action fires only on the frame the timer crosses zero. After that the timer
				// stays at or below zero, so the shot flies on at constant speed.
				if (timer <= 0f)
				{
					Player entity;
					// An action string matching no case leaves the shot at its slowed speed.
					switch (this.action)
					{
						case "SakuyaRed":
							entity = this.level.Tracker.GetEntity<Player>();
							if (entity != null) {
								Audio.Play("event:/mitaro/th_twinkle");
								// Aims at the player at 360 per second. With no player, no sound
								// plays and the slowed speed is kept.
								this.Speed = Calc.AngleToVector((Calc.Angle(entity.Center - this.Center)), 360f);
							}
							break;
						case "SakuyaBlue":
							Audio.Play("event:/mitaro/th_twinkle");
							this.Speed = Calc.AngleToVector(Calc.Angle(this.Speed), 240f);
							break;
						case "SakuyaGreen":
							Audio.Play("event:/mitaro/th_twinkle");
							// Random.Next excludes its upper bound, so the new speed is 180 to 359
							// in a random direction.
							this.Speed = Calc.AngleToVector(Calc.NextAngle(Methods.GetRandomizer()), Methods.GetRandomizer().Next(180, 360));
							break;
					}
				}
			}
		}
	}

	class AlienShotSlowdownActivate : BossShot
	{
		/// <summary>
		/// Stays Vector2.Zero until GetSpeedNew is set. Activating before that stops the shot dead.
		/// </summary>
		Vector2 speed_new;
		float slowdown;
		bool is_activated;

		public AlienShotSlowdownActivate(BulletTypeEnum type, Vector2 position, Vector2 speed, float slowdown = 0.15f)
			: base(position, speed, type, "", false)
		{
			this.slowdown = slowdown;
		}

		public override void Update()
		{
			base.Update();
			if (!is_activated)
				this.Speed *= (float)(Math.Pow(slowdown, Engine.DeltaTime));
		}

		/// <summary>
		/// Marking the shot activated here ends the slowdown. It also makes a later Activate a
		/// no-op, so the reflected speed is not overwritten.
		/// </summary>
		override public void Reflect(Vector2 speed_new, float power = 0)
		{
			base.Reflect(speed_new, power);
			is_activated = true;
		}

		/// <summary>
		/// Only the first call has an effect.
		/// </summary>
		public void Activate()
		{
			if (!is_activated)
			{
				is_activated = true;
				this.Speed = speed_new;
			}
		}

		public Vector2 GetSpeed => Speed;
		public Vector2 GetSpeedNew
		{
			get { return speed_new; }
			set { speed_new = value; }
		}
	}

	class AlienShotSlowdownRetarget : BossShot
	{
		float timer_activate;
		float slowdown;
		float speed_target;

		public AlienShotSlowdownRetarget(BulletTypeEnum type, Vector2 position, Vector2 speed, float timer, float slowdown, float speed_target)
			: base(position, speed, type, "", false)
		{
			this.timer_activate = timer;
			this.slowdown = slowdown;
			this.speed_target = speed_target;
		}

		public override void Update()
		{
			base.Update();
			// Same timed slowdown as AlienShotSlowdownAction, but it always re-aims at the player
			// with magnitude speed_target.
			if (timer_activate > 0) {
				timer_activate -= Engine.DeltaTime;
				this.Speed *= (float)(Math.Pow(slowdown, Engine.DeltaTime));
				if (timer_activate <= 0)
				{
					Player entity = level.Tracker.GetEntity<Player>();
					if (entity != null)
						this.Speed = Calc.AngleToVector(Calc.Angle(entity.Center - this.Center), speed_target);
				}
			}
		}
	}

	class AlienShotTargetExploding : BossShot
	{
		Vector2 target;
		AimComponent component_aim;
		Color color;
		BulletTypeEnum color_child;
		string pattern;
		float delay;
		float timer_explode;

		public AlienShotTargetExploding(BulletTypeEnum color, BulletTypeEnum color_child,
			Vector2 position, Vector2 target, string pattern, float timer_explode = 1.0f, float delay = 0.4f)
			: base(position, Vector2.Zero, color, "", false)
		{
			this.color = Methods.GetColorFromBullet(color);
			this.color_child = color_child;
			this.target = target;
			this.pattern = pattern;
			this.timer_explode = timer_explode;
			this.delay = delay;
		}

		public override void Awake(Scene scene)
		{
			base.Awake(scene);
			this.Add(component_aim = new AimComponent(target, Methods.GetColorFromBullet(color_child), 0.4f, true));
		}

		public override void Update()
		{
			base.Update();
			// While the delay runs, the shot has zero speed and Render shows only the aim
			// component. The sound plays once, when the delay ends.
			if (this.delay > 0f)
			{
				this.delay -= Engine.DeltaTime;
				if (this.delay <= 0f)
					Audio.Play("event:/mitaro/baddy_shot_standart");
			}
			else
			{
				if (!is_reflected)
				{
					// One full turn every 0.7 seconds.
					this.sprite.Rotation += (float)Math.PI * 2f * Engine.DeltaTime / 0.7f;
					// Dividing by DeltaTime makes Speed*DeltaTime equal 8% of the remaining gap.
					// For example, a target 100 units away gives an 8-unit step, so the shot eases
					// in and never quite arrives before timer_explode runs out.
					this.Speed = (8f / 100f) * (this.target - this.Center) / Engine.DeltaTime;

					this.timer_explode -= Engine.DeltaTime;
					if (timer_explode <= 0f)
						Explode();

					TrailManager.Add(this, color);
				}
				else
				{
					TrailManager.Add(this, Methods.GetColorBetween(color, Color.Black, 0.5f));
					// After reflection, leaving the level steps the shot back one frame's movement
					// so the burst spawns inside bounds.
					if (!level.IsInBounds(this))
					{
						this.Center -= this.Speed * Engine.DeltaTime;
						Explode();
					}
				}
			}
		}

		override public void Reflect(Vector2 speed_new, float power = 0)
		{
			base.Reflect(speed_new, power);
			// A reflected shot moves at least 360 per second in the reflected direction.
			if (this.Speed.Length() < 360f)
				this.Speed = 360f * Vector2.Normalize(this.Speed);
			this.Remove(component_aim);
		}

		public override void Render()
		{
			// component_aim is assigned in Awake, so Render relies on Awake having run.
			if (this.delay > 0f)
				component_aim.Render();
			else
				base.Render();
		}

		public void Explode()
		{
			Level level = this.SceneAs<Level>();

			// Only "Star4" spawns children. Any other pattern just removes the shot.
			if(pattern == "Star4")
			{
				Audio.Play("event:/mitaro/th_tan02");
				for (int i = 0; i < 4; i++)
				{
					// Four directions at 0, 90, 180 and 270 degrees. Each gets five shots with
					// speeds 180, 225, 270, 315 and 360, for 20 children.
					Vector2 dir = Calc.AngleToVector(i * 2 * (float)Math.PI / 4f, 1);
					for (int j = 180; j <= 360; j += 45)
						level.Add(new BossShot(this.Center, j * dir, color_child));

				}
			}

			this.RemoveSelf();
		}

		protected override Collider CreateWallCollider()
		{
			// 8×8 box centered on the shot.
			return new Hitbox(8.0f, 8.0f, -4.0f, -4.0f);
		}
		protected override Collider CreatePlayerCollider()
		{
			// Player hit circle of radius 8 centered on the shot.
			return new Circle(8.0f, 0.0f, 0.0f);
		}

	}

	class AlienShotTwist : BossShot
	{
		Vector2 center_position;
		Vector2 center_speed;
		Vector2 perp_speed;
		Vector2 center_old;
		float radius;
		float period;
		float angle_sin;

		bool is_arrow;

		/// <summary>
		/// speed moves the invisible center. The shot sits at center + perp*radius*sin(angle_sin),
		/// and angle_sin advances by 2π per period seconds.
		/// </summary>
		public AlienShotTwist(BulletTypeEnum type, Vector2 position, Vector2 speed, float radius, float period, bool is_arrow = true) : base(position, Vector2.Zero, type)
		{
			this.center_position = position;
			this.center_speed = speed;
			this.perp_speed = Vector2.Normalize(Calc.Perpendicular(speed));
			this.radius = radius;
			this.period = period;
			this.is_arrow = is_arrow;

			// The base bounds check is off because the weave can swing the shot outside while the
			// center is still inside. The shot is removed only when both are out.
			this.is_check_level_bounds = false;
		}

		public override void Update()
		{
			base.Update();
			if (!is_reflected)
			{
				this.center_position += this.center_speed * Engine.DeltaTime;
				this.angle_sin += (float)(2 * Math.PI * Engine.DeltaTime / this.period);
				center_old = this.Center;
				this.Center = this.center_position + this.perp_speed * this.radius * (float)Math.Sin(this.angle_sin);
				// Points the sprite along this frame's displacement.
				this.sprite.Rotation = Calc.Angle(this.Center - this.center_old);

				if (!this.level.IsInBounds(this.center_position) && !this.level.IsInBounds(this))
				{
					CheckRemove();
					this.RemoveSelf();
				}
			}
		}

		/// <summary>
		/// Hook run just before an unreflected shot leaves the level and removes itself.
		/// </summary>
		virtual protected void CheckRemove()
		{ }

		override public void Reflect(Vector2 speed_new, float power = 0)
		{
			base.Reflect(speed_new, power);
			// Reflection stops the custom movement above, so the base bounds check takes over
			// removal.
			this.is_check_level_bounds = true;
		}
	}

	class AlienShotTwistFucked : AlienShotTwist
	{
		float chance_reflect;

		public AlienShotTwistFucked(BulletTypeEnum type, Vector2 position, Vector2 speed, float radius, float period, float chance_reflect = 0.15f)
			: base(type, position, speed, radius, period)
		{
			this.chance_reflect = chance_reflect;
		}

		protected override void CheckRemove()
		{
			// With the default 0.15, about one in seven removals spawns a rebound shot.
			if (Methods.GetRandomizer().NextDouble() <= chance_reflect)
			{
				float angle = this.sprite.Rotation;
				// The rebound starts 5 units back along the heading and flies the opposite way at
				// 120, with −10 to 9 degrees of jitter. The vector (0, 360) is passed through to
				// AlienShotGrav.
				level.Add(new AlienShotGrav(
					this.Position - Calc.AngleToVector(angle, 5f), 
					-Calc.AngleToVector(angle + Methods.GetRandomizer().Next(-10, 10) * (float)(Math.PI / 180), 120f), 
					new Vector2(0f, 360f), BulletTypeEnum.PointerRed));
			}
		}
	}

	[CustomEntity("BelveRel/EyeAlien")]
	class EyeAlien : Entity
	{
		/// <summary>
		/// level and player are looked up once in Awake, so a player added later is never tracked.
		/// </summary>
		private Level level;
		private Player player;
		private string tag;
		private MTexture texture_eye;
		private MTexture texture_pupil;
		private int blink_frame;
		private float angle;
		private float blink_timer;
		private float blink_delay;

		public EyeAlien(EntityData data, Vector2 offset) : base(data.Position + offset)
		{
			this.tag = data.Attr("tag", "");
			this.texture_eye = GFX.Game["Evidence02/objects_mitaro/eye_turret/fg_eye"];
			this.texture_pupil = GFX.Game["Evidence02/objects_mitaro/eye_turret/fg_pupil"];
		}

		public override void Awake(Scene scene)
		{
			base.Awake(scene);
			this.level = scene as Level;
			this.player = level.Tracker.GetEntity<Player>();
		}

		public override void Update()
		{
			base.Update();
			// blink_delay starts at zero, so the first blink begins at once. Frames advance every
			// 0.08 s, and after frame 5 a pause of 4 to 12 seconds follows.
			if (blink_delay > 0f)
				blink_delay -= Engine.DeltaTime;
			else
			{
				blink_timer += Engine.DeltaTime;
				if (blink_timer >= 0.08f)
				{
					blink_timer = 0f;
					blink_frame++;
					if(blink_frame >= 6)
					{
						blink_delay = 4f + Calc.NextFloat(Calc.Random, 8f);
						blink_frame = 0;
					}
				}
			}

			if(player != null)
				angle = Calc.Angle(player.Center - this.Center);
		}

		public override void Render()
		{
			base.Render();
			this.texture_eye.DrawCentered(this.Center);
			if (blink_frame > 0)
			{
				// Frames 1 to 5 map to lids 3, 2, 1, 2, 3, so the lid closes and reopens. Frame 0
				// draws no lid.
				int i = blink_frame <= 3 ? 4 - blink_frame : blink_frame - 2;
				GFX.Game["Evidence02/objects_mitaro/eye_turret/fg_lid" + i.ToString("00")].DrawCentered(this.Center);
			}
			// The pupil is drawn 3 units from the center toward the player's last seen direction.
			texture_pupil.DrawCentered(this.Center + Calc.AngleToVector(angle, 3f));
		}

		/// <summary>
		/// Exposes the map attribute "tag", which is empty when unset.
		/// </summary>
		public string GetTag => this.tag;
	}
}
