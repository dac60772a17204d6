/*
 * A solid block that moves the ant's speed one entry up or down a sorted list of allowed speeds on
 * each dash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel {
    [CustomEntity("BelveRel/LangtonSpeedBlock")]
    class LangtonSpeedBlock : Solid {
        private LangtonAnt lang;
        private MTexture texture;
        private List<int> list_speeds;
        private bool is_increase;

        public LangtonSpeedBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true) {
            texture = GFX.Game[data.Attr("texture", "")];
            is_increase = data.Bool("increase", false);
            list_speeds = new List<int>();
            int temp;
            // Commas and semicolons both separate entries, and entries that do not parse as
            // integers are skipped; sorting lets the dash handler find neighbors by counting.
            foreach (string speed in data.Attr("listSpeeds", "").Replace(",", ";").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
                if (int.TryParse(speed, out temp)) {
                    list_speeds.Add(temp);
                }
            }
            list_speeds.Sort();
        }

        public override void Awake(Scene scene) {
            base.Awake(scene);
            lang = (scene as Level).Entities.FindFirst<LangtonAnt>();
            this.OnDashCollide = new DashCollision(this.onDashCollide);
        }

        protected virtual DashCollisionResults onDashCollide(Player player, Vector2 dir) {
            if (lang != null && list_speeds.Count > 0) {
                Audio.Play("event:/portal/Button Arm");
                int cur_speed = lang.GetSpeed;
                // Counts entries at or below the current speed, which is the index of the next
                // larger entry. With list 5, 10, 20: speed 10 gives 2, so increasing picks 20 and
                // decreasing subtracts 2 to pick 5; speed 12, not in the list, subtracts 1 to pick
                // 10.
                int index = list_speeds.Count(t => t <= cur_speed);
                if ( !is_increase) index -= list_speeds.Exists(t => t == cur_speed) ? 2 : 1;
                // Clamps at both ends, so the list's ends stay fixed.
                if (index < 0) index = 0;
                else if (index >= list_speeds.Count) index = list_speeds.Count - 1;
                lang.SetSpeed(list_speeds[index]);
                return DashCollisionResults.Rebound;
            } else return DashCollisionResults.NormalCollision;
        }

        public override void Render() {
            base.Render();
            texture.DrawCentered(Center);
        }
    }
}
