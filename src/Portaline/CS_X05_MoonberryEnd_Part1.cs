/*
 * Waits for the level's moon berry to be collected, then runs a closing sequence and moves the
 * player to room "d-00a". The coroutine watches the berry's private "collected" field through
 * DynData and marks a challenge complete. It then waits for the player to land, locks the player,
 * plays a dialogue and fades in a full-screen black overlay. A thank-you message is faded in and
 * out over it. OnEnd changes room only if the berry step was reached; otherwise it unlocks the
 * player where they stand.
 */
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Celeste.Mod.BelveRel.Portaline.PortalEnumerator;
using CollabUtils2.UI;

namespace Celeste.Mod.BelveRel.Portaline
{
    class CS_X05_MoonberryEnd_Part1 : CutsceneEntity
    {
        private Player player;
        private Strawberry berry;
        private DynData<Strawberry> dynBerry;
        private float rect_alpha;
        private float thanks_alpha;

        /// <summary>
        /// This is set only once the wait for the berry is over. OnEnd uses it to decide between
        /// changing room and simply unlocking the player.
        /// </summary>
        private bool is_berry_collected;

        public CS_X05_MoonberryEnd_Part1(Player player) : base(true, false)
        {
            this.player = player;

            Tag = Tags.HUD;
            Depth = -9999999;
        }

        public override void OnBegin(Level level)
        {
            // Loads the statistics before ChallengeComplete is called on them later.
            PortalStatisticController.LoadFromSession(level.Session);

            // Only the first berry whose Moon flag is set is watched. If there is none, dynBerry
            // stays null and the wait below is skipped.
            berry = level.Entities.FindAll<Strawberry>().FirstOrDefault(t => t.Moon);
            if (berry != null)
            {
                dynBerry = new DynData<Strawberry>(berry);
            }

            Add(new Coroutine(Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            // The wait also ends when the berry leaves the level, not only when it is collected.
            // Because of short-circuiting, dynBerry is read only when berry is not null.
            while (berry != null && level.Contains(berry) && !dynBerry.Get<bool>("collected"))
            {
                yield return null;
            }
            PortalStatisticController.ChallengeComplete("CC_PORTAL_CHALLENGE_X02");
            level.Session.SetFlag("Portal_X05_Moon_Part1");
            is_berry_collected = true;

            while (player != null && !player.OnGround())
            {
                yield return null;
            }

            Methods.PlayerLock(player, true);

            yield return 0.1f;

            Audio.SetMusic(null);

            yield return 0.2f;

            yield return Textbox.Say("CC_EVIDENCE02_PORTAL_DIALOGUE_X99A");

            // Overlay fade-in takes 1.8 s. Text fade-in takes 1.6 s, the hold lasts 2 s and the
            // text fade-out takes 1.2 s. With the 0.8 s pause, the sequence runs about 7.4 s after
            // the dialogue.
            while (rect_alpha < 1f)
            {
                rect_alpha += Engine.DeltaTime / 1.8f;
                yield return null;
            }
            while (thanks_alpha < 1f)
            {
                thanks_alpha += Engine.DeltaTime / 1.6f;
                yield return null;
            }
            
            yield return 2f;

            while (thanks_alpha > 0f)
            {
                thanks_alpha -= Engine.DeltaTime / 1.2f;
                yield return null;
            }

            yield return 0.8f;

            EndCutscene(level);
            yield break;
        }

        public override void OnEnd(Level level)
        {
            if (is_berry_collected)
            {
                level.OnEndOfFrame += () =>
                {
                    Leader.StoreStrawberries(player.Leader);
                    level.Remove(player);
                    level.UnloadLevel();
                    level.Session.Dreaming = false;
                    level.Session.Level = "d-00a";
                    // The respawn point is the spawn in "d-00a" nearest to the top centre of the
                    // current level bounds.
                    level.Session.RespawnPoint = new Vector2?(level.GetSpawnPoint(new Vector2(((level.Bounds.Left + level.Bounds.Right) / 2), level.Bounds.Top)));
                    level.LoadLevel(Player.IntroTypes.None, false);
                    Leader.RestoreStrawberries(level.Tracker.GetEntity<Player>().Leader);
                };
            }
            else
            {
                // Granted only where the berry wait is over: no moon berry, or one gone or collected.
                if (berry == null || !level.Contains(berry) || dynBerry.Get<bool>("collected"))
                {
                    PortalStatisticController.ChallengeComplete("CC_PORTAL_CHALLENGE_X02");
                }
                Methods.PlayerLock(player, false);
            }
        }

        public override void Render()
        {
            base.Render();

            if (rect_alpha > 0 && player != null)
            {
                Draw.Rect(0, 0, 1922f, 1082f, Color.Black * rect_alpha);
            }

            if (thanks_alpha > 0f)
            {
                // 160 × 6 by 90 × 6 gives 960,540, the centre of the HUD. A justify of 0.5,0.5
                // centres the text on that point.
                ActiveFont.Draw("THANK YOU FOR PLAYING!", new Vector2(160 * 6.0f, 90 * 6.0f), new Vector2(.5f, .5f), new Vector2(1f, 1f), Color.White * thanks_alpha);
            }
        }
    }
}
