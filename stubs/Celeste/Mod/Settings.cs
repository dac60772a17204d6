// Stand-in for the mod loader's settings support: attributes read when the options menu is built, and
// button bindings whose virtual button the host's input script presses by the property's name.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste.Mod
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SettingIgnoreAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DefaultButtonBindingAttribute : Attribute
    {
        public Buttons Button;
        public Keys Key;

        public DefaultButtonBindingAttribute(Buttons button, Keys key)
        {
            Button = button;
            Key = key;
        }
    }

    public class ButtonBinding
    {
        public List<Buttons> Buttons = new List<Buttons>();
        public List<Keys> Keys = new List<Keys>();
        public VirtualButton Button;

        public ButtonBinding(Buttons button, Keys key)
        {
            Buttons.Add(button);
            Keys.Add(key);
            Button = new VirtualButton(key.ToString());
            // The button's binding shows the same lists, as the game's bound buttons do.
            Button.Binding.Keyboard = Keys;
            Button.Binding.Controller = Buttons;
        }

        public ButtonBinding() : this(default, Microsoft.Xna.Framework.Input.Keys.None) { Buttons.Clear(); Keys.Clear(); }

        public bool Check => Button.Check;
        public bool Pressed => Button.Pressed;
        public bool Released => Button.Released;
        public void ConsumePress() => Button.ConsumePress();

        public override string ToString() => string.Join("/", Buttons) + (Buttons.Count > 0 && Keys.Count > 0 ? "/" : "") + string.Join("/", Keys);
    }
}
