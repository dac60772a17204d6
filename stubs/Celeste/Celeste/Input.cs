// Stand-in for the game's input: the virtual buttons and axes the host's input script drives.
using System;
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

        public static Vector2 GetAimVector(Facings defaultFacing = Facings.Right)
        {
            Vector2 value = Aim.Value;
            if (value == Vector2.Zero) return Vector2.UnitX * (int)defaultFacing;
            return LastAim = Vector2.Normalize(new Vector2(Math.Sign(value.X), Math.Sign(value.Y)));
        }

        public static void Rumble(RumbleStrength strength, RumbleLength length) { }
        public static void RumbleSpecific(float strength, float time) { }
    }

    public enum RumbleStrength { Light, Medium, Strong, Climb }
    public enum RumbleLength { Short, Medium, Long, FullSecond }
    public enum Facings { Right = 1, Left = -1 }
}
