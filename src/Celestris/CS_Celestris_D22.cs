/*
 * Locks the player and pauses the game for one line of dialog. OnEnd shows the Celestris grid
 * border, returns the game state to Normal and unlocks the player.
 */
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.BelveRel.Celestris;

internal class CS_Celestris_D22 : CutsceneEntity {
    private Player player;
    private CelestrisFigureGenerator generator;
    public CS_Celestris_D22(Player player) : base(true, false) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        Methods.PlayerLock(player, true);

        generator = level.Entities.FindFirst<CelestrisFigureGenerator>();

        Add(new Coroutine(Cutscene(level)));
    }

    private IEnumerator Cutscene(Level level) {
        GameController.SetGameState(GameStateEnum.Paused);
        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_D22");

        EndCutscene(level);
    }

    /// <summary>
    /// Also runs if the dialog is skipped, so the border appears and the pause ends either way.
    /// </summary>
    public override void OnEnd(Level level) {
        CelestrisGridEntity.Instance.ShowBorder(true);
        GameController.SetGameState(GameStateEnum.Normal);
        Methods.PlayerLock(player, false);
    }
}
