/*
 * Plays the A13 start dialogue with the player locked. In OnEnd it sends the R13_start signal and
 * releases the player.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.BelveRel.Portaline;
internal class CS_A13_Start : CutsceneEntity {
    Player player;
    public CS_A13_Start(Player player) : base(true, false) {
        this.player = player;
    }
    public override void OnBegin(Level level) {
        Methods.PlayerLock(player, true);
        Add(new Coroutine(Cutscene(level), true));
    }
    private IEnumerator Cutscene(Level level) {
        yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A13_START");
        EndCutscene(level);
    }
    public override void OnEnd(Level level) {
        // Sent from OnEnd, so skipping the dialogue still starts the room.
        PortalController.SendSignal(level, "R13_start");
        Methods.PlayerLock(player, false);
    }
}
