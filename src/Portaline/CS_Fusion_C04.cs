/*
 * Runs a celebration scene. The player is locked, and the music that was playing is stored. Once
 * the player lands, they face right and walk 40 px while the first dialogue plays. The music is
 * then silenced for the second dialogue and restored before confetti and a sound at the player.
 * The scene ends after the third dialogue. OnEnd restores the music only on a skip and always
 * unlocks the player.
 */
using System;
using System.Collections;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.BelveRel;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline
{
    internal class CS_Fusion_C04 : CutsceneEntity
    {
        private Player player;

        private BadelineDummy dummy;

        private string music_old;

        public CS_Fusion_C04(Player player) : base(true, false)
        {
            this.player = player;
            base.Tag = Tags.HUD;
        }

        public override void OnBegin(Level level)
        {
            Methods.PlayerLock(this.player, true);
            // Read before anything changes the music, so the restore brings back the track that
            // was playing when the scene began.
            this.music_old = Audio.CurrentMusic;
            base.Add(new Coroutine(this.Cutscene(level), true));
        }

        private IEnumerator Cutscene(Level level)
        {
            while (!this.player.OnGround(1))
            {
                yield return null;
            }
            yield return 0.2f;
            this.player.Facing = Facings.Right;
            // Run beside the scene, so the 40-pixel walk goes on while the first dialogue is shown.
            base.Add(new Coroutine(this.player.DummyWalkTo(this.player.Center.X + 40f, false, 1f, false), true));
            this.dummy = level.Entities.FindFirst<BadelineDummy>();
            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C04A", new Func<IEnumerator>[0]);
            // Music stays off from here until the restore after the second dialogue.
            Audio.SetMusic(null, true, true);
            yield return 0.2f;
            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C04B", new Func<IEnumerator>[0]);
            yield return 0.7f;
            Audio.SetMusic(this.music_old, true, true);
            Audio.Play("event:/game/07_summit/checkpoint_confetti");
            // Spawned 12 px above the player's center.
            level.Add(new SummitCheckpoint.ConfettiRenderer(this.player.Center - new Vector2(0f, 12f)));
            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C04C", new Func<IEnumerator>[0]);
            yield return 0.2f;
            base.EndCutscene(level, true);
            yield break;
        }

        public override void OnEnd(Level level)
        {
            // A skip can end the scene while the music is still silenced. Restoring it here keeps
            // the level from staying silent.
            if (this.WasSkipped)
            {
                Audio.SetMusic(this.music_old, true, true);
            }
            Methods.PlayerLock(this.player, false);
        }
    }
}
