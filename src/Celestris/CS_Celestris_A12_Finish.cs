/*
 * Closes the chase room and moves the player on. It clears the glitch and distortion effects,
 * turns each parameter label into orbs and destroys every Tetris block while counting them. It
 * then plays a sleep animation and fades out, after which OnEnd swaps rooms and carries the
 * strawberries across.
 */
using System.Collections;
using System.Collections.Generic;

using Celeste.Mod.BelveRel.Portaline;

using Microsoft.Xna.Framework;

using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
	public class CS_Celestris_A12_Finish : CutsceneEntity
	{

		private Player player;

		private Vector2 teleport_point;
		private string room_to;

		public CS_Celestris_A12_Finish(Player player, string room_to, Vector2 teleport_point) : base(true, false)
		{
			this.player = player;
			this.room_to = room_to;
			this.teleport_point = teleport_point;
		}

		public override void OnBegin(Level level)
		{
			Methods.PlayerLock(player, true);
			Add(new Coroutine(Cutscene(level)));
		}

		private IEnumerator Cutscene(Level level)
		{
			Audio.Play("event:/game/07_summit/gem_get");

			Glitch.Value = 0;
			Distort.Anxiety = 0;
			level.Flash(Color.White, true);
			List<CelestrisParamLabel> list = level.Entities.FindAll<CelestrisParamLabel>();
			foreach (CelestrisParamLabel entity in list)
			{
				level.Displacement.AddBurst(entity.Center, 0.4f, 8f, 64f, 0.5f, Ease.QuadOut, Ease.QuadOut);
				for (int i = 0; i < 2; i++)
				{
					// Two orbs per label start at the label and target the player, then the label
					// is removed.
					level.Add(new AbsorbOrb(entity.Center, player));
				}
				entity.RemoveSelf();
				yield return 0.12f;
			}

			while (!player.OnGround())
			{
				yield return null;
			}

			List<TetrisBlock> tetris_blocks = level.Entities.FindAll<TetrisBlock>();
			foreach (TetrisBlock entity in tetris_blocks)
			{
				// Each destroyed block adds one to both the saved total and the session total.
				BelveRelModule.Instance.SaveData.CelestrisTotalBlocksDestroyedBaddy++;
				BelveRelModule.Instance.Session.CelestrisTotalBlocksDestroyedBaddy++;
				entity.Destroy();
				yield return 0.03f;
			}

			yield return 0.3f;

			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A12_FINISH");

			player.StateMachine.State = Player.StDummy;
			player.Facing = Facings.Right;

			yield return 1.0f;

			player.DummyAutoAnimate = false;
			player.Sprite.Play("sleep");
			Audio.Play("event:/char/madeline/campfire_sit", player.Position);

			yield return 2.0f;

			// EndCutscene runs only once the wipe finishes, so the room swap happens behind a
			// covered screen.
			level.Add(new FadeWipe(level, false, delegate {
				this.EndCutscene(level);
				return;
			}));
		}

		public override void OnEnd(Level level)
		{
			// Runs after the current frame's update, outside the entity update loop.
			level.OnEndOfFrame += delegate
			{
				Leader.StoreStrawberries(this.player.Leader);
				level.Remove(this.player);
				level.UnloadLevel();
				level.Session.Dreaming = false;
				level.Session.Level = this.room_to;
				// Strawberries stored from the old player are put back on it. The level then loads
				// with a WakeUp intro at the spawn point picked for teleport_point, and the last
				// call moves the strawberries onto the newly loaded player.
				Leader.RestoreStrawberries(this.player.Leader);
				level.Session.RespawnPoint = new Vector2?(level.GetSpawnPoint(this.teleport_point));
				Methods.PlayerLock(player, false);
				level.LoadLevel(Player.IntroTypes.WakeUp, false);
				Leader.RestoreStrawberries(level.Tracker.GetEntity<Player>().Leader);
			};
		}
	}
}
