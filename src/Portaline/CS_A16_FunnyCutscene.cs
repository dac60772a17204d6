/*
 * Plays a scripted gag: after a dialogue, a moving platform next to the turrets starts, loses
 * collision, and every Turret in the level is flung in a random direction and killed. The platform
 * is then restarted at speed 60, and a second dialogue follows. OnEnd sends R16_pellet, keeps the
 * platform non-solid, removes the turrets and unlocks the player.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;
internal class CS_A16_FunnyCutscene : CutsceneEntity {
    Player player;
    MovingPlatform platform;
    List<Turret> list_turrets;

    public CS_A16_FunnyCutscene(Player player) : base(true, false) {
        this.player = player;
    }
    public override void OnBegin(Level level) {
        Methods.PlayerLock(player, true);
        // Needs at least one Turret, because the platform search below reads list_turrets[0].
        list_turrets = level.Entities.FindAll<Turret>();
        // Takes the first moving platform whose X is at or left of the first turret's X. It may be
        // null when none qualifies, and Cutscene and OnEnd then call members on it.
        platform = level.Entities.FindAll<MovingPlatform>()
            .Where(t => t.Position.X <= list_turrets[0].Position.X).FirstOrDefault();
        Add(new Coroutine(Cutscene(level), true));
    }
    private IEnumerator Cutscene(Level level) {
        yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A16_FUNNY_CUTSCENE01");
        yield return 0.25f;
        platform.Activate();
        yield return 0.3f;
        platform.Collidable = false;
        foreach (Turret turret in list_turrets) {
            // Each turret gets a random direction with a length of 30 before Die, so they scatter
            // in different directions.
            turret.GetSpeed = Calc.AngleToVector(Calc.NextAngle(Calc.Random), 30f);
            turret.Die();
        }
        yield return 0.7f;
        // The platform is restarted at speed 60 after the turrets die.
        platform.SetSpeed(60f);
        platform.Activate();
        yield return 0.6f;
        yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A16_FUNNY_CUTSCENE02");
        yield return 0.4f;
        EndCutscene(level);
    }
    public override void OnEnd(Level level) {
        PortalController.SendSignal(level, "R16_pellet");
        // This repeats the step from Cutscene, so a skip still leaves the platform non-solid.
        platform.Collidable = false;
        foreach (Turret turret in list_turrets) {
            // Turrets are removed outright, so a skip before Die runs does not leave them
            // standing.
            turret.RemoveSelf();
        }
        Methods.PlayerLock(player, false);
    }
}
