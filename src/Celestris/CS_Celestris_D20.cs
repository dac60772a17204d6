/*
 * Pauses the game and cancels one frame as the scene begins, then waits frame by frame while the
 * player exists and cannot move.
 */
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.BelveRel.Celestris;

internal class CS_Celestris_D20 : CutsceneEntity {
    private Player player;

    public CS_Celestris_D20(Player player) : base(true, false) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        GameController.SetGameState(GameStateEnum.Paused);
        GameController.CancelOneFrame();
        Add(new Coroutine(Cutscene(level)));
    }

    private IEnumerator Cutscene(Level level) {
        while (player != null && !Methods.PlayerCanMove(player)) {
            yield return null;
        }

        EndCutscene(level);
    }

    /// <summary>
    /// Runs on skip too, so the chase music and the chaser, 24 px right of the player, start either
    /// way.
    /// </summary>
    public override void OnEnd(Level level) {
        Audio.SetMusic("event:/music/lvl2/chase");
        level.Add(new BadelineChaserAngwy(player.Position + new Vector2(24, 0), "Aim", 0.5f));
    }
}
