/*
 * Shows a HUD text window that fades in at 4 alpha per second, a quarter second from hidden to
 * opaque, and then types out its text one character per frame. Deactivating fades it out, and the
 * typed count resets to zero only after alpha reaches zero, so a window shown again types from the
 * start. While visible, its position is recomputed each frame from a level location plus a fixed
 * offset.
 */
using System;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Helpers;
using FMOD.Studio;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using MonoMod.Utils;
using MonoMod.RuntimeDetour;

namespace Celeste.Mod.BelveRel
{
	class TextWindowUI : Entity
	{
		private Level level;
        private Vector2 location, position_del;
        private Vector2 position_center;
        private MTexture texture_background;
        private Color color_background, color_texture;
        private string text;
        /// <summary>
        /// text_length is how many characters of text are currently revealed.
        /// </summary>
        private int width, height, text_length;
        private float alpha;

        private bool is_active;

        public TextWindowUI(Vector2 location, Vector2 position_del, int width, int height, Color color_background, Color color_texture, string text, bool is_active = true)
        {
            this.location = location;
            this.position_del = position_del;
            this.width = width;
            this.height = height;
            this.color_background = color_background;
            this.color_texture = color_texture;
            this.text = text;
            this.texture_background = GFX.Gui["Evidence02/celestris/windowBackground"];
            this.is_active = is_active;
            // A window built inactive starts fully transparent, so it does not flash before fading
            // in.
            this.alpha = is_active ? 1 : 0;
            Tag = Tags.HUD;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
        }

        public override void Update()
        {
            base.Update();
            if(is_active){
                if(alpha < 1f){
                    alpha += 4f * Engine.DeltaTime;
                }
                // Typing starts only once the window is fully opaque, and it advances per Update
                // frame rather than per second.
                if(alpha >= 1f && text_length < text.Length){
                    text_length ++;
                }
            }else{
                if(alpha > 0f) {
                    alpha -= 4f * Engine.DeltaTime;
                }
                else if(text_length > 0){
                    text_length = 0;
                }
            }
            if(alpha > 0f) {
                // The position is refreshed only while the window is visible.
                this.position_center = Methods.PositionToMouseCoords(level, location) + position_del;
            }
        }

        public override void Render()
        {
            base.Render();
            if(alpha > 0f)
            {
                Draw.Rect(position_center, width, height, color_background * alpha);

                this.texture_background.Draw(position_center, Vector2.Zero, color_texture * alpha,
                    new Vector2(1f * width / this.texture_background.Width, 1f * height / this.texture_background.Height));

                Draw.HollowRect(position_center, width, height, Color.Black * alpha);

                // Only the revealed prefix is split, on Environment.NewLine, and each line is
                // drawn 40 px below the previous one.
                string[] text_mass = text.Substring(0, text_length).Split(new[]{ Environment.NewLine }, StringSplitOptions.None);
                int ny = 0;
                foreach(string s in text_mass){
                    ActiveFont.DrawOutline(s, position_center + new Vector2(20f, 20 + ny), Vector2.Zero, 
                        new Vector2(0.6f, 0.6f), Color.Black * alpha, 1f, Color.White * alpha);
                    ny += 40;
                }
            }
        }

        public void SetActive(bool value){
            is_active = value;
        }

        /// <summary>
        /// Setting a shorter text clamps text_length to the new text's length so Render stays in
        /// range.
        /// </summary>
        public string GetText{
            get{ return text; }
            set{ text = value; if(text_length > text.Length) text_length = text.Length; }
        }
    }
}
