// Stand-in for the game's UI font: text drawing draws nothing.
using Microsoft.Xna.Framework;

namespace Celeste
{
    public static class ActiveFont
    {
        public static void Draw(string text, Vector2 position, Color color) { }
        public static void Draw(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color) { }
        public static void DrawOutline(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color, float stroke, Color strokeColor) { }
    }
}
