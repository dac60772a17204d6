/*
 * Waits until the player can move, then locks them for one dialogue and unlocks them in OnEnd.
 * Unlike the other scenes, it leaves the game state alone.
 */
using System.Collections;

using Microsoft.Xna.Framework;

using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
	class CS_Celestris_B00 : CutsceneEntity
	{
		private Player player;

		public CS_Celestris_B00(Player player) : base(true, false)
		{
			this.player = player;
		}

		public override void OnBegin(Level level)
		{
			Add(new Coroutine(Cutscene(level)));
		}

		private IEnumerator Cutscene(Level level)
		{
			// Checked every half second rather than every frame.
			while (!Methods.PlayerCanMove(player))
			{
				yield return 0.5f;
			}
			Methods.PlayerLock(player, true);
			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_B00");
			EndCutscene(level);
		}

		public override void OnEnd(Level level)
		{
			Methods.PlayerLock(player, false);
		}

	}
}
