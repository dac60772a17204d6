// Stand-in for the engine's raw input: the mouse (position in game pixels, buttons), read once a frame
// from what the host's input script set; typed text arrives through TextInput.OnInput.
using System;
using Microsoft.Xna.Framework;
using Celeste.Mod.Host;

namespace Monocle
{
    public static class MInput
    {
        public static MouseData Mouse = new MouseData();

        /// <summary>Takes this frame's state; Engine.Step calls it once a frame.</summary>
        internal static void Update() => Mouse.Update();

        public class MouseData
        {
            public enum MouseButtons { Left, Right }

            public Vector2 Position;
            private Vector2 previousPosition;
            private bool left, right, wasLeft, wasRight;

            internal void Update()
            {
                previousPosition = Position;
                // The script gives game pixels; the mouse reports window pixels, six to a game pixel.
                Position = HostInput.MousePosition * 6f;
                wasLeft = left;
                wasRight = right;
                left = HostInput.LeftButton;
                right = HostInput.RightButton;
            }

            public bool WasMoved => Position != previousPosition;
            public bool CheckLeftButton => left;
            public bool PressedLeftButton => left && !wasLeft;
            public bool PressedRightButton => right && !wasRight;
        }
    }

    /// <summary>Typed characters ('\r' for Enter, '\b' for Backspace), as the host's input script types them.</summary>
    public static class TextInput
    {
        public static event Action<char> OnInput
        {
            add => HostInput.OnTextInput += value;
            remove => HostInput.OnTextInput -= value;
        }
    }
}
