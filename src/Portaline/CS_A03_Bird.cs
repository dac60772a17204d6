/*
 * Plays a short bird dialogue with the player held in the dummy state. If a BirdNPC exists, the
 * camera pans partway toward it, a second dialogue plays, and the camera eases back to the player
 * before OnEnd unlocks the player and returns them to state 0.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;
internal class CS_A03_Bird : CutsceneEntity {
    Player player;

    public CS_A03_Bird(Player player) : base(true, false) {
        this.player = player;
    }
    public override void OnBegin(Level level) {
        player.StateMachine.State = Player.StDummy;
        player.StateMachine.Locked = true;
        Add(new Coroutine(Cutscene(level), true));
    }
    private IEnumerator Cutscene(Level level) {
        yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A03_BIRD1");
        BirdNPC bird = level.Entities.FindFirst<BirdNPC>();
        if (bird is not null) {
            // The target moves horizontally by half the gap between bird and player, e.g. player X
            // 100 and bird X 300 shift it by +100. It runs as its own coroutine, so the 0.8 s wait
            // overlaps the 1 s pan.
            Add(new Coroutine(CameraTo(
                player.CameraTarget + new Vector2((bird.Center.X - player.Center.X), 0f) / 2f,
                1f, Ease.CubeInOut, 0f)));
            yield return 0.8f;
        }
        yield return 0.6f;
        yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A03_BIRD2");
        yield return CameraTo(player.CameraTarget, 1f, Ease.CubeOut, 0f);
        EndCutscene(level);
    }
    public override void OnEnd(Level level) {
        // Unlock comes first, because a locked state machine would not accept the state change.
        player.StateMachine.Locked = false;
        player.StateMachine.State = 0;
    }
}
