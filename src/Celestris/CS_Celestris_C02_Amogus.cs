/*
 * Starts a brick-breaker round. The coroutine calls CreateFigure once and ends after 0.1 seconds,
 * then OnEnd plays the start sound, sets up the controller and launches a ball 16 pixels above the
 * player's center.
 */
using System.Collections;

using Microsoft.Xna.Framework;

using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
	class CS_Celestris_C02_Amogus : CutsceneEntity
	{

		private string[] mass_colors;
		private int count_figures;
		private int count_figures_max;
		private Player player;

		public CS_Celestris_C02_Amogus(Player player) : base(true, false)
		{
			this.player = player;
		}

		public override void OnBegin(Level level)
		{
			Methods.PlayerLock(this.player, true);
			this.mass_colors = ["Red", "Orange", "Yellow", "Green", "Blue", "DeepBlue", "Violet"];
			this.count_figures_max = 10;
			Add(new Coroutine(Cutscene(level)));
		}

		private IEnumerator Cutscene(Level level)
		{
			this.CreateFigure(level);
			this.count_figures++;
			yield return 0.1f;
			EndCutscene(level);
		}

		public override void OnEnd(Level level)
		{
			Audio.Play("event:/mitaro/arkanoid_start");
			// As in the other rounds, the brick-breaker state is set up before the ball can break
			// the floor.
			ArkanoidController.Initialize(0.2f, 0.02f);
			level.Add(new ArkanoidBall(player.Center + new Vector2(0, -16), 150, 16, false, true));
			// A count of zero means the scene was skipped before the coroutine reached
			// CreateFigure, so it is called here instead, once on either path.
			if (this.count_figures == 0)
			{
				this.CreateFigure(level);
			}
			Methods.PlayerLock(player, false);
		}

		private void CreateFigure(Level level)
		{
		}
	}
}
