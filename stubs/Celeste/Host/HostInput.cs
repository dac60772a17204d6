// Stand-in for the devices the input script drives: the mouse (in game pixels) and typed text.
using System;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Host
{
    public static class HostInput
    {
        public static Vector2 MousePosition;
        public static bool LeftButton, RightButton, LeftButtonBefore, RightButtonBefore;
        /// <summary>Raised for each typed character, as the game window's text input does.</summary>
        public static event Action<char> OnTextInput;

        public static void SetMouseButtons(bool left, bool right)
        {
            LeftButtonBefore = LeftButton;
            RightButtonBefore = RightButton;
            LeftButton = left;
            RightButton = right;
        }

        public static void Type(string text)
        {
            foreach (char c in text.Replace("\\n", "\r").Replace("\\b", "\b")) OnTextInput?.Invoke(c);
        }
    }
}
