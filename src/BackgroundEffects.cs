/*
 * Three Backdrop effects that fill a 320 by 240 area with solid rectangles. Each backdrop builds
 * its rectangles once in its constructor from map attributes and the shared randomizer. On every
 * Update it moves each rectangle by its velocity times Engine.DeltaTime, and on Render it draws
 * each one with Draw.Rect centred on its position. CalmRects keeps fixed headings spread around
 * one direction, WindRects follows the level wind, and FlamingRectsEffect rises, fades out past
 * the top and restarts below the bottom, drawn offset by the camera times a scroll factor.
 */
using System;
using System.Collections.Generic;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.BelveRel;
using Celeste.Mod.BelveRel.Portaline;
using Celeste.Mod.Meta;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// Rectangles that each keep a constant velocity chosen at construction and wrap around the 320
    /// by 240 area; the headings are spread around one configured direction.
    /// </summary>
    class CalmRects : Backdrop
    {
        private List<WillYouSnailBackgroundRectangle> list_rects;

        /// <summary>
        /// Holds one rectangle's centre, velocity in pixels per second, colour and size; the centre
        /// is what Update moves and wraps and what Render offsets by half the size.
        /// </summary>
        private class WillYouSnailBackgroundRectangle
        {
            private Vector2 position;
            private Vector2 speed;
            private Color color;
            private int width;
            private int height;

            public WillYouSnailBackgroundRectangle(Vector2 position, Vector2 speed, Color color, int width, int height)
            {
                this.position = position;
                this.speed = speed;
                this.color = color;
                this.width = width;
                this.height = height;
            }

            public void Update()
            {
                position += speed * Engine.DeltaTime;

                // The wrap triggers only once the rectangle is fully past an edge, and shifting by
                // 320 + width places it just beyond the opposite edge, so it slides back in. With
                // width 20, X = -11 is below -10 and becomes 329, which is under the right limit
                // of 330, so no second wrap follows. width / 2 is integer division, so odd widths
                // round toward zero.
                if (position.X < -width / 2)
                {
                    position.X += 320 + width;
                }

                if (position.X > 320 + width / 2)
                {
                    position.X -= 320 + width;
                }

                // The vertical wrap works the same way against the 240 pixel height.
                if (position.Y < -height / 2)
                {
                    position.Y += 240 + height;
                }

                if (position.Y > 240 + height / 2)
                {
                    position.Y -= 240 + height;
                }

            }

            public void Render()
            {
                Draw.Rect(position - new Vector2(width, height) / 2f, width, height, color);
            }
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so sizes fall from minSize to maxSize - 1 and
        /// speeds from minSpeed to maxSpeed - 1 (8 to 63 and 3 to 7 by default); Next throws if the
        /// minimum exceeds the maximum.
        /// </summary>
        public CalmRects(MapData map, BinaryPacker.Element data, BinaryPacker.Element super)
        {
            int count = data.AttrInt("rectsCount", 10);
            Color color = Methods.GetColorFromString(data.Attr("rectsColor", "White")) * data.AttrFloat("opacity", 0.3f);
            int minWidth = data.AttrInt("minSize", 8);
            int maxWidth = data.AttrInt("maxSize", 64);
            int minSpeed = data.AttrInt("minSpeed", 3);
            int maxSpeed = data.AttrInt("maxSpeed", 8);
            float scatter = data.AttrFloat("scatter", 30f);
            // Base heading in radians, taken from the vector that PortalController returns for the
            // direction attribute.
            float angle_main = Calc.Angle(PortalController.GetVectorFromDirectionAdvanced(data.Attr("direction", "Up")));

            list_rects = new List<WillYouSnailBackgroundRectangle>();

            for (int j = 0; j < count; j++)
            {
                // scatter is in degrees: NextFloat(2 * scatter) minus scatter gives an offset in
                // [-scatter, scatter), so with the default 30 each heading lies within 30 degrees
                // either side of the base before conversion to radians.
                float angle_speed = angle_main + (float)(Math.PI / 180) * (-scatter + Calc.NextFloat(Methods.GetRandomizer(), 2 * scatter));
                float speed = Methods.GetRandomizer().Next(minSpeed, maxSpeed);
                // Centres start from 10 to 309 horizontally and 10 to 229 vertically; width and
                // height are drawn separately, so most rectangles are not square.
                list_rects.Add(new WillYouSnailBackgroundRectangle(
                    new Vector2(Methods.GetRandomizer().Next(10, 320 - 10), Methods.GetRandomizer().Next(10, 240 - 10)),
                    Calc.AngleToVector(angle_speed, speed),
                    color,
                    Methods.GetRandomizer().Next(minWidth, maxWidth),
                    Methods.GetRandomizer().Next(minWidth, maxWidth)));
            }
        }

        public override void Update(Scene scene)
        {
            base.Update(scene);
            foreach (var item in list_rects)
            {
                item.Update();
            }
        }

        public override void Render(Scene scene)
        {
            foreach (var item in list_rects)
            {
                // Drawing follows list order, so later rectangles cover earlier ones where they
                // overlap; the colour already carries the opacity factor.
                item.Render();
            } 
        }
    }

    /// <summary>
    /// Rectangles like CalmRects, but each one drifts at its own speed in the direction the level's
    /// wind blows, and stands still while there is no wind.
    /// </summary>
    class WindRects : Backdrop
    {
        private List<WindRect> list_rects;

        /// <summary>
        /// Here speed is only a magnitude; the direction comes from the wind passed in each frame.
        /// </summary>
        private class WindRect
        {
            private Vector2 position;
            private float speed;
            private Color color;
            private int width;
            private int height;

            public WindRect(Vector2 position, float speed, Color color, int width, int height)
            {
                this.position = position;
                this.speed = speed;
                this.color = color;
                this.width = width;
                this.height = height;
            }

            public void Update(Vector2 wind)
            {
                // Normalising makes speed independent of wind strength: winds of (400, 0) and (40,
                // 0) both move a rectangle of speed 5 by 5 pixels per second to the right.
                position += wind.SafeNormalize() * speed * Engine.DeltaTime;

                // Same wrap as CalmRects: leaving one edge fully brings the rectangle back just
                // off the opposite edge.
                if (position.X < -width / 2) position.X += 320 + width;
                if (position.X > 320 + width / 2) position.X -= 320 + width;
                if (position.Y < -height / 2) position.Y += 240 + height;
                if (position.Y > 240 + height / 2) position.Y -= 240 + height;
            }

            public void Render()
            {
                Draw.Rect(position - new Vector2(width, height) / 2f, width, height, color);
            }
        }

        /// <summary>
        /// Same attributes and ranges as CalmRects, minus direction and scatter, which the wind
        /// replaces.
        /// </summary>
        public WindRects(MapData map, BinaryPacker.Element data, BinaryPacker.Element super)
        {
            int count = data.AttrInt("rectsCount", 10);
            Color color = Methods.GetColorFromString(data.Attr("rectsColor", "White")) * data.AttrFloat("opacity", 0.3f);
            int minWidth = data.AttrInt("minSize", 8);
            int maxWidth = data.AttrInt("maxSize", 64);
            int minSpeed = data.AttrInt("minSpeed", 3);
            int maxSpeed = data.AttrInt("maxSpeed", 8);

            list_rects = new List<WindRect>();

            for (int j = 0; j < count; j++)
            {
                list_rects.Add(new WindRect(
                    new Vector2(Methods.GetRandomizer().Next(10, 320 - 10), Methods.GetRandomizer().Next(10, 240 - 10)),
                    Methods.GetRandomizer().Next(minSpeed, maxSpeed),
                    color,
                    Methods.GetRandomizer().Next(minWidth, maxWidth),
                    Methods.GetRandomizer().Next(minWidth, maxWidth)));
            }
        }

        public override void Update(Scene scene)
        {
            base.Update(scene);
            // Outside a Level there is no wind, so the rectangles stay where they are.
            Vector2 wind = (scene as Level)?.Wind ?? Vector2.Zero;
            foreach (var item in list_rects)
            {
                item.Update(wind);
            }
        }

        public override void Render(Scene scene)
        {
            foreach (var item in list_rects)
            {
                item.Render();
            }
        }
    }

    /// <summary>
    /// Squares that rise toward the top, fade out once past it and restart below the bottom edge,
    /// drawn with a camera-scaled offset.
    /// </summary>
    class FlamingRectsEffect : Backdrop
    {
        private FlamingRect[] list_rects;
        /// <summary>
        /// Multiplier on the camera position for the draw offset; 0 on an axis keeps the squares
        /// fixed on screen along that axis.
        /// </summary>
        private Vector2 camera_scroll;

        private class FlamingRect
        {
            private Vector2 position;
            private Vector2 speed;
            private Color color;
            private int width;
            private int height;
            /// <summary>
            /// 0 while rising, 1 while fading after the square has fully passed the top; starts at
            /// the default 0.
            /// </summary>
            private int state;

            /// <summary>
            /// Opacity multiplier applied at render time: 1 while rising, counting down during
            /// state 1.
            /// </summary>
            private float koef_opacity;

            public FlamingRect(Vector2 position, Vector2 speed, Color color, int width, int height)
            {
                this.position = position;
                this.speed = speed;
                this.color = color;
                this.width = width;
                this.height = height;
                koef_opacity = 1f;
            }

            public void Update()
            {
                // Movement continues in both states, so a fading square keeps drifting up while it
                // fades.
                position += speed * Engine.DeltaTime;
                switch (state)
                {
                    case 0:
                        if (position.Y < -height / 2)
                        {
                            state = 1;
                        }
                        return;
                    case 1:
                        // From 1 the multiplier drops below 0 after just over 0.8 seconds, which
                        // ends the fade and triggers the restart.
                        koef_opacity -= Engine.DeltaTime / 0.8f;
                        if (koef_opacity < 0f)
                        {
                            state = 0;
                            // Restarting at 240 + height puts the square fully below the bottom
                            // edge; X is kept, so each square drifts sideways across cycles and is
                            // wrapped horizontally here once it has left the screen.
                            position.Y = 240 + height;
                            if (position.X < -width / 2)
                            {
                                position.X += 320 + width;
                            }
                            if (position.X > 320 + width / 2)
                            {
                                position.X -= 320 + width;
                            }
                            koef_opacity = 1f;
                        }
                        return;
                }
            }

            public void Render(Vector2 pos_camera)
            {
                Draw.Rect(position + pos_camera - new Vector2(width, height) / 2f, width, height, color * koef_opacity);
            }
        }

        public FlamingRectsEffect(MapData map, BinaryPacker.Element data, BinaryPacker.Element super)
        {
            // Both scroll factors default to 0, so without them the squares ignore the camera.
            camera_scroll = new Vector2(data.AttrFloat("scrollX", 0f), data.AttrFloat("scrollY", 0f));

            int count = data.AttrInt("rectsCount", 14);
            Color color = Methods.GetColorFromString(data.Attr("rectsColor", "Black")) * data.AttrFloat("opacity", 0.5f);
            int minWidth = data.AttrInt("minSize", 6);
            int maxWidth = data.AttrInt("maxSize", 16);
            // Read as an integer attribute and used as a float scale for the velocity length.
            float speedValue = data.AttrInt("speed", 48);

            list_rects = new FlamingRect[count];

            for (int j = 0; j < count; j++)
            {
                int x = Methods.GetRandomizer().Next(10, 320 - 10);
                int y = Methods.GetRandomizer().Next(10, 240 - 10);
                // One size is used for both sides, so these rectangles are square, from minSize to
                // maxSize - 1.
                int s = Methods.GetRandomizer().Next(minWidth, maxWidth);
                // Heading from 255 to 284 degrees; with Monocle's downward Y axis, 270 degrees
                // points straight up, so squares rise tilted up to about 15 degrees either way.
                float startAngle = (float)(Math.PI / 180) * (Methods.GetRandomizer().Next(255, 285));
                // This value becomes the velocity length rather than an angle: speed times 0.8
                // times a value in [0, 0.4), so with the default 48 each square moves at 0 to
                // about 15.4 pixels per second.
                float angleScatter = speedValue * (0.8f * Calc.NextFloat(Methods.GetRandomizer(), 0.4f));

                list_rects[j] = new FlamingRect(new Vector2(x,y), Calc.AngleToVector(startAngle, angleScatter), color, s, s);
            }
        }


        public override void Update(Scene scene)
        {
            base.Update(scene);
            foreach (var item in list_rects)
            {
                item.Update();
            }
        }

        public override void Render(Scene scene)
        {
            Level level = scene as Level;
            foreach (var item in list_rects)
            {
                // Positions stay in screen space and the camera offset is added only when drawing,
                // so the fade check and horizontal wrap ignore the parallax shift.
                item.Render(new Vector2(-level.Camera.X * this.camera_scroll.X, -level.Camera.Y * this.camera_scroll.Y));
            }
        }
    }
}
