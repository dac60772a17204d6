using Monocle;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Celestris
{
    /// <summary>
    /// Starts phase 2 of the final battle: the lightning and shots of phase 1 are cleared, and
    /// after a line of dialogue the eye turrets wake. Each breaker box broken now counts toward
    /// the goal, and the alien attacks go on, now with the all-colour rings.
    /// </summary>
    internal class CS_Celestris_FinalBattlePhase2 : CutsceneEntity //This name must be unique in the whole code. 
    {
        public CS_Celestris_FinalBattlePhase2(Player player) : base(true, false)
        {
            this.player = player;
        }

        Player player;

        public override void OnBegin(Level level)
        {
            // The flag makes the next finish of this grid end the battle, and a later entry to
            // the room start phase 2 again rather than phase 1.
            level.Session.SetFlag("CS_Celestris_FlagPhase2");
            GameController.SetGoalType(GoalEnum.FinalBattlePhase2, level.Entities.FindAll<TurretBreakerBox>().Count);
            GameController.SetGameState(GameStateEnum.Paused);
            Methods.PlayerLock(player, true);
            Add(new Coroutine(Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            foreach (Lightning lightning in level.Entities.FindAll<Lightning>())
            {
                lightning.RemoveSelf();
            }

            foreach (BossShot shot in level.Entities.FindAll<BossShot>())
            {
                shot.RemoveSelf();
            }

            yield return 0.6f;
            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART2");
            yield return 0.2f;
            EndCutscene(level);
        }

        public override void OnEnd(Level level)
        {
            // Done in OnEnd, so the phase also starts when the scene is skipped.
            List<EyeTurret> turrets = level.Entities.FindAll<EyeTurret>();
            for (int i = 0; i < turrets.Count; i++)
                turrets[i].Activate(true);

            GameController.SetGameState(GameStateEnum.Normal);
            Methods.PlayerLock(player, false);
            CelestrisGridEntity grid = CelestrisGridEntity.Instance;
            if (grid == null)
                return;
            // The phase 1 finish marked the grid finished; play goes on on the same grid.
            grid.isFinished = false;
            grid.Add(new Coroutine(CS_Celestris_FinalBattlePhase1.AttackLoop(level, player, GoalEnum.FinalBattlePhase2,
                new string[] { "FinalBattle01_All" },
                new string[] { "FinalBattle01_Red", "FinalBattle01_Green", "FinalBattle01_Blue", "FinalBattle01_All" }, 6f)));
        }
    }
}
