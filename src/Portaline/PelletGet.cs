/*
 * Catches a flying pellet shot. While inactive, it looks each frame for a PelletShot overlapping
 * the opening on one side; on a hit it activates its signal, notifies the shot's parent and parks
 * the shot near the center, and it never turns off again here. A five-blade fan spins steadily
 * until the catch and then slows to a stop, and an optional light and bloom sit just inside the
 * opening.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/PelletGet")]
    internal class PelletGet:ISignalSend
    {
        private Rectangle rect;
        private Image image;
        
        private Color color_lines;

        private Vector2 direction;
        private Vector2 perp;

        private float angle_rotate;
        private float speed_rotate;
        private float shot_angle;

        private string color_light;
        private bool is_light_create;

        public PelletGet(EntityData data, Vector2 offset) : base(data, offset)
        {
            DirectionEnum dir = PortalController.GetDirectionFromString(data.Attr("direction", ""));
            switch(dir)
            {
                case DirectionEnum.Left:
                    // Rectangles are local to the 24 by 24 sprite box and select the 6 px deep
                    // opening on the named side; direction points from that side into the box.
                    rect = new Rectangle(0, 5, 6, 14);
                    direction = new Vector2(1, 0);
                    break;
                case DirectionEnum.Right:
                    rect = new Rectangle(18, 5, 6, 14);
                    direction = new Vector2(-1, 0);
                    break;
                case DirectionEnum.Up:
                    rect = new Rectangle(5, 0, 14, 6);
                    direction = new Vector2(0, 1);
                    break;
                case DirectionEnum.Down:
                    rect = new Rectangle(5, 18, 14, 6);
                    direction = new Vector2(0, -1);
                    break;
            }

            // perp is the axis along which the blade tips swing. speed_rotate counts half-turns
            // per second, since Update multiplies it by pi.
            perp = Calc.Perpendicular(direction);
            shot_angle = Calc.Angle(direction) + MathF.PI;
            speed_rotate = 0.7f;

            color_light = data.Attr("colorLight", "OrangeRed");
            is_light_create = data.Bool("light", false);
            color_lines = is_light_create ? Color.White : Color.Gray;

            Add(image = new Image(GFX.Game["Evidence02/objects_portal/pellet_get/" + PortalController.GetStringFromDirection(dir).ToLower()])
            {
                Position = new Vector2(-12, -12)
            });

            // Converts the rectangle to world space with the same -12 offset as the sprite, e.g. a
            // Left catcher placed at (100,50) covers x 88..94, y 43..57.
            rect.X += (int)(data.Position.X + offset.X - 12);
            rect.Y += (int)(data.Position.Y + offset.Y - 12);
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            if(is_light_create)
            {
                Add(new VertexLight(Methods.GetColorFromString(color_light), 1, 16, 32)
                {
                    Position = -2 * direction
                });

                Add(new BloomPoint(0.4f, 24)
                {
                    Position = -2 * direction
                });
            }
        }

        public override void Update()
        {
            base.Update();

            if (!is_activated)
            {
                PelletShot shot = level.Entities.FindAll<PelletShot>().FirstOrDefault(t => t.CollideRect(rect));
                if(shot != null)
                {
                    Activate();
                    shot.GetParent?.ShotCatched();
                    // Parks the shot three pixels from the center, back toward the opening.
                    shot.Catch(Center - 3 * direction);
                }
            }
            else
            {
                if(speed_rotate > 0)
                    speed_rotate = Math.Max(0, speed_rotate - 0.35f * Engine.DeltaTime);
            }

            if(speed_rotate > 0)
                angle_rotate += speed_rotate * MathF.PI * Engine.DeltaTime;
        }

        public override void Render()
        {
            base.Render();

            // Draws five blades 72 degrees apart, each a bent line at 11, 9 and 4 px back from the
            // center. Only each blade's sine swing along perp is drawn, so the rotation looks like
            // a fan seen edge-on; at sin = 1 the points sit 4, 10 and 7 px off the axis.
            for(int i = 0; i < 5; i++)
            {
                float angle = angle_rotate + i * 2 * MathF.PI / 5;;

                Vector2 point0 = Center - 11 * direction + 4 * MathF.Sin(angle) * perp;
                Vector2 point1 = Center - 9 * direction + 10 * MathF.Sin(angle) * perp;
                Vector2 point2 = Center - 4 * direction + 7 * MathF.Sin(angle) * perp;

                Draw.Line(point0, point1, color_lines, 1);
                Draw.Line(point1, point2, color_lines, 1);
            }
        }
    }
}
