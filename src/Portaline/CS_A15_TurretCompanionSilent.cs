/*
 * Handles the turret companion going silent, with the player locked. It hides the loyalty
 * statistic and refreshes the statistics UI. On the happy-ending branch it plays two dialogues
 * with a music change, sends R15_turret_final and tells every TurretCompanionFinalTrigger about
 * it. Otherwise it shows the silent dialogue only the first time and sets every TurretCompanion
 * silent.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.BelveRel.Portaline;
internal class CS_A15_TurretCompanionSilent : CutsceneEntity {
    Player player;
    /// <summary>
    /// Set in OnBegin and read both by Cutscene and by OnEnd, so the two stay on the same branch.
    /// </summary>
    bool is_happy_ending;

    public CS_A15_TurretCompanionSilent(Player player) : base(true, false) {
        this.player = player;
    }
    public override void OnBegin(Level level) {
        Methods.PlayerLock(player, true);
        is_happy_ending = false;
        Add(new Coroutine(Cutscene(level), true));
    }
    private IEnumerator Cutscene(Level level) {
        // The loyalty entry is switched off before Recalculate, so the refreshed UI leaves it out.
        level.Session.SetFlag("TurretCompanionLoyaltyShow", false);
        PortalStatisticUI ui = PortalStatisticUI.Instance;
        if (ui is not null) ui.Recalculate();
        if (is_happy_ending) {
            yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A15_HAPPY_ENDING01");
            Audio.SetMusic("event:/portal/music/CaraMiaAddio", true, true);
            yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A15_HAPPY_ENDING02");
        } else {
            // The flag is set right after the check, so the silent dialogue plays at most once per
            // session and is skipped on any later run.
            if (!level.Session.GetFlag("R15_turret_silent_dialogue")) yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A15_SILENT");
            level.Session.SetFlag("R15_turret_silent_dialogue");
        }
        EndCutscene(level);
    }
    public override void OnEnd(Level level) {
        if (is_happy_ending) {
            PortalController.SendSignal(level, "R15_turret_final");
            foreach (TurretCompanionFinalTrigger trigger in level.Entities.FindAll<TurretCompanionFinalTrigger>()) {
                trigger.SetHappyEnding();
            }
        } else {
            foreach (TurretCompanion turret in level.Entities.FindAll<TurretCompanion>()) {
                turret.SetSilent();
            }
        }
        // The player is unlocked on both branches.
        Methods.PlayerLock(player, false);
    }
}
