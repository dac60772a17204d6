// Stand-in for the engine's virtual inputs: button and axis states set once a frame by the host's input script.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Monocle
{
    public abstract class VirtualInput
    {
        internal static readonly List<VirtualInput> All = new List<VirtualInput>();
        protected VirtualInput() { lock (All) All.Add(this); }
        public virtual void Update() { }
        public void Deregister() { lock (All) All.Remove(this); }
    }

    /// <summary>The keys and pad buttons bound to a virtual button.</summary>
    public class Binding
    {
        public List<Keys> Keyboard = new List<Keys>();
        public List<Buttons> Controller = new List<Buttons>();
    }

    public class VirtualButton : VirtualInput
    {
        public string Name;
        /// <summary>
        /// Binding is never read here; the button's state comes only from SetState.
        /// </summary>
        public Binding Binding = new Binding();
        /// <summary>
        /// BufferTime is stored but unused, so a press reads as Pressed only on the frame it goes
        /// down. Monocle keeps it as Pressed for BufferTime seconds.
        /// </summary>
        public float BufferTime;
        private bool down, wasDown, consumed;

        public VirtualButton(string name = "") { Name = name; }
        public VirtualButton(float bufferTime) { BufferTime = bufferTime; }

        /// <summary>Sets this frame's state; the host calls it once a frame.</summary>
        public void SetState(bool isDown)
        {
            wasDown = down;
            down = isDown;
            if (!down) consumed = false;
        }

        public bool Check => down;
        public bool Pressed => down && !wasDown && !consumed;
        public bool Released => !down && wasDown;
        public void ConsumeBuffer() => consumed = true;
        public void ConsumePress() => consumed = true;
        public static implicit operator bool(VirtualButton button) => button.Check;
    }

    public class VirtualIntegerAxis : VirtualInput
    {
        public int Value;
        public int PreviousValue;
        public bool Inverted;

        public void SetValue(int value)
        {
            PreviousValue = Value;
            Value = Inverted ? -value : value;
        }

        public static implicit operator int(VirtualIntegerAxis axis) => axis.Value;
    }

    public class VirtualJoystick : VirtualInput
    {
        public Vector2 Value;
        public Vector2 PreviousValue;

        public void SetValue(Vector2 value)
        {
            PreviousValue = Value;
            Value = value;
        }

        public static implicit operator Vector2(VirtualJoystick joystick) => joystick.Value;
    }
}
