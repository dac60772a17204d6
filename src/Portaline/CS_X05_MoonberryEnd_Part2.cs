/*
 * Plays the cutscene when the player arrives in the final room. It removes every moving platform,
 * gives the player back the Madeline sprite and, on the first arrival only, runs a wake-up
 * sequence. The show_dialogues value is read before the session flag is set, so it is true only
 * the first time. On later arrivals the coroutine ends at once.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using static Celeste.Mod.BelveRel.Portaline.PortalEnumerator;

namespace Celeste.Mod.BelveRel.Portaline
{
    class CS_X05_MoonberryEnd_Part2 : CutsceneEntity
    {
        private Player player;
        private float rect_alpha;

        private bool show_dialogues;
        private bool is_music_on;

        public CS_X05_MoonberryEnd_Part2(Player player) : base(true, false)
        {
            this.player = player;
            rect_alpha = 1f;
            Depth = -9999999;
        }

        public override void OnBegin(Level level)
        {
            show_dialogues = !level.Session.GetFlag("Portal_X05_Moon_Part2");
            level.Session.SetFlag("Portal_X05_Moon_Part2");

            Methods.PlayerLock(player, true);

            // Platforms are removed on every arrival, not only the first, skipped or not.
            foreach (MovingPlatform platform in level.Entities.FindAll<MovingPlatform>())
            {
                platform.RemoveSelf();
            }

            Add(new Coroutine(Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            // An active player gets the sprite reset on the next frame. An inactive one is reset
            // straight away.
            if (player != null)
            {
                if (player.Active)
                {
                    player.ResetSpriteNextFrame(PlayerSpriteMode.Madeline);
                }
                else
                {
                    player.ResetSprite(PlayerSpriteMode.Madeline);
                }
            }

            if (show_dialogues)
            {
                Audio.SetMusic(null);
            }

            if (show_dialogues)
            {
                // The black box fades out in 0.4 s. This happens only on the first arrival.
                while (rect_alpha > 0)
                {
                    rect_alpha -= Engine.DeltaTime / 0.4f;
                    yield return null;
                }

                if (player != null)
                {
                    player.DummyAutoAnimate = false;
                    player.Sprite.Play("wakeUp");
                    // Waits 1.4 s so the wake-up animation can play before the dialogue starts.
                    yield return 1.4f;
                }

                yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_X99B");

                Audio.SetMusic("event:/portal/music/YouKnowHer");
                is_music_on = true;
            }

            EndCutscene(level);
            yield break;
        }

        public override void OnEnd(Level level)
        {
            Methods.PlayerLock(player, false);

            // The music is started here only after a skip on the first arrival. Later arrivals
            // leave the current music unchanged.
            if (!is_music_on && show_dialogues)
            {
                Audio.SetMusic("event:/portal/music/YouKnowHer");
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
