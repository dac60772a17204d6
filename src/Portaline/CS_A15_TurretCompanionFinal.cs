/*
 * Removes the turret companion after a short pause and marks the BFF challenge complete when the
 * cutscene begins. wasHappyEnding decides whether an extra dialogue plays. When it is false, OnEnd
 * sends R15_turret_final and cuts every R15_fire2 push-button timer to 0.2 s.
 */
using System.Collections;
using System.Collections.Generic;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;
internal class CS_A15_TurretCompanionFinal : CutsceneEntity {
    Player player;
    TurretCompanion turret;
    bool wasHappyEnding;

    public CS_A15_TurretCompanionFinal(TurretCompanion turret, bool wasHappyEnding) : base(true, false) {
        this.turret = turret;
        this.wasHappyEnding = wasHappyEnding;
        this.wasHappyEnding = false;
    }
    public override void OnBegin(Level level) {
        player = level.Tracker.GetEntity<Player>();
        // The challenge is recorded in OnBegin, before any wait, so skipping does not lose it.
        PortalStatisticController.ChallengeComplete("CC_PORTAL_CHALLENGE_BFF");
        Add(new Coroutine(Cutscene(level), true));
    }
    private IEnumerator Cutscene(Level level) {
        yield return 0.3f;
        turret.RemoveSelf();
        yield return 0.9f;
        if (wasHappyEnding) {
            yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A15_CONTROVERSION");
        }
        EndCutscene(level);
    }
    public override void OnEnd(Level level) {
        // Cutscene may already have removed the turret, and its Scene is checked so it is removed
        // at most once, e.g. after a skip before the 0.3 s wait ended.
        if (turret.Scene != null) {
            turret.RemoveSelf();
        }
        if (!wasHappyEnding) {
            PortalController.SendSignal(level, "R15_turret_final");
            // Only timers whose signal is exactly R15_fire2 get the 0.2 s maximum.
            foreach (PushButtonTimer entity in level.Entities.FindAll<PushButtonTimer>().FindAll(t => t.GetSignal == "R15_fire2")) {
                entity.SetMaxTimer(0.2f);
            }
        }
    }
}
