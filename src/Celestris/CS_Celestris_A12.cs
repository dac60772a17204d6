/*
 * Starts a chase: the music is cut and the parameter labels hidden, then a Badeline dummy floats
 * out beside the player for two dialogues. The chase music starts between those dialogues and the
 * dummy then vanishes. OnEnd, which also runs on a skip, restores the labels, removes the dummy,
 * starts the music if the coroutine had not, and adds the chaser.
 */
using System.Collections;

using Microsoft.Xna.Framework;

using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
	class CS_Celestris_A12 : CutsceneEntity
	{
		private Player player;

		private BadelineDummy dummy;
		private bool is_music_started;

		public CS_Celestris_A12(Player player) : base(true, false)
		{
			this.player = player;
		}

		public override void OnBegin(Level level)
		{
			Methods.PlayerLock(player, true);
			GameController.SetGameState(GameStateEnum.Paused);
			GameController.CancelOneFrame();
			Add(new Coroutine(Cutscene(level)));
		}

		private IEnumerator Cutscene(Level level)
		{
			Audio.SetMusic(null, true, true);

			foreach (CelestrisParamLabel entity in level.Entities.FindAll<CelestrisParamLabel>())
			{
				entity.Visible = false;
			}

			yield return 0.2f;

			level.Add(this.dummy = new BadelineDummy(player.Center));
			// Floats to 24 pixels right of and 10 above the player's center.
			yield return dummy.FloatTo(player.Center + new Vector2(24, -10), -1);

			yield return 0.7f;

			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A12");

			Audio.SetMusic("event:/music/lvl2/chase");
			// Tells OnEnd that the music is already set, so a skip after this point does not
			// restart it.
			this.is_music_started = true;

			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A12_A");

			yield return 0.5f;
			this.dummy.Vanish();

			yield return 0.3f;
			EndCutscene(level);
		}

		public override void OnEnd(Level level)
		{
			GameController.SetGameState(GameStateEnum.Normal);
			foreach (CelestrisParamLabel entity in level.Entities.FindAll<CelestrisParamLabel>())
			{
				entity.Visible = true;
			}
			if (this.dummy != null)
				level.Remove(this.dummy);
			if (!this.is_music_started)
			{
				Audio.SetMusic("event:/music/lvl2/chase");
			}
			level.Add(new BadelineChaserAngwy(player.Position + new Vector2(24, 0), "Aim", 0.5f));
			Methods.PlayerLock(player, false);
		}
	}
}
