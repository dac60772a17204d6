/*
 * Pays the inflation entity's start points into the score in a scene with an NPC. The game is
 * Paused from construction until OnEnd sets it back to Normal. OnBegin turns the start points off
 * and finds the first NPC, which may be null. The coroutine waits until the player can move, locks
 * the player, talks, fades the NPC in and tallies the points in steps of 20. OnEnd pays any
 * remainder a skip left and unlocks the player.
 */
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.BelveRel.Celestris;

internal class CS_Celestris_C04 : CutsceneEntity {
    private Player player;

    private CelestrisInflationEntity entity_inflation;
    private NPC npc_granny;
    private int count_points;
    public CS_Celestris_C04(Player player) : base(true, false) {
        this.player = player;
        GameController.SetGameState(GameStateEnum.Paused);
    }

    public override void OnBegin(Level level) {
        Add(new Coroutine(Cutscene(level)));

        entity_inflation = level.Entities.FindFirst<CelestrisInflationEntity>();
        entity_inflation.DeactivateStartPoints();

        npc_granny = level.Entities.FindFirst<NPC>();
    }

    private IEnumerator Cutscene(Level level) {
        GameController.SetGameState(GameStateEnum.Paused);
        count_points = entity_inflation.GetStartPoints;

        // Hidden so it can fade in after the first line of dialog.
        if (npc_granny != null) npc_granny.Visible = false;

        while (!Methods.PlayerCanMove(player)) {
            yield return 0.1f;
        }
        Methods.PlayerLock(player, true);
        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_C04A");
        yield return 0.3f;

        if (npc_granny != null) {
            npc_granny.Visible = true;
            Sprite sprite = npc_granny.Sprite;
            if (sprite != null) {
                float alpha = 0;
                // Alpha rises by 0.1 every 0.03 s, about ten steps. The color is then set to full
                // white so float error leaves no partial alpha.
                while (alpha < 1) {
                    alpha += 0.1f;
                    sprite.Color = Color.White * alpha;
                    yield return 0.03f;
                }
                sprite.Color = Color.White;
            }
        }

        yield return 0.1f;

        player.Facing = Facings.Right;
        yield return 0.1f;

        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_C04B");

        // Example: 50 points pays 20, 20, 10: the last step pays what is left, and count_points
        // then drops below zero.
        while (count_points > 0) {
            Audio.Play("event:/ui/postgame/death_count");
            GameController.AddPoints(System.Math.Min(20, count_points));
            count_points -= 20;
            yield return 0.03f;
        }

        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_C04C");
        EndCutscene(level);
    }


    public override void OnEnd(Level level) {
        if (count_points > 0) {
            GameController.AddPoints(count_points);
        }
        if (npc_granny != null) npc_granny.Visible = true;

        GameController.SetGameState(GameStateEnum.Normal);
        Methods.PlayerLock(player, false);
    }
}
