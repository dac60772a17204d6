/*
 * Sets the R11_answer_yes session flag, waits 0.6 s and plays one dialogue with the player locked.
 * OnEnd then sends the R11_door2 signal and unlocks the player.
 */
using System.Collections;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;
internal class CS_A11_ImportantDialogue : CutsceneEntity {
    Player player;
    
    public CS_A11_ImportantDialogue(Player player) : base(true, false) {
        this.player = player;
    }
    public override void OnBegin(Level level) {
        Methods.PlayerLock(player, true);
        Add(new Coroutine(Cutscene(level), true));
    }
    private IEnumerator Cutscene(Level level) {
        level.Session.SetFlag("R11_answer_yes");
        yield return 0.6f;
        yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A11_CAKE");
        EndCutscene(level);
    }
    public override void OnEnd(Level level) {
        // The signal is sent in OnEnd, so the door reacts whether the dialogue finished or the
        // scene was skipped.
        PortalController.SendSignal(level, "R11_door2");
        Methods.PlayerLock(player, false);
    }
}
