/*
 * Sets the R14_glassdoor flag, then after 1.2 s switches music, plays confetti and a sound over
 * the player, and plays one dialogue. OnEnd switches the music only if the coroutine had not done
 * it yet, then unlocks the player.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;
internal class CS_A14_Glassdoor : CutsceneEntity {
    Player player;
    /// <summary>
    /// Becomes true once the music switch has run, which keeps OnEnd from setting the same music
    /// again.
    /// </summary>
    bool is_music_changed;

    public CS_A14_Glassdoor(Player player) : base(true, false) {
        this.player = player;
    }
    public override void OnBegin(Level level) {
        Methods.PlayerLock(player, true);
        Add(new Coroutine(Cutscene(level), true));
    }
    private IEnumerator Cutscene(Level level) {
        level.Session.SetFlag("R14_glassdoor");
        yield return 1.2f;
        Audio.SetMusic("event:/portal/music/TurretWifeSerenade", true, true);
        if (player is not null) {
            Audio.Play("event:/game/07_summit/checkpoint_confetti");
            // The confetti appears 12 px above the player's center.
            level.Add(new SummitCheckpoint.ConfettiRenderer(player.Center - new Vector2(0f, 12f)));
        }
        is_music_changed = true;
        yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_A14_GLASSDOOR");
        EndCutscene(level);
    }
    public override void OnEnd(Level level) {
        if (!is_music_changed) Audio.SetMusic("event:/portal/music/TurretWifeSerenade", true, true);
        Methods.PlayerLock(player, false);
    }
}
