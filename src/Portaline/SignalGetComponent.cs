/*
 * Holds the signal names an entity answers to and tests incoming semicolon-separated signal
 * strings against them.
 */
using Celeste.Mod.Entities;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline
{
    class SignalGetComponent : Component
    {
        private List<string> list_signals;
        /// <summary>
        /// Created active but not visible, so it takes no part in rendering.
        /// </summary>
        public SignalGetComponent(EntityData data) : base(true, false)
        {
            string signals = data.Attr("signalsGet", "");
            // Commas and semicolons both separate names, and empty pieces are dropped; for
            // example, "a,b;;c" gives a, b and c.
            list_signals = signals.Replace(",", ";")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public SignalGetComponent(string[] mass_signals) : base(true, false)
        {
            list_signals = mass_signals.ToList();
        }

        public bool isYourSignal(string list_signals_input)
        {
            // The input splits on semicolons only, so a comma stays part of a name; the first
            // shared name returns true.
            string[] mass_signals_input = list_signals_input.Split(';');
            foreach (var signal_input in mass_signals_input)
            {
                if (signal_input == "") continue;

                if (list_signals.Contains(signal_input))
                    return true;
            }
            return false;
            
        }

        public void Clear()
        {
            // After clearing, isYourSignal is false for any input and isEmpty is true.
            list_signals.Clear();
        }

        public bool isEmpty => list_signals.Count == 0;



    }
}
