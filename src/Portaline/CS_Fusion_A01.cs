/*
 * Scripted scene that locks the player, waits for her to land and walks her 48 units right, then
 * runs dialogue around a staged lighting sequence. Five step flags switch on one by one, a summary
 * flag follows, the portal controller gets the start signal, and every Pellet receives a light.
 * The progress booleans record which effects have already happened. OnEnd also runs when the scene
 * is skipped, so it applies the missing effects before unlocking the player.
 */
using System.Collections;
using Celeste.Mod.BelveRel.Import;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    class CS_Fusion_A01 : CutsceneEntity
    {
        Player player;
        bool is_platforms_activated;
        bool is_light_created;
        bool is_pellets_rotated;

        public CS_Fusion_A01(Player player) : base(true, false)
        {
            this.player = player;
        }

        public override void OnBegin(Level level)
        {
            Methods.PlayerLock(player, true);
            Add(new Coroutine(Cutscene(level), true));
        }

        private IEnumerator Cutscene(Level level)
        {
            while (!player.OnGround()) yield return null;

            yield return 0.15f;
            yield return player.DummyWalkTo(player.Center.X + 48, false, 1f, false);
            player.Facing = Facings.Right;

            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_A01A");

            yield return 0.3f;

            for (int i = 1; i <= 5; i++) //каждая клетка освещается отдельно
            {
                // Sets flags a01_flaglight_step1 through step5, 0.04 s apart; OnEnd clears all of
                // them afterwards.
                level.Session.SetFlag("a01_flaglight_step" + i, true);
                yield return 0.04f;
            }

            level.Session.SetFlag("a01_flaglight", true); //сигналим, что начали освещение
            
            yield return 0.6f;

            PortalController.SendSignal(level, "a01_start");
            // Marked right after the signal, so a skip from here on does not send a01_start a
            // second time.
            is_platforms_activated = true;

            yield return 0.4f;
            foreach(Pellet pel in level.Entities.FindAll<Pellet>())
            {
                pel.CreateLight();
            }
            // Marked after every Pellet has its light, so OnEnd does not create the lights again.
            is_light_created = true;

            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_A01B");

            yield return 0.3f;
        
            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_A01C");

            EndCutscene(level);
            yield break;
        }

        public override void OnEnd(Level level)
        {
            level.Session.SetFlag("a01_flaglight", true);//чтоб точно включить
            if(!is_platforms_activated)
            {
                PortalController.SendSignal(level, "a01_start");
            }

            // The step flags are cleared once the summary flag is on, which leaves only
            // a01_flaglight set.
            for (int i = 1; i <= 5; i++)
            {
                level.Session.SetFlag("a01_flaglight_step" + i, false);
            }

            // a01_pellets is sent on every ending, whether skipped or not, and nowhere in the
            // coroutine.
            PortalController.SendSignal(level, "a01_pellets");
            if (!is_light_created)
            {
                foreach (Pellet pel in level.Entities.FindAll<Pellet>())
                {
                    pel.CreateLight();
                }
            }

            Methods.PlayerLock(player, false);
        }
    }
}
