/*
 * Raises the surface lift: it waits until the player lands, optionally plays a dialogue, lifts the
 * first TrackPlatform 40 px over about a second, pans the camera 330 px up and holds it with a
 * camera lock while a closing dialogue plays. The total portal count picks which lines appear.
 * OnEnd removes the camera lock, snaps the platform to its raised spot and returns the player to
 * state 0.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline;
internal class CS_D02_SurfaceLift : CutsceneEntity {
    Player player;
    TrackPlatform platform;
    Vector2 pos;
    public CS_D02_SurfaceLift(Player player) : base(true, false) {
        this.player = player;
    }
    public override void OnBegin(Level level) {
        player.StateMachine.State = Player.StDummy;
        player.StateMachine.Locked = true;
        // Needs a TrackPlatform in the level, because its Position is read on the next line.
        platform = level.Entities.FindAll<TrackPlatform>().FirstOrDefault();
        // pos keeps the starting location, and both the lift loop and OnEnd offset from it.
        pos = platform.Position;
        Add(new Coroutine(Cutscene(level), true));
    }
    private IEnumerator Cutscene(Level level) {
        // Camera updates are forced while the player falls onto the platform, and stop once they
        // land.
        player.ForceCameraUpdate = true;
        while (!player.OnGround(1)) {
            yield return null;
        }
        player.ForceCameraUpdate = false;
        // Below 99 portals the opening SURFACE00 line plays. At exactly 99 it is skipped, and the
        // SURFACE99 line plays later.
        if (BelveRelModule.Instance.Session.PortalsCountTotal < 99) {
            yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_D02_SURFACE00");
        }
        yield return 0.4f;
        float platform_dy = 0f;
        // The platform rises 40 px per second. The loop stops once dy drops below -40, so it ends
        // a frame's step past -40, e.g. -40.5 at 60 fps.
        while (platform_dy >= -40f) {
            platform_dy -= 40f * Engine.DeltaTime;
            platform.SetNewLocation(pos + new Vector2(0f, platform_dy));
            yield return null;
        }
        yield return 0.6f;
        yield return CameraTo(level.Camera.Position - new Vector2(0f, 330f), 1f, Ease.CubeOut);
        // Holds the camera in BoostSequence mode during the closing dialogue. OnEnd turns the mode
        // back to None.
        level.CameraLockMode = Level.CameraLockModes.BoostSequence;
        if (BelveRelModule.Instance.Session.PortalsCountTotal < 99) {
            yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_D02_SURFACE01");
        } else {
            yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_D02_SURFACE99");
        }
        yield return 0.4f;
        EndCutscene(level);
    }
    public override void OnEnd(Level level) {
        level.CameraLockMode = Level.CameraLockModes.None;
        // Sets the platform to exactly 40 px above its start, both after the loop's small
        // overshoot and after a skip during the rise.
        if (platform is not null) platform.SetNewLocation(pos + new Vector2(0f, -40f));
        player.StateMachine.Locked = false;
        player.StateMachine.State = 0;
    }
}
