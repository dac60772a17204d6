/*
 * Draws a small bordered box showing a text row taken from the Pellet nearest to it, which is
 * picked once in Awake. If no Pellet exists, the box shows "ERR".
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/PelletDisplay")]
    class PelletDisplay : Entity
    {
        private Pellet pellet;
        private Color color_border;
        private Color color_inside;
        private Color color_text;
        private int width;
        private int height;
        private string format;
        private string type;

        public PelletDisplay(EntityData data, Vector2 offset)
            : base(data.Position + offset)
        {
            color_border = Methods.GetColorFromString(data.Attr("colorBorder", "OrangeRed"));
            color_inside = Methods.GetColorFromString(data.Attr("colorInside", "Black"));
            color_text = Methods.GetColorFromString(data.Attr("colorText", "White"));
            format = data.Attr("displayFormat", "00");
            width = data.Int("displayWidth", 13);
            height = data.Int("displayHeight", 10);
            type = data.Attr("displayType", "Seconds");
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            // A very low depth draws the display in front of nearly everything else.
            Depth = -9999999;
            var pellets = (scene as Level).Entities.FindAll<Pellet>();
            if (pellets.Count > 0)
            {
                // Sorting by distance to this display's center picks the closest Pellet; it is
                // never re-chosen later.
                var pellets2 = pellets.OrderBy(t => Vector2.Distance(t.Center, Center)).ToList();
                pellet = pellets2[0];
            }
        }

        public override void Render()
        {
            // The inner rectangle is inset by 1 px on each side, leaving a 1 px border; the
            // default 13×10 box has an 11×8 inside.
            Draw.Rect(Position, width, height, color_border);
            Draw.Rect(Position + new Vector2(1, 1), width - 2, height - 2, color_inside);
            if (pellet == null)
            {
                Methods.DrawText(Position + new Vector2(2, -4), "ERR", color_text);
                return;
            }
            // The display type and format strings are passed through unchanged, which with the
            // defaults are "Seconds" and "00".
            Methods.DrawText(Position + new Vector2(2, -4), pellet.GetDisplayRow(type, format), color_text);
        }
    }
}
