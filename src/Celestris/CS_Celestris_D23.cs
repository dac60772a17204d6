using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.BelveRel.Celestris;

/// <summary>
/// Pays out the room's start points in steps of 25 while the game is paused, then resumes the game.
/// </summary>
internal class CS_Celestris_D23 : CutsceneEntity {
    private Player player;

    private CelestrisInflationEntity entity_inflation;
    private int count_points;
    public CS_Celestris_D23(Player player) : base(true, false) {
        this.player = player;
        GameController.SetGameState(GameStateEnum.Paused);
    }

    public override void OnBegin(Level level) {
        Add(new Coroutine(Cutscene(level)));

        entity_inflation = level.Entities.FindFirst<CelestrisInflationEntity>();
        // Start points are read here, so a skipped scene pays them too, and then frozen, so the
        // count tallied below cannot change during the scene.
        count_points = entity_inflation.GetStartPoints;
        entity_inflation.DeactivateStartPoints();
    }

    private IEnumerator Cutscene(Level level) {
        GameController.SetGameState(GameStateEnum.Paused);
        while (!Methods.PlayerCanMove(player)) {
            yield return 0.1f;
        }

        Methods.PlayerLock(player, true);
        player.Facing = Facings.Right;
        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_D23");

        // Example: 60 points pays 25, 25, 10: the last step pays what is left.
        while (count_points > 0) {
            Audio.Play("event:/ui/postgame/death_count");
            GameController.AddPoints(System.Math.Min(25, count_points));
            count_points -= 25;
            yield return 0.03f;
        }
        EndCutscene(level);
    }

    public override void OnEnd(Level level) {
        // Covers a skip during the tally. count_points never goes negative before the loop ends,
        // so no points are removed.
        if (count_points > 0) {
            GameController.AddPoints(count_points);
        }

        GameController.SetGameState(GameStateEnum.Normal);
        Methods.PlayerLock(player, false);
    }
}
