// Stand-in for the game's TextMenu, as far as the options menu needs it: items with a label and a value,
// whose value a menu step can move; moving it calls the item's Change action.
using System;
using System.Collections.Generic;

namespace Celeste
{
    public class TextMenu
    {
        public readonly List<Item> Items = new List<Item>();

        public TextMenu Add(Item item)
        {
            Items.Add(item);
            return this;
        }

        public abstract class Item
        {
            public string Label;
            /// <summary>The settings property the item stands for, where the host knows it.</summary>
            public string Property;
            public abstract string ValueText { get; }
            /// <summary>Moves the item to a value given as text (an index, a value name, true/false); false when it has no such value.</summary>
            public abstract bool SetValue(string value);
        }

        public class Option<T> : Item
        {
            public readonly List<Tuple<string, T>> Values = new List<Tuple<string, T>>();
            public int Index;
            public Action<T> OnValueChange;

            public Option(string label) { Label = label; }

            public Option<T> Add(string label, T value, bool selected = false)
            {
                Values.Add(Tuple.Create(label, value));
                if (selected) Index = Values.Count - 1;
                return this;
            }

            public Option<T> Change(Action<T> action)
            {
                OnValueChange = action;
                return this;
            }

            public override string ValueText => Values.Count == 0 ? "" : Values[Index].Item1;

            public override bool SetValue(string value)
            {
                int found = Values.FindIndex(v => string.Equals(v.Item1, value, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Convert.ToString(v.Item2), value, StringComparison.OrdinalIgnoreCase));
                if (found < 0) return false;
                Index = found;
                OnValueChange?.Invoke(Values[Index].Item2);
                return true;
            }
        }

        public class Slider : Option<int>
        {
            public Slider(string label, Func<int, string> values, int min, int max, int value = -1) : base(label)
            {
                for (int i = min; i <= max; i++) Add(values(i), i, value == i);
            }

            public new Slider Change(Action<int> action)
            {
                base.Change(action);
                return this;
            }
        }

        public class OnOff : Option<bool>
        {
            public OnOff(string label, bool on) : base(label)
            {
                Add("OFF", false, !on);
                Add("ON", true, on);
            }

            public new OnOff Change(Action<bool> action)
            {
                base.Change(action);
                return this;
            }
        }

        /// <summary>A key binding item: shows the bound buttons and keys.</summary>
        public class Binding : Item
        {
            private readonly Mod.ButtonBinding binding;

            public Binding(string label, Mod.ButtonBinding binding)
            {
                Label = label;
                this.binding = binding;
            }

            public override string ValueText => binding.ToString();
            public override bool SetValue(string value) => throw new NotSupportedException("bindings are pressed by the input script");
        }
    }
}
