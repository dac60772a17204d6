// Stand-in for the engine's drawing helpers: every call is accepted and draws nothing.
using Microsoft.Xna.Framework;

namespace Monocle
{
    public static class Draw
    {
        /// <summary>
        /// Monocle's versions draw into its shared SpriteBatch, which must already be begun; here
        /// nothing is required.
        /// </summary>
        public static void Rect(float x, float y, float width, float height, Color color) { }
        public static void Rect(Vector2 position, float width, float height, Color color) { }
        public static void Rect(Rectangle rect, Color color) { }
        public static void HollowRect(float x, float y, float width, float height, Color color) { }
        public static void HollowRect(Vector2 position, float width, float height, Color color) { }
        public static void HollowRect(Rectangle rect, Color color) { }
        public static void Line(Vector2 start, Vector2 end, Color color) { }
        public static void Line(Vector2 start, Vector2 end, Color color, float thickness) { }
        public static void Line(float x1, float y1, float x2, float y2, Color color) { }
        public static void Circle(Vector2 position, float radius, Color color, float thickness, int resolution) { }
    }
}
