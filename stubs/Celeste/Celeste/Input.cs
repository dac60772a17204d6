// Stand-in for the game's input: the virtual buttons and axes the host's input script drives, and the
// prompt pictures of bindings.
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public static class Input
    {
        public static VirtualButton Jump = new VirtualButton("jump");
        public static VirtualButton Dash = new VirtualButton("dash");
        public static VirtualButton CrouchDash = new VirtualButton("crouchdash");
        public static VirtualButton Grab = new VirtualButton("grab");
        public static VirtualButton Talk = new VirtualButton("talk");
        public static VirtualButton Pause = new VirtualButton("pause");
        public static VirtualButton ESC = new VirtualButton("esc");
        public static VirtualButton QuickRestart = new VirtualButton("quickrestart");
        public static VirtualButton MenuConfirm = new VirtualButton("confirm");
        public static VirtualButton MenuCancel = new VirtualButton("cancel");
        public static VirtualButton MenuJournal = new VirtualButton("journal");
        public static VirtualButton MenuUp = new VirtualButton("up");
        public static VirtualButton MenuDown = new VirtualButton("down");
        public static VirtualButton MenuLeft = new VirtualButton("left");
        public static VirtualButton MenuRight = new VirtualButton("right");
        public static VirtualIntegerAxis MoveX = new VirtualIntegerAxis();
        public static VirtualIntegerAxis MoveY = new VirtualIntegerAxis();
        public static VirtualIntegerAxis GliderMoveY = new VirtualIntegerAxis();
        public static VirtualJoystick Aim = new VirtualJoystick();
        public static VirtualJoystick Feather = new VirtualJoystick();
        public static VirtualJoystick MountainAim = new VirtualJoystick();
        public static Vector2 LastAim;

        /// <summary>
        /// Here each stick axis is reduced to its sign before normalising, so (0.9, 0.1) aims fully
        /// diagonal, and a still stick returns the facing without storing LastAim; the game snaps
        /// by angle, honours the aim assists and sets LastAim either way.
        /// </summary>
        public static Vector2 GetAimVector(Facings defaultFacing = Facings.Right)
        {
            Vector2 value = Aim.Value;
            if (value == Vector2.Zero) return Vector2.UnitX * (int)defaultFacing;
            return LastAim = Vector2.Normalize(new Vector2(Math.Sign(value.X), Math.Sign(value.Y)));
        }

        /// <summary>0 plays on the keyboard; above 0 the gamepad with that number (the host plays on the keyboard).</summary>
        public static int Gamepad;

        public enum PrefixMode { Latest, Attached }

        public static bool GuiInputController(PrefixMode prefix = PrefixMode.Latest) => Gamepad > 0;

        public static Keys FirstKey(VirtualButton button) => button.Binding.Keyboard.FirstOrDefault();
        public static Buttons FirstButton(VirtualButton button) => button.Binding.Controller.FirstOrDefault();

        /// <summary>The prompt picture of a button's first key or pad button; the fallback where it has none.</summary>
        public static MTexture GuiButton(VirtualButton button, PrefixMode prefix = PrefixMode.Latest, string fallback = "controls/keyboard/oemquestion")
        {
            if (GuiInputController(prefix))
                return button.Binding.Controller.Count > 0 ? GFX.Gui["controls/xb1/" + FirstButton(button).ToString().ToLowerInvariant()] : GFX.Gui[fallback];
            return button.Binding.Keyboard.Count > 0 ? GuiKey(FirstKey(button), fallback) : GFX.Gui[fallback];
        }

        public static MTexture GuiKey(Keys key, string fallback = "controls/keyboard/oemquestion") =>
            key == Keys.None ? GFX.Gui[fallback] : GFX.Gui["controls/keyboard/" + key.ToString().ToLowerInvariant()];

        public static MTexture GuiMouseButton(MInput.MouseData.MouseButtons button) =>
            GFX.Gui["controls/mouse/" + button.ToString().ToLowerInvariant()];

        /// <summary>
        /// Both rumble calls do nothing here, whereas the game rumbles the active gamepad.
        /// </summary>
        public static void Rumble(RumbleStrength strength, RumbleLength length) { }
        public static void RumbleSpecific(float strength, float time) { }
    }

    public enum RumbleStrength { Light, Medium, Strong, Climb }
    public enum RumbleLength { Short, Medium, Long, FullSecond }
    public enum Facings { Right = 1, Left = -1 }
}
