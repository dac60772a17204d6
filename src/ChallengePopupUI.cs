/*
 * Shows a HUD challenge card that slides in from the right edge, holds for 7.2 seconds, then
 * slides down off screen and removes itself. The three constructors take either a texture, a
 * dialog key with the suffixes _TITLE and _DESC, or two dialog ids. Added gives each card a
 * stacking id so that simultaneous cards sit in separate rows 180 px apart.
 */
using Celeste;
using Celeste.Mod.Entities;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.RuntimeDetour;
using MonoMod.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel
{
	class ChallengePopupUI : Entity
	{
		private Level level;
        private MTexture texture;
        private Color color;
        private string title, label, sound;
        /// <summary>
        /// x and y are the card's top-left corner in HUD pixels, and w and h are its size.
        /// </summary>
        private float x, y, w, h;
        private float margin_x, state_timer;
        private float texture_scale;
        /// <summary>
        /// state 0 slides in, 1 holds and 2 slides out.
        /// </summary>
        private int id, state;

        public ChallengePopupUI(MTexture texture, Color color, string title, string label, float limit_texture_size = 0f, string sound = "event:/new_content/game/10_farewell/pico8_flag")
        {
            Tag = Tags.HUD;
            this.texture = texture;
            this.color = color;
            this.title = title;
            this.label = label;
            this.sound = sound;
            // A non-zero limit fits the texture's width to that size; a 64 limit on a 128-wide
            // texture gives a scale of 0.5. Zero keeps the native size.
            this.texture_scale = limit_texture_size == 0f ? 1f : limit_texture_size / texture.Width;
        }

        public ChallengePopupUI(Color color, string key, string texture_name = "challengeTrophyBased", float limit_texture_size = 0f)
		{
            Tag = Tags.HUD;
            this.texture = GFX.Game["decals/CC/Evidence02/" + texture_name];
            this.color = color;
            this.title = Dialog.Clean(key + "_TITLE");
            this.label = Dialog.Clean(key + "_DESC");
            this.sound = "event:/new_content/game/10_farewell/pico8_flag";
            this.texture_scale = limit_texture_size == 0f ? 1f : limit_texture_size / texture.Width;
        }

        public ChallengePopupUI(Color color, string title, string label, string texture_name = "challengeTrophyBased", float limit_texture_size = 0f)
		{
            Tag = Tags.HUD;
            this.texture = GFX.Game["decals/CC/Evidence02/" + texture_name];
            this.color = color;
            this.title = Dialog.Clean(title);
            this.label = Dialog.Clean(label);
            this.sound = "event:/new_content/game/10_farewell/pico8_flag";
            this.texture_scale = limit_texture_size == 0f ? 1f : limit_texture_size / texture.Width;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
            List<ChallengePopupUI> list = level.Entities.FindAll<ChallengePopupUI>();
            // The id is one more than the highest id among the popups found here, or 0 when none
            // are found. An id of 1 gives y = 900, so the card spans 900 to 1060.
            this.id = list.Count == 0 ? 0 : list.Max((ChallengePopupUI t) => t.id) + 1;
            // An empty sound string suppresses the chime.
            if (sound != "") Audio.Play(sound);
            // The card starts just past the right edge of the 1920 px HUD.
            this.x = 1920f;
            this.y = 1080 - 180 * id;
            this.w = 320f;
            this.h = 160f;
            this.margin_x = 20f;
        }


        public override void Update()
        {
            base.Update();
            switch(state)
            {
                case 0:
                    // The card slides left at 320 px/s until its right edge is 20 px from the
                    // screen edge, at x = 1580, about 1.06 s from the start. It then snaps to that
                    // value so it does not overshoot.
                    if(x > 1920f -  w - margin_x) {
                        x -= 320f * Engine.DeltaTime;
                    }else{
                        x = 1920f - w - margin_x;
                        state_timer = 0f;
                        state ++;
                    }
                    break;
                case 1:
                    state_timer += Engine.DeltaTime;
                    if(state_timer >= 7.2f){
                        state_timer = 0f;
                        state ++;
                    }
                    break;
                case 2:
                    // The card drops at 200 px/s and is removed once its top passes the 1080 px
                    // bottom edge.
                    y += 200f * Engine.DeltaTime;
                    if(y > 1080f){
                        RemoveSelf();
                        break;
                    }
                    break;
            }
        }

        public override void Render()
        {
            base.Render();
            Draw.Rect(x, y, w, h, Color.Black);
            Draw.HollowRect(x, y, w, h, color);
            Draw.HollowRect(x + 3f, y + 3f, w - 6f, h - 6f, color);
            // The icon sits in the left part of the card and the label is shifted right to leave
            // it room.
            texture.DrawCentered(new Vector2(x + h/2f - 23f, y + h/2f + 13f), Color.White, texture_scale);
            ActiveFont.Draw(title, new Vector2(x + w/2f, y + 30f), new Vector2(0.5f), new Vector2(0.5f), Color.White);
            ActiveFont.Draw(label, new Vector2(x + w/2f + 34f, y + 95f), new Vector2(0.5f), new Vector2(0.4f), Color.White);
        }
    }
}
