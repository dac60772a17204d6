using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Celestris
{
    /// <summary>
    /// Opens the final battle: a line of dialogue with the game paused, then play resumes and the
    /// alien attacks start: one volley of all three colours, then one colour at a time.
    /// </summary>
    internal class CS_Celestris_FinalBattlePhase1 : CutsceneEntity //This name must be unique in the whole code. 
    {
        public CS_Celestris_FinalBattlePhase1(Player player) : base(true, false)
        {
            this.player = player;
        }

        Player player;

        public override void OnBegin(Level level)
        {
            GameController.SetGameState(GameStateEnum.Paused);
            Methods.PlayerLock(player, true);
            Add(new Coroutine(Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            yield return 0.4f;
            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART1");
            yield return 0.2f;
            EndCutscene(level);
        }

        public override void OnEnd(Level level)
        {
            // Done in OnEnd, so the battle also starts when the scene is skipped.
            GameController.SetGameState(GameStateEnum.Normal);
            Methods.PlayerLock(player, false);
            CelestrisGridEntity.Instance?.Add(new Coroutine(AttackLoop(level, player, GoalEnum.FinalBattlePhase1,
                new string[] { "FinalBattle01_StartRed", "FinalBattle01_StartGreen", "FinalBattle01_StartBlue" },
                new string[] { "FinalBattle01_Red", "FinalBattle01_Green", "FinalBattle01_Blue" }, 5f)));
        }

        /// <summary>
        /// Runs on the grid, which outlives the cutscene. The opening attacks charge together in a
        /// row, 80 px apart, centred in the screen's upper part; then every period seconds one
        /// random attack charges at a random point there. It stops, cancelling attacks still
        /// charging, once the phase's goal is reached or changed, or the player dies.
        /// </summary>
        public static IEnumerator AttackLoop(Level level, Player player, GoalEnum goal, string[] opening, string[] attacks, float period)
        {
            CelestrisGridEntity grid = CelestrisGridEntity.Instance;
            List<AlienAttackComponent> started = new List<AlienAttackComponent>();
            // An opening attack takes its slot as id, so the three fire slightly apart.
            for (int i = 0; i < opening.Length; i++)
                started.Add(StartAttack(grid, player, level.Camera.Position + new Vector2(160 + 80 * i - 40 * (opening.Length - 1), 48), opening[i], i));
            float timer = period;
            while (!grid.isFinished && GameController.GoalType() == goal && !player.Dead)
            {
                timer -= Engine.DeltaTime;
                if (timer <= 0f && GameController.GetGameState() == GameStateEnum.Normal)
                {
                    timer = period;
                    var random = Methods.GetRandomizer();
                    Vector2 center = level.Camera.Position + new Vector2(random.Next(64, 257), random.Next(32, 81));
                    started.Add(StartAttack(grid, player, center, attacks[random.Next(attacks.Length)], 0));
                }
                yield return null;
            }
            foreach (AlienAttackComponent attack in started)
                if (attack.Entity != null)
                    attack.RemoveSelf();
        }

        /// <summary>
        /// The aim sign and particles take the attack's colour; "All" attacks use the white,
        /// many-coloured ones.
        /// </summary>
        private static AlienAttackComponent StartAttack(Entity host, Player player, Vector2 center, string attack, int id)
        {
            string color = attack.EndsWith("All") ? "white" : attack.EndsWith("Red") ? "Red" : attack.EndsWith("Green") ? "Green" : "Blue";
            var component = new AlienAttackComponent(player, center, attack, color, 1.6f, 0, id);
            host.Add(component);
            return component;
        }
    }
}
