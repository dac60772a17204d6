/*
 * Ends the chapter scene with one of two dialogue paths chosen by the session's total portal
 * count. Both paths send the D02_ending signal once. OnEnd sends it if the coroutine never reached
 * it, then unlocks the player.
 */
using System.Collections;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;
internal class CS_D02_Ending : CutsceneEntity {
    Player player;
    bool is_signal_send;
    
    public CS_D02_Ending(Player player) : base(true, false) {
        this.player = player;
    }
    public override void OnBegin(Level level) {
        Methods.PlayerLock(player, true);
        Add(new Coroutine(Cutscene(level), true));
    }
    private IEnumerator Cutscene(Level level) {
        yield return 0.4f;
        // More than 99 means 100 or more portals. That path plays two dialogues with the signal
        // between them, while 99 or fewer play the ENDING99 line and signal right after.
        if (BelveRelModule.Instance.Session.PortalsCountTotal > 99) {
            yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_D02_ENDING00");
            PortalController.SendSignal(level, "D02_ending");
            is_signal_send = true;
            yield return 1.2f;
            yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_D02_ENDING01");
        } else {
            yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_D02_ENDING99");
            PortalController.SendSignal(level, "D02_ending");
            is_signal_send = true;
        }
        EndCutscene(level);
    }
    public override void OnEnd(Level level) {
        // This covers a skip before either branch reached its SendSignal.
        if (!is_signal_send) PortalController.SendSignal(level, "D02_ending");
        Methods.PlayerLock(player, false);
    }
}
