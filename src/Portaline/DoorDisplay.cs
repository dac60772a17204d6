/*
 * Draws a small bordered panel showing how many activations the nearest door has left, or "ERR" if
 * the level has no door. The panel colours and size come from map data, and the door is chosen by
 * centre distance once, in Awake.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Linq;
using static Celeste.Mod.BelveRel.Portaline.PortalEnumerator;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/DoorDisplay")]
    class DoorDisplay : Entity
    {
        private Door door;
        private Color color_border;
        private Color color_inside;
        private Color color_text;
        private int width;
        private int height;

        public DoorDisplay(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            color_border = Methods.GetColorFromString(data.Attr("colorBorder", "Gray"));
            color_inside = Methods.GetColorFromString(data.Attr("colorInside", "Black"));
            color_text = Methods.GetColorFromString(data.Attr("colorText", "White"));

            // The default panel is 13×10 px, including a 1 px border.
            width = data.Int("displayWidth", 13);
            height = data.Int("displayHeight", 10);
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);

            Depth = -9999999;

            // The search runs in Awake so that every entity in the room has already been added.
            var entity = (scene as Level).Entities.FindAll<Door>();
            if (entity.Count > 0)
            {
                door = entity.OrderBy((Door t) => Vector2.Distance(t.Center, Center)).ToList()[0];
            }
        }

        public override void Render()
        {
            Draw.Rect(Position, width, height, color_border);
            // The inner fill is inset by 1 px on each side, which leaves a 1 px border in the
            // border colour.
            Draw.Rect(Position + new Vector2(1, 1), width - 2, height - 2, color_inside);
            if (door == null)
            {
                Methods.DrawText(Position + new Vector2(4f, -4f), "ERR", color_text);
                return;
            }
            // The count is read on every frame, so the panel keeps up as the door's remaining
            // count changes.
            Methods.DrawText(Position + new Vector2(4f, -4f), door.GetCountActivationsRest.ToString(), color_text);
        }
    }
}
