/*
 * Hooks game methods to keep Celestris state in step. Level loads and deaths reset the session's
 * points and lines, glitch, distortion and the dash refills. Dash starts can refill dashes, pass
 * the aim to angry Badeline dummies and raise a one-shot flag that figure movement consumes.
 * Strawberry pickups are passed on to teleport talkers.
 */
using System.Linq;
using System.Reflection;

using Celeste.Mod.BelveRel.Portaline;

using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Celestris
{
	class TetrisController
	{

		private static bool is_loaded;
		/// <summary>
		/// Reflection handle on Player's non-public lastAim field, read when a dash begins.
		/// </summary>
		private static FieldInfo playerLastAim = typeof (Player).GetField("lastAim", BindingFlags.Instance | BindingFlags.NonPublic);
		private static bool is_dash_started;

		public static void Load()
		{
			if (is_loaded)
				return;
			On.Celeste.Level.LoadLevel += onLevelLoad;
			On.Celeste.Player.Die += onPlayerDie;
			On.Celeste.Player.DashBegin += onPlayerDash;
			On.Celeste.Player.DashEnd += onPlayerDashEnd;
			On.Celeste.Strawberry.OnCollect += onStrawberryCollect;
			is_loaded = true;
		}

		public static void Unload()
		{
			On.Celeste.Level.LoadLevel -= onLevelLoad;
			On.Celeste.Player.Die -= onPlayerDie;
			On.Celeste.Player.DashBegin -= onPlayerDash;
			On.Celeste.Player.DashEnd -= onPlayerDashEnd;
			On.Celeste.Strawberry.OnCollect -= onStrawberryCollect;
			is_loaded = false;
		}

		private static void onLevelLoad(On.Celeste.Level.orig_LoadLevel orig, Level self, Player.IntroTypes playerIntro, bool isFromLoader)
		{
			FuckingBreakSoundController.SetDefaultValue();
			orig(self, playerIntro, isFromLoader);
			BelveRelModule.Instance.Session.CelestrisCurrentPoints = 0;
			BelveRelModule.Instance.Session.CelestrisCurrentLines = 0;
			Glitch.Value = 0;
			Distort.Anxiety = 0;
			DashRefillBlockDestroy.Clear();
		}

		private static PlayerDeadBody onPlayerDie(On.Celeste.Player.orig_Die orig, Player self, Vector2 direction, bool evenIfInvincible,
			bool registerDeathInStats)
		{
			// Resets only for deaths that go through: either the call ignores invincibility or the
			// invincibility assist is off.
			if (evenIfInvincible || !SaveData.Instance.Assists.Invincible)
			{
				// The running score is cleared only when GameController reports that points are
				// being added to it; points and lines are cleared in every case.
				if (GameController.isAddPointsToScore())
				{
					BelveRelModule.Instance.Session.CelestrisCurrentScore = 0;
				}
				BelveRelModule.Instance.Session.CelestrisCurrentPoints = 0;
				BelveRelModule.Instance.Session.CelestrisCurrentLines = 0;
				Glitch.Value = 0;
				Distort.Anxiety = 0;
				DashRefillBlockDestroy.Clear();
			}
			return orig(self, direction, evenIfInvincible, registerDeathInStats);
		}

		private static void onPlayerDash(On.Celeste.Player.orig_DashBegin orig, Player self)
		{
			orig(self);

			Level level = self.SceneAs<Level>();
			// A grid instance that is no longer in the level is cleared and all hooks are removed,
			// which ends Celestris handling until Load is called again.
			if (CelestrisGridEntity.Instance != null && !level.Entities.Contains(CelestrisGridEntity.Instance))
			{
				CelestrisGridEntity.Instance = null;
				Unload();
				return;
			}

			if (CelestrisGridEntity.Instance.isInfiniteDashes)
			{
				self.Dashes = self.MaxDashes;
			}

			Vector2 last_aim = Vector2.Normalize((Vector2)playerLastAim.GetValue(self));
			foreach (var entity in level.Entities.FindAll<BadelineDummyAngwy>())
			{
				entity.PlayerDash(last_aim);
			}

			is_dash_started = true;
		}

		private static void onPlayerDashEnd(On.Celeste.Player.orig_DashEnd orig, Player self)
		{
			orig(self);
			// Cleared at dash end so that a dash nobody consumed cannot move a figure later.
			is_dash_started = false;
		}

		public static bool isCanMoveFigure()
		{
			// Returns true at most once per dash, since reading the flag clears it.
			if (is_dash_started)
			{
				is_dash_started = false;
				return true;
			}
			return false;
		}

		private static void onStrawberryCollect(On.Celeste.Strawberry.orig_OnCollect orig, Strawberry self)
		{
			orig(self);
			Level level = self.SceneAs<Level>();
			foreach (Entity entity in level.Entities.FindAll<TeleportTalker>())
			{
				((TeleportTalker)entity).OnBerryCollect(self.ID);
			}
		}
	}
}
