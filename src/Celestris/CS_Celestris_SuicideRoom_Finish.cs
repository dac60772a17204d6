/*
 * Runs the ending cutscene of the Celestris room. It silences the music, locks the player and
 * starts a coroutine that deactivates every EyeTurret and removes leftover BossShots. It then
 * waits for the player to land, walks them out and back and shows the closing dialogue. OnEnd
 * unlocks the player and adds a yellow challenge popup.
 */
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.BelveRel.Celestris;

internal class CS_Celestris_SuicideRoom_Finish : CutsceneEntity
{
    private Player player;

    public CS_Celestris_SuicideRoom_Finish(Player player) : base(true, false)
    {
        this.player = player;
    }

    public override void OnBegin(Level level)
    {
        Audio.SetMusic(null);
        player.PlayerLock(true);
        Add(new Coroutine(Cutscene(level), true));
    }

    private IEnumerator Cutscene(Level level)
    {
        foreach (EyeTurret turret in level.Entities.FindAll<EyeTurret>())
        {
            turret.Deactivate();
        }

        foreach (BossShot shot in level.Entities.FindAll<BossShot>())
        {
            shot.RemoveSelf();
        }

        if (this.player.Active)
        {
            player.ResetSpriteNextFrame(PlayerSpriteMode.Madeline);
        }
        else
        {
            player.ResetSprite(PlayerSpriteMode.Madeline);
        }

        // The walk below is measured from where the player lands, so it cannot begin in mid-air.
        while (!this.player.OnGround())
        {
            yield return null;
        }

        // Saved so the second walk returns exactly to the landing point, 36 pixels after the first
        // walk's end.
        Vector2 pos_start = player.Position;

        yield return 1.2f;

        this.player.Facing = Facings.Left;
        yield return player.DummyWalkTo(pos_start.X - 36, false, 1f);
        yield return 1f;

        this.player.Facing = Facings.Right;
        yield return player.DummyWalkTo(pos_start.X, false, 1f);

        yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_SUICIDE_ROOM_FINISH");
        yield return 0.4f;

        base.EndCutscene(level, true);
    }

    public override void OnEnd(Level level)
    {
        // The lock set in OnBegin is released here, so the player is never left locked once the
        // cutscene ends.
        player.PlayerLock(false);
        level.Add(new ChallengePopupUI(Color.Yellow, "CC_EVIDENCE02_CELESTRIS_ACH_D99Z", "room12a", 0));
    }
}
