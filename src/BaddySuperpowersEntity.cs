/*
 * Grants the player Badeline-style powers whose levels live in the session, and raises them as a
 * counter reaches thresholds set on the map. The constructor seeds the shoot and aim levels and
 * reads up to ten counter/event pairs. AddPowerCounter advances the counter, applies an upgrade
 * when a threshold is hit, and tracks fractional progress for display. Static hooks installed on
 * first Awake act on those session levels: dashing fires shots, nearby loose Tetris blocks get
 * aimed at, and the levels reset on death, room load and level end when oneRoom is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste.Mod.BelveRel.Celestris;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod;
using MonoMod.Utils;

namespace Celeste.Mod.BelveRel {
	[CustomEntity("BelveRel/BaddySuperpowersEntity"), Tracked(true)]
	class BaddySuperpowersEntity : Entity {

		private Dictionary<int,String> dict_events;
		private int power_counter;
		private float power_visible;
		private float power_visible_del;
		private bool is_generate_bitems;
		/// <summary>
		/// Static, so the hooks are installed once across all instances and are not added again.
		/// </summary>
		private static bool is_loaded;
		/// <summary>
		/// Static and overwritten by each new instance, so the hooks follow the most recently
		/// constructed entity's oneRoom setting.
		/// </summary>
		private static bool is_one_room;
		/// <summary>
		/// Reflection handle to Player's private lastAim field, which is read on each dash.
		/// </summary>
		private static FieldInfo playerLastAim = typeof(Player).GetField("lastAim", BindingFlags.Instance | BindingFlags.NonPublic);

		public BaddySuperpowersEntity(EntityData data, Vector2 offset) : base(data.Position + offset) {
			BelveRelModule.Instance.Session.BadelinePowerShoot = data.Int("shootPowerLevel", 1);
			BelveRelModule.Instance.Session.BadelinePowerAim = data.Int("aimPowerLevel",0);
			is_one_room = data.Bool("oneRoom", true);
			is_generate_bitems = data.Bool("generateBItems", false);
			this.dict_events = new Dictionary<int, string>();
			int summ;
			for ( int i = 0;i<10;i++) {
				string s = data.Attr("counter"+i.ToString(),"");
				// Empty, unparsable and zero counters are skipped. A repeated counter value keeps
				// the event from its later slot.
				if (s!="" && int.TryParse(s,out summ) && summ!=0) {
					this.dict_events[summ] = data.Attr("event"+i.ToString(), "");
				}
			}
			// With thresholds 5 and 12, the step is 1/5. After 5 calls power_visible reaches 1,
			// and the step then becomes 1/7, so it reaches 2 at 12.
			power_visible_del = dict_events.Count > 0 ? 1f / dict_events.Keys.Min() : 0f;
		}

		public override void Awake(Scene scene) {
			base.Awake(scene);
			if (!is_loaded) {
				Load();
				is_loaded = true;
			}
		}

		public void AddPowerCounter() {
			power_counter += 1;
			// The old step is added before the step is recomputed, so the threshold call completes
			// the previous segment.
			power_visible += power_visible_del;
			if (this.dict_events.ContainsKey(power_counter)) {
				int next_key = int.MaxValue;
				foreach(int key in dict_events.Keys) {
					if (key>power_counter && key<next_key)
						next_key = key;
				}
				if (next_key != int.MaxValue)
					power_visible_del = 1f / (next_key - power_counter);
				else
					power_visible_del = 0f;
				String response_event = this.dict_events[power_counter];
				// Event names that match no case grant nothing, but the POWER UP! text still
				// appears.
				switch (response_event) {
					case "UpgradeShoot":
						BelveRelModule.Instance.Session.BadelinePowerShoot += 1;
						break;
					
					case "UpgradeAim":
						BelveRelModule.Instance.Session.BadelinePowerAim += 1;
						break;

					case "UpgradeShootAndAim":
						BelveRelModule.Instance.Session.BadelinePowerShoot += 1;
						BelveRelModule.Instance.Session.BadelinePowerAim += 1;
						break;

					case "UpgradeShootTwice":
						BelveRelModule.Instance.Session.BadelinePowerShoot += 2;
						break;

					case "UpgradeAimTwice":
						BelveRelModule.Instance.Session.BadelinePowerAim += 2;
						break;
					
				}

				Level l = SceneAs<Level>();
				Player p = l.Tracker.GetEntity<Player>();
				if (p!=null)
					l.Add(new FloatyWordsEntityGradient(p.Center + new Vector2(0, -24), "POWER UP!"));


			}
		}

		public float GetPowerCounter {
			get { return power_visible; }
		}

		public bool GenerateBItems {
			get { return is_generate_bitems; }
		}

		#region Crazy powers tied to blocks - Aim & Shoot

		public static bool isHavePowers() {
			return BelveRelModule.Instance.Session.BadelinePowerShoot > 0
				|| BelveRelModule.Instance.Session.BadelinePowerAim > 0;
		}

		private static void Load() {
			On.Celeste.Level.LoadLevel += onLevelLoad;
			On.Celeste.Level.End += onLevelEnd;
			On.Celeste.Player.Update += onPlayerUpdate;
			On.Celeste.Player.DashBegin += onPlayerDash;
			On.Celeste.Player.Die += onPlayerDie;
		}

		private static void onPlayerUpdate(On.Celeste.Player.orig_Update orig, Player self) {
			orig(self);
			if (BelveRelModule.Instance.Session.BadelinePowerAim > 0) {
				Level l = self.SceneAs<Level>();
				List<BadelineAim> list_aims = l.Entities.FindAll<BadelineAim>();
				// The reach is 9 + 12 px per aim level, so level 1 gives 21 px and level 2 gives
				// 33 px. Blocks that already have a BadelineAim are excluded.
				foreach (TetrisBlockFigure block in l.Entities.FindAll<TetrisBlockFigure>().FindAll(t => !t.isFixed && Vector2.Distance(t.Center, self.Center) <= 9 + 12*BelveRelModule.Instance.Session.BadelinePowerAim && !list_aims.Exists(a => a.GetBlock == t))) {
					Audio.Play("event:/mitaro/th_warning_lower");
					l.Add(new BadelineAim(self, block, BulletTypeEnum.Violet, 0.3f, 12, false));
				}
			}
		}

		private static void onPlayerDash(On.Celeste.Player.orig_DashBegin orig, Player self) {
			orig(self);
			Level l = self.SceneAs<Level>();
			Vector2 lastAim = Vector2.Normalize((Vector2)playerLastAim.GetValue(self));
			if (BelveRelModule.Instance.Session.BadelinePowerShoot > 0) {
				float lAngle = lastAim.Angle();
				// Straight up, meaning zero X and negative Y in screen coordinates, shots fly at
				// 360; otherwise at 300.
				float speed = (lastAim.X == 0 && lastAim.Y<0) ? 360 : 300;
				float range = 540;
				// Levels 1 to 5 each have a pattern. Any other level fires nothing.
				switch (BelveRelModule.Instance.Session.BadelinePowerShoot) {
					case 1:
						l.Add(new BadelineShotFriendly(self.Center, Calc.AngleToVector(lAngle+GetRandomAngle(10f), speed), BulletTypeEnum.Red, 0.4f, range, true));
						break;
					
					case 2:
						if (Methods.GetRandomizer().NextDouble()<0.30f)
							l.Add(new BadelineShotFriendly(self.Center, Calc.AngleToVector(lAngle, speed), BulletTypeEnum.Violet, 1.5f, range, true));
						else
							l.Add(new BadelineShotFriendly(self.Center, Calc.AngleToVector(lAngle+GetRandomAngle(10f), speed), BulletTypeEnum.Red, 0.7f, range, true));
						break;

					case 3:
						for (int i=0;i<2;i++) {
							if (Methods.GetRandomizer().NextDouble()<0.10f)
								l.Add(new BadelineShotFriendly(self.Center, Calc.AngleToVector(lAngle+GetRandomAngle(10f), speed), BulletTypeEnum.Violet, 2.5f, range, true));
							else
								l.Add(new BadelineShotFriendly(self.Center, Calc.AngleToVector(lAngle+GetRandomAngle(10f), speed), BulletTypeEnum.Red, 1, range, true));
						}
						break;

					case 4:
						l.Add(new BadelineShotFriendly(self.Center, Calc.AngleToVector(lAngle+GetRandomAngle(10f), speed), BulletTypeEnum.Red, 2.4f, range, true));
						break;

					case 5:
						// Only indices 1 to 3 are used. The three shots at -5°, 0° and +5° (π/36
						// apart) come out Blue, Red and Violet.
						BulletTypeEnum[] list_bullets = new []{ BulletTypeEnum.Violet, BulletTypeEnum.Blue,BulletTypeEnum.Red,BulletTypeEnum.Violet,BulletTypeEnum.Blue };
						for (int i=-1;i<=1;i++)
							l.Add(new BadelineShotFriendly(self.Center, Calc.AngleToVector(lAngle+(i*(float)Math.PI/36), 300), list_bullets[i+2], 1.2f, 0, true));
						break;
				}
			
			}
		}

		private static float GetRandomAngle(float scatter_degrees) {
			// NextFloat(2) gives [0,2), so the result is uniform in [-scatter, +scatter) degrees,
			// converted to radians.
			return (float)Math.PI / 180 * scatter_degrees * (-1f + Calc.NextFloat(Methods.GetRandomizer(), 2f));
		}

		private static PlayerDeadBody onPlayerDie(On.Celeste.Player.orig_Die orig, Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats) {
			// Powers reset only on a death that counts: either evenIfInvincible is set or the
			// invincibility assist is off.
			if (evenIfInvincible || !SaveData.Instance.Assists.Invincible) {
				if (is_one_room)
					Clear();
			}
			return orig(self, direction, evenIfInvincible, registerDeathInStats);
		}

		private static void onLevelLoad(On.Celeste.Level.orig_LoadLevel orig, Level self, Player.IntroTypes playerIntro, bool isFromLoader) {
			// Resetting before orig lets the constructor of the new room's entity, which runs
			// during loading, set fresh levels.
			if (is_one_room)
				Clear();
			orig(self, playerIntro, isFromLoader);
		}

		private static void onLevelEnd(On.Celeste.Level.orig_End orig, Level self) {
			if (is_one_room)
				Clear();
			orig(self);
		}

		private static void Clear() {
			BelveRelModule.Instance.Session.BadelinePowerShoot = 0;
			BelveRelModule.Instance.Session.BadelinePowerAim = 0;
		}

		#endregion

	}
}
