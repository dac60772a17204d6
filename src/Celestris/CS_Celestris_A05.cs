/*
 * Runs a scripted tutorial for a Celestris room. While the player is frozen and the game state
 * paused, it hides the dash refills and then reveals them, the first figure, the next-figures
 * panel and the parameter labels between lines of dialogue, panning the camera up to the figure
 * and back. OnEnd also runs on a skip and leaves every object, flag and state in its final form.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Celeste.Mod.BelveRel.Portaline;

using Microsoft.Xna.Framework;

using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
	class CS_Celestris_A05 : CutsceneEntity
	{
		private Player player;

		private CelestrisFigureGenerator generator;
		private CelestrisNextFigures next_figures;
		private List<DashRefillBlockDestroy> list_refills;
		/// <summary>
		/// Set once the coroutine has spawned the first figure, so OnEnd does not spawn a second
		/// one.
		/// </summary>
		private bool is_figure_created;

		public CS_Celestris_A05(Player player) : base(true, false)
		{
			this.player = player;
		}

		public override void OnBegin(Level level)
		{
			// The dummy state plus Locked stops input and other state changes from moving the
			// player until OnEnd restores StNormal.
			player.StateMachine.State = Player.StDummy;
			player.StateMachine.Locked = true;

			this.generator = level.Entities.FindFirst<CelestrisFigureGenerator>();
			this.next_figures = level.Entities.FindFirst<CelestrisNextFigures>();

			this.list_refills = level.Entities.FindAll<DashRefillBlockDestroy>();

			Add(new Coroutine(Cutscene(level)));
		}

		private IEnumerator Cutscene(Level level)
		{
			GameController.SetGameState(GameStateEnum.Paused);
			foreach (DashRefillBlockDestroy entity in this.list_refills)
			{
				// Hidden and not collidable, so the refills cannot be used before they are
				// revealed.
				entity.Collidable = entity.Visible = false;
			}

			while (!player.OnGround())
			{
				yield return null;
			}
			yield return 0.5f;

			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A05A");

			yield return 0.3f;

			// Negating Y sorts descending, and Y grows downward, so the lowest refill appears
			// first: refills at Y 200, 150 and 100 pop in in that order, 0.2 seconds apart.
			foreach (DashRefillBlockDestroy entity in this.list_refills.OrderBy(t => -t.Y))
			{
				Audio.Play("event:/game/general/diamond_touch");
				level.Displacement.AddBurst(entity.Center, 0.4f, 8f, 32f, 0.5f, Ease.QuadOut, Ease.QuadOut);
				entity.Visible = true;
				entity.Collidable = true;
				yield return 0.2f;
			}

			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A05B");

			yield return 0.4f;

			level.Session.SetFlag("CS_Fusion_Intro2_ArrowsBottom", true);

			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A05C");

			level.Session.SetFlag("CS_Fusion_Intro2_ArrowsBottom", false);

			GameController.SetShowShadows(false);

			PortalController.SendSignal(level, "a05_gen", true);
			this.generator.CreateFigure(0, 0);

			this.is_figure_created = true;

			yield return 0.4f;

			yield return CameraTo(level.Camera.Position - new Vector2(0, 130), 1.0f, Ease.CubeOut, 0.0f);
			// After the pan up, BoostSequence keeps the camera from following the player back down
			// during the top-arrows dialogue. It is released before the 130-pixel pan back.
			level.CameraLockMode = Level.CameraLockModes.BoostSequence;

			yield return 0.2f;

			level.Session.SetFlag("CS_Fusion_Intro2_ArrowsTop", true);

			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A05D");

			level.Session.SetFlag("CS_Fusion_Intro2_ArrowsTop", false);

			level.CameraLockMode = Level.CameraLockModes.None;

			yield return CameraTo(level.Camera.Position + new Vector2(0, 130), 1.0f, Ease.CubeOut, 0.0f);

			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A05E");

			Audio.Play("event:/game/07_summit/gem_get");
			level.Displacement.AddBurst(this.next_figures.Center, 0.4f, 8f, 64f, 0.5f, Ease.QuadOut, Ease.QuadOut);
			this.next_figures.Visible = true;

			yield return 0.2f;

			foreach (CelestrisParamLabel entity in level.Entities.FindAll<CelestrisParamLabel>())
			{
				// Only labels that are still hidden get the sound and burst, so each one adds a
				// 0.2 second wait and labels already shown add none.
				if (!entity.Visible)
				{
					Audio.Play("event:/game/07_summit/gem_get");
					level.Displacement.AddBurst(entity.Center, 0.4f, 8f, 64f, 0.5f, Ease.QuadOut, Ease.QuadOut);
					entity.Visible = true;
					yield return 0.2f;
				}
			}

			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A05F");
			EndCutscene(level);
		}

		public override void OnEnd(Level level)
		{
			GameController.SetShowShadows(true);

			if (!this.is_figure_created)
			{
				PortalController.SendSignal(level, "a05_gen", true);
				this.generator.CreateFigure(0, 0);
			}

			// Cleared here as well, in case a skip cut off dialogue C or D while its arrows flag
			// was set.
			level.Session.SetFlag("CS_Fusion_Intro2_ArrowsBottom", false);
			level.Session.SetFlag("CS_Fusion_Intro2_ArrowsTop", false);

			GameController.SetGameState(GameStateEnum.Normal);
			level.CameraLockMode = Level.CameraLockModes.None;
			foreach (DashRefillBlockDestroy entity in this.list_refills)
			{
				entity.Visible = entity.Collidable = true;
			}
			// So are the next-figure panel and the labels.
			this.next_figures.Visible = true;
			foreach (CelestrisParamLabel entity in level.Entities.FindAll<CelestrisParamLabel>())
			{
				entity.Visible = true;
			}
			player.StateMachine.Locked = false;
			player.StateMachine.State = Player.StNormal;
		}

	}
}
