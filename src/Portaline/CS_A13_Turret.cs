/*
 * Plays two dialogues around the R13_turret signal, with the player locked. OnEnd shows the turret
 * loyalty statistic, refreshes the statistics UI if one exists, and makes sure the signal fired
 * once.
 */
using System.Collections;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;
internal class CS_A13_Turret : CutsceneEntity {
    Player player;
    /// <summary>
    /// Set right after the signal, so OnEnd does not send it a second time when the cutscene ends
    /// normally.
    /// </summary>
    bool is_turret_created = false;

    public CS_A13_Turret(Player player) : base(true, false) {
        this.player = player;
    }
    public override void OnBegin(Level level) {
        Methods.PlayerLock(player, true);
        Add(new Coroutine(Cutscene(level), true));
    }
    private IEnumerator Cutscene(Level level) {
        yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A13_TURRET1");
        yield return 0.4f;
        PortalController.SendSignal(level, "R13_turret");
        is_turret_created = true;
        yield return 1.2f;
        yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A13_TURRET2");
        EndCutscene(level);
    }
    public override void OnEnd(Level level) {
        // Turns the loyalty entry on before Recalculate, so the refreshed UI can include it.
        level.Session.SetFlag("TurretCompanionLoyaltyShow", true);
        PortalStatisticUI ui = PortalStatisticUI.Instance;
        if (ui is not null) ui.Recalculate();
        if (!is_turret_created) PortalController.SendSignal(level, "R13_turret");
        Methods.PlayerLock(player, false);
    }
}
