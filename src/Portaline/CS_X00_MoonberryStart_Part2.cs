/*
 * Plays the arrival cutscene after the room change. The player is locked, the music stops, and a
 * black box around the player fades out over 1.2 s. Then new music starts and one dialogue plays.
 * OnEnd unlocks the player and starts the same music if a skip happened before it began.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using static Celeste.Mod.BelveRel.Portaline.PortalEnumerator;

namespace Celeste.Mod.BelveRel.Portaline
{
    class CS_X00_MoonberryStart_Part2 : CutsceneEntity
    {
        private Player player;
        private float rect_alpha;

        private bool show_dialogues;
        private bool is_music_on;

        public CS_X00_MoonberryStart_Part2(Player player) : base(true, false)
        {
            this.player = player;
            // The scene starts fully black. The overlay is drawn in world space as a 640×360 box
            // centred on the player.
            rect_alpha = 1f;
            Depth = -9999999;
        }

        public override void OnBegin(Level level)
        {
            show_dialogues = !level.Session.GetFlag("Portal_X00_Moon_DialoguePart2");

            Methods.PlayerLock(player, true);

            Add(new Coroutine(Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            yield return 1f;

            Audio.SetMusic(null);

            yield return 0.3f;

            while (rect_alpha > 0f)
            {
                rect_alpha -= Engine.DeltaTime / 1.2f;
                yield return null;
            }

            Audio.SetMusic("event:/portal/music/nightclub");
            // Records that the music has started, so OnEnd does not start it a second time.
            is_music_on = true;

            yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_X00");

            EndCutscene(level);
            yield break;
        }

        public override void OnEnd(Level level)
        {
            Methods.PlayerLock(player, false);

            // If the cutscene is skipped before the fade ends, the music is still started here.
            if (!is_music_on)
            {
                Audio.SetMusic("event:/portal/music/nightclub");
            }
        }

        public override void Render()
        {
            base.Render();

            if (rect_alpha > 0f && player != null)
            {
                Draw.Rect(player.X - 320f, player.Y - 180f, 640f, 360f, Color.Black * rect_alpha);
            }
        }
    }
}
