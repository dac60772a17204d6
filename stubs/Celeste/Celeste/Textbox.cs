// Stand-in for the game's Textbox: prints [textbox] <key>, then shows the dialog's pages one after
// another, each waiting for a MenuConfirm press; {trigger N} in a page runs the caller's event N there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Monocle;
using Celeste.Mod.Host;

namespace Celeste
{
    public class Textbox : Entity
    {
        private readonly string key;
        private readonly Func<IEnumerator>[] events;
        public bool Opened { get; private set; }
        private bool done;

        public Textbox(string dialog, params Func<IEnumerator>[] events)
        {
            key = dialog;
            this.events = events ?? new Func<IEnumerator>[0];
            Tag = Tags.HUD | Tags.PauseUpdate | Tags.FrozenUpdate;
            Add(new Coroutine(Run()));
        }

        /// <summary>The pages: the dialog's lines that hold text or a trigger, portrait tags left out.</summary>
        private List<string> Pages()
        {
            var pages = Dialog.Get(key).Replace("{n}", " ").Split('\n')
                .Select(l => Regex.Replace(l, @"\[[^\]]*\]", "").Trim()).Where(l => l.Length > 0).ToList();
            if (pages.Count == 0) pages.Add("");
            return pages;
        }

        public override void Removed(Scene scene)
        {
            done = true;
            base.Removed(scene);
        }

        private IEnumerator Run()
        {
            Opened = true;
            HostLog.Print("textbox", key);
            foreach (string page in Pages())
            {
                foreach (Match m in Regex.Matches(page, @"\{trigger (\d+)"))
                {
                    int i = int.Parse(m.Groups[1].Value);
                    if (i < events.Length && events[i] != null) yield return events[i]();
                }
                do yield return null; while (!Input.MenuConfirm.Pressed);
                Input.MenuConfirm.ConsumePress();
            }
            Opened = false;
            done = true;
            RemoveSelf();
        }

        /// <summary>Shows a textbox in the current scene and waits until it has been read through.</summary>
        public static IEnumerator Say(string dialog, params Func<IEnumerator>[] events)
        {
            Textbox textbox = new Textbox(dialog, events);
            Engine.Scene.Add(textbox);
            while (!textbox.done && Engine.Scene.Entities.Contains(textbox)) yield return null;
        }
    }
}
