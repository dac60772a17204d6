/*
 * Shows a HUD window that lists, per room, a dialog-based name and the saved Celestris score, plus
 * the overall score record. The rows are built once in the constructor from save data. Update
 * grows or shrinks the window height toward open or closed and keeps it anchored 140 px above its
 * level location. Render draws only the rows that fit the current height, so rows appear as the
 * window unfolds.
 */
using System;
using System.Collections.Generic;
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
	class HallOfFameUI : Entity
	{
		private Level level;
        private Vector2 location, position_center;
        private MTexture texture_background;
        private Color color_background;
        private int width, height;
        private float height_current;

        private string title, label_record;
        private bool is_active;
        /// <summary>
        /// Each row holds the display name at index 0 and the score text at index 1.
        /// </summary>
        private string[,] mass_rows;

        public HallOfFameUI(Vector2 location, string list_rooms, int width, int height, Color color_background, bool is_active = true)
        {
            this.location = location;
            this.width = width;
            this.height = height;
            this.color_background = color_background;
            this.texture_background = GFX.Gui["Evidence02/celestris/windowBackground"];
            this.is_active = is_active;

            Tag = Tags.HUD;

            Dictionary<string, int> data = BelveRelModule.Instance.SaveData.CelestrisLevelPoints;
            title = Dialog.Get("CC_EVIDENCE02_CELESTRIS_HALL_TITLE");
            label_record = Dialog.Get("CC_EVIDENCE02_CELESTRIS_HALL_RECORD");
 
            // The list is comma separated with no trimming. A room "a-01" looks up
            // "CC_EVIDENCE02_CELESTRIS_ROOM_A01" and prefers the "HALL" variant of that key when
            // it exists. Rooms without a saved score show "-".
            string[] l = list_rooms.Split(',');
            int z = l.Length;
            mass_rows = new string[z, 2];
            for(int i = 0; i < z; i++){
                string lvl = l[i];
                string str = "CC_EVIDENCE02_CELESTRIS_ROOM_" + lvl.Replace("-", "").ToUpper();
                if(Dialog.Has(str.Replace("ROOM", "HALL"))) str = str.Replace("ROOM", "HALL");
                mass_rows[i, 0] = Dialog.Get(str).Replace("{n}", " ");
                mass_rows[i, 1] = data.ContainsKey(lvl) ? data[lvl].ToString() : "-";
            }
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
                // The window opens at 1152 px/s and closes at 1728 px/s, so an 800 px window takes
                // about 0.69 s to open and 0.46 s to close.
                if(height_current < height) height_current += 1152f * Engine.DeltaTime;
            }else{
                if(height_current > 0f) height_current -= 1728f * Engine.DeltaTime;
            }
            if(height_current > 0f) {
                // The window is centred horizontally on the location, and its bottom edge rises
                // with the height, so it unfolds upward.
                this.position_center = Methods.PositionToMouseCoords(level, location) + new Vector2(-width / 2, -height_current - 140f);
            }
        }

        public override void Render()
        {
            base.Render();
            if(height_current > 0f)
            {
				Draw.Rect(position_center, width, height_current, Color.White);

                this.texture_background.Draw(position_center, Vector2.Zero, color_background,
					new Vector2(1f * width / this.texture_background.Width, 1f * height_current / this.texture_background.Height));
                Draw.HollowRect(position_center, width, height_current, Color.Black);

                ActiveFont.DrawOutline(title, position_center + new Vector2(width / 2, 40f), new Vector2(0.5f), new Vector2(0.75f), Color.Black, 1f, Color.White);

                int ny = 0;
                for(int i = 0; i < mass_rows.GetLength(0); i++){
                    // Rows are 40 px apart starting 70 px down, and each needs 90 px of height
                    // below its offset. Once one row does not fit, ny stops growing, so no later
                    // row is drawn either.
                    if(ny < height_current - 90f){
                        ActiveFont.DrawOutline(mass_rows[i,0], position_center + new Vector2(40f, 70 + ny), Vector2.Zero, new Vector2(0.6f), Color.Black, 1f, Color.White);
                        ActiveFont.DrawOutline(mass_rows[i,1], position_center + new Vector2(500f, 70 + ny), Vector2.Zero, new Vector2(0.6f), Color.Black, 1f, Color.White);
                        ny += 40;
                    }
                }

                // The record footer at 730 px appears only once the height passes 760, which
                // leaves space for the separator and its text.
                if(height_current > 760f){
                    Draw.Line(position_center + new Vector2(0f, 730f), position_center + new Vector2(width, 730f), Color.Black);
                    ActiveFont.DrawOutline(label_record, position_center + new Vector2(40f, 745f), Vector2.Zero, new Vector2(0.6f), Color.Black, 1f, Color.White);
                    ActiveFont.DrawOutline(BelveRelModule.Instance.SaveData.CelestrisScoreRecord.ToString(), position_center + new Vector2(500f, 745f), Vector2.Zero, new Vector2(0.6f), Color.Black, 1f, Color.White);
                }
            }
        }

        public void SetActive(bool value){
            is_active = value;
        }
    }
}
