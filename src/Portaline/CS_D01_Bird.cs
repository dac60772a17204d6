/*
 * Holds the player in the dummy state while the camera pans 2056 px left, sends R16_bird09_finish
 * and pans back to the player. OnEnd sets the D01_BirdCutscene flag, sends the signal only if the
 * coroutine had not, and returns the player to state 0.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.BelveRel.Portaline;
internal class CS_D01_Bird : CutsceneEntity {
    Player player;
    bool is_signal_sended1;
    bool is_signal_sended;
    public CS_D01_Bird(Player player) : base(true, false) {
        this.player = player;
    }
    public override void OnBegin(Level level) {
        player.StateMachine.State = Player.StDummy;
        player.StateMachine.Locked = true;
        Add(new Coroutine(Cutscene(level), true));
    }
    private IEnumerator Cutscene(Level level) {
        yield return 0.6f;
        // The pan runs as a separate coroutine over 1 s, while the 1.6 s wait below gives it time
        // to finish before the signal.
        Add(new Coroutine(CameraTo(level.Camera.Position + new Vector2(-2056f, 0f), 1f, Ease.CubeInOut)));
        yield return 1.6f;
        PortalController.SendSignal(level, "R16_bird09_finish");
        is_signal_sended = true;
        yield return 0.6f;
        yield return CameraTo(player.CameraTarget, 1f, Ease.CubeOut);
        EndCutscene(level);
    }
    public override void OnEnd(Level level) {
        // The flag is set in OnEnd, so it is recorded whether the cutscene ends normally or is
        // skipped.
        level.Session.SetFlag("D01_BirdCutscene");
        if (!is_signal_sended) PortalController.SendSignal(level, "R16_bird09_finish");
        player.StateMachine.Locked = false;
        player.StateMachine.State = 0;
    }
}
