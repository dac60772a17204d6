/*
 * Cutscene that splits a Badeline dummy off the player, plays dialogue, and then runs a
 * full-screen darkening with flicker. Afterwards the dummy floats back into the player and
 * vanishes, and the b00_baddyskin flag is set. koef_room_light is the overlay opacity shared by
 * the coroutine, which changes it only through SetRoomLight, and by Render, which draws the black
 * overlay. The HUD tag makes that overlay draw in screen space. If the scene is skipped, OnEnd
 * sets the flag and removes the dummy, then unlocks the player.
 */
using System.Collections;
using Monocle;
using Celeste.Mod.BelveRel.Import;

namespace Celeste.Mod.BelveRel.Portaline
{
    class CS_Fusion_B00 : CutsceneEntity
    {
        Player player;
        BadelineDummyCustom dummy;
        bool is_madeline_replaced;
        /// <summary>
        /// Opacity of the black overlay; 0 draws nothing.
        /// </summary>
        float koef_room_light;

        public CS_Fusion_B00(Player player) : base(true, false)
        {
            this.player = player;
            Tag = Tags.HUD;
        }

        public override void OnBegin(Level level)
        {
            Methods.PlayerLock(player, true);
            Add(new Coroutine(Cutscene(level), true));
        }

        private IEnumerator Cutscene(Level level)
        {
            while (!player.OnGround()) yield return null;

            yield return 0.2f;

            Audio.Play(SFX.char_bad_maddy_split);
            level.Add(dummy = new BadelineDummyCustom(player, player.Position, "", 27f, false, true, ""));
            yield return dummy.FloatTo(dummy.Position + new Microsoft.Xna.Framework.Vector2(24f, -16f), -1);

            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_B00A");

            yield return 0.3f;

            Audio.Play("event:/portal/Button Arm");

            yield return 0.2f;

            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_B00B");
            Audio.Play("event:/fusion/glados_disable");

            yield return 0.3f;

            SetRoomLight(level, 0f);
            // Darkness rises at 1/0.25 per second, so reaching 0.4 takes about 0.1 s, and the loop
            // can stop slightly above 0.4.
            while(koef_room_light < 0.4f)
            {
                SetRoomLight(level, koef_room_light + Engine.DeltaTime / 0.25f);
                yield return null;
            }
            // 30 random levels in [0.3, 0.7), each held for 0.02 s, give about 0.6 s of flicker
            // before the overlay is switched off.
            for (int i = 0; i < 30; i++)
            {
                SetRoomLight(level, 0.3f + Calc.Random.NextFloat(0.4f));
                yield return 0.02f;
            }
            SetRoomLight(level, 0f);

            yield return 1.4f;

            // 24 more flickers (about 0.48 s), then a jump to 0.6 that fades out at 1/1.2 per
            // second, which takes about 0.72 s.
            for (int i = 0; i < 24; i++)
            {
                SetRoomLight(level, 0.3f + Calc.Random.NextFloat(0.4f));
                yield return 0.02f;
            }
            SetRoomLight(level, 0.6f);
            while (koef_room_light > 0f)
            {
                SetRoomLight(level, koef_room_light - Engine.DeltaTime / 1.2f);
                yield return null;
            }

            yield return 0.9f;

            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_B00C");

            yield return 0.2f;
            
            yield return dummy.FloatTo(player.Center);

            dummy.Vanish();

            level.Session.SetFlag("b00_baddyskin", true);
            is_madeline_replaced = true;
            EndCutscene(level);
            yield break;
        }

        void SetRoomLight(Level level, float value)
        {
            koef_room_light = value;
        }

        public override void Render()
        {
            base.Render();
            if(koef_room_light > 0f)
            {
                // 320x180 scaled by 6 is 1920x1080, and the one-unit margin on each side covers
                // the edges of the HUD space.
                Draw.Rect(-1f, -1f, 320f * 6 + 2, 180f * 6 + 2, Microsoft.Xna.Framework.Color.Black * koef_room_light);
            }
        }

        public override void OnEnd(Level level)
        {
            // Only on a skip: the flag is set here, and the dummy is removed if it had already
            // been created.
            if (!is_madeline_replaced)
            {
                level.Session.SetFlag("b00_baddyskin", true);
                if (dummy != null)
                {
                    dummy.Vanish();
                }
            }
            Methods.PlayerLock(player, false);
        }
    }
}
