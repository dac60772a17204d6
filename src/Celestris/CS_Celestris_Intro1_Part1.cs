using System.Collections;

using Microsoft.Xna.Framework;

using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
	/// <summary>
	/// First tutorial scene: shows the side arrows, spawns the first figure (the Intro1 generator
	/// leaves it to this scene) and pans up to show the top arrows.
	/// </summary>
	class CS_Celestris_Intro1_Part1 : CutsceneEntity
	{
		private Player player;
		private CelestrisFigureGenerator generator;
		private bool is_figure_created;

		public CS_Celestris_Intro1_Part1(Player player) : base(true, false)
		{
			this.player = player;
		}

		public override void OnBegin(Level level)
		{
			player.StateMachine.State = Player.StDummy;
			player.StateMachine.Locked = true;
			generator = level.Entities.FindFirst<CelestrisFigureGenerator>();

			Add(new Coroutine(Cutscene(level)));
		}

		private IEnumerator Cutscene(Level level)
		{
			GameController.SetGameState(GameStateEnum.Paused);
			CelestrisGridEntity.Instance?.ShowBorder(false);
			while (!player.OnGround())
			{
				yield return null;
			}
			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_INTRO_PART1A");
			yield return 0.4f;
			level.Session.SetFlag("CS_Celestris_Intro1_ArrowsSides", true);
			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_INTRO_PART1B");
			level.Session.SetFlag("CS_Celestris_Intro1_ArrowsSides", false);

			generator?.CreateFigure(0, 2);
			is_figure_created = true;
			yield return 0.4f;

			Vector2 camera_posold = level.Camera.Position;
			yield return CameraTo(new Vector2(level.Bounds.Left, level.Bounds.Top), 1, Ease.CubeOut);
			level.CameraLockMode = Level.CameraLockModes.BoundsX;
			yield return 0.2f;
			level.Session.SetFlag("CS_Celestris_Intro1_ArrowsTop", true);
			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_INTRO_PART1C");
			level.Session.SetFlag("CS_Celestris_Intro1_ArrowsTop", false);
			level.CameraLockMode = Level.CameraLockModes.None;
			yield return CameraTo(camera_posold, 1, Ease.CubeOut);

			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_INTRO_PART1D");
			EndCutscene(level);
		}

		/// <summary>
		/// Also runs on skip, so the first figure is made here if the scene did not get to it.
		/// </summary>
		public override void OnEnd(Level level)
		{
			if (!is_figure_created)
				generator?.CreateFigure(0, 0);
			level.Session.SetFlag("CS_Celestris_Intro1_ArrowsSides", false);
			level.Session.SetFlag("CS_Celestris_Intro1_ArrowsTop", false);

			CelestrisGridEntity.Instance?.ShowBorder(true);
			GameController.SetGameState(GameStateEnum.Normal);
			level.CameraLockMode = Level.CameraLockModes.None;
			player.StateMachine.Locked = false;
			player.StateMachine.State = Player.StNormal;
		}
	}
}
