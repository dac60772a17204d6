// Stand-in for the player's hands: the host's input script, one step a line, `<frames> [names...]`,
// fed into the game's virtual buttons, the mouse, typed text and the mod's button bindings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Host
{
    public static class InputScript
    {
        public class Step
        {
            public int Frames;
            public List<string> Names = new List<string>();
        }

        public static List<Step> Parse(IEnumerable<string> lines)
        {
            var steps = new List<Step>();
            foreach (string raw in lines)
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                // type=TEXT and menu=ITEM,VALUE take the rest of the line, spaces included.
                int typed = line.IndexOf("type=", StringComparison.Ordinal);
                if (typed < 0) typed = line.IndexOf("menu=", StringComparison.Ordinal);
                string[] parts = (typed < 0 ? line : line.Substring(0, typed)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                var step = new Step { Frames = int.Parse(parts[0], CultureInfo.InvariantCulture), Names = parts.Skip(1).ToList() };
                if (typed >= 0) step.Names.Add(line.Substring(typed));
                steps.Add(step);
            }
            return steps;
        }

        private static readonly Dictionary<string, VirtualButton> buttons = new Dictionary<string, VirtualButton>
        {
            ["jump"] = Input.Jump, ["dash"] = Input.Dash, ["grab"] = Input.Grab, ["talk"] = Input.Talk,
            ["pause"] = Input.Pause, ["confirm"] = Input.MenuConfirm, ["cancel"] = Input.MenuCancel, ["esc"] = Input.ESC,
            ["up"] = Input.MenuUp, ["down"] = Input.MenuDown, ["left"] = Input.MenuLeft, ["right"] = Input.MenuRight
        };

        private static Dictionary<string, VirtualButton> bindings;
        private static object bindingsOf;

        /// <summary>The mod's bindings by property name, and the other mods' static buttons by property name;
        /// found once for each settings object, not on every frame.</summary>
        private static Dictionary<string, VirtualButton> Bindings(HostRunner runner)
        {
            if (bindingsOf != null && bindingsOf == runner.Module?._Settings) return bindings;
            bindingsOf = runner.Module?._Settings;
            var result = new Dictionary<string, VirtualButton>(StringComparer.OrdinalIgnoreCase);
            object settings = runner.Module?._Settings;
            if (settings != null)
                foreach (PropertyInfo p in settings.GetType().GetProperties().Where(p => p.PropertyType == typeof(ButtonBinding)))
                    if (p.GetValue(settings) is ButtonBinding b) result[p.Name] = b.Button;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                if (a.GetCustomAttributes<AssemblyMetadataAttribute>().Any(m => m.Key == "EverestModName"))
                    foreach (Type t in a.GetTypes())
                        foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(VirtualButton)))
                            result[p.Name] = (VirtualButton)p.GetValue(null);
            return bindings = result;
        }

        /// <summary>The one-time actions of a step, done on its first frame.</summary>
        public static void Begin(HostRunner runner, Step step)
        {
            foreach (string name in step.Names)
            {
                string[] kv = name.Split('=', 2);
                if (kv.Length < 2) continue;
                string[] xy = kv[1].Split(',');
                switch (kv[0])
                {
                    case "at":
                        Player player = Engine.Scene?.Tracker.GetEntity<Player>();
                        if (player != null) player.Position = Vec(xy);
                        break;
                    case "flag":
                        (Engine.Scene as Level)?.Session.SetFlag(kv[1]);
                        break;
                    case "menu":
                        runner.MoveMenuItem(xy[0], xy.Length > 1 ? xy[1] : "");
                        break;
                    case "type":
                        HostInput.Type(kv[1]);
                        break;
                    case "mouse":
                        HostInput.MousePosition = Vec(xy);
                        break;
                }
            }
        }

        /// <summary>Sets this frame's state of every button and axis from the step's names (null: nothing held).</summary>
        public static void Apply(HostRunner runner, Step step, bool first)
        {
            var held = new HashSet<string>(step?.Names ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            // Monocle's virtual buttons read their state from keyboard and gamepad nodes as they
            // update, but here the script sets every listed button and binding directly each
            // frame, so any name the step leaves out reads as released.
            foreach (var b in buttons) b.Value.SetState(held.Contains(b.Key));
            foreach (var b in Bindings(runner)) b.Value.SetState(held.Contains(b.Key));
            int x = (held.Contains("right") ? 1 : 0) - (held.Contains("left") ? 1 : 0);
            int y = (held.Contains("down") ? 1 : 0) - (held.Contains("up") ? 1 : 0);
            // The game's axes read the keyboard and the sticks, but here they take only -1, 0 or 1
            // from the four direction names, so left and right held together give 0.
            Input.MoveX.SetValue(x);
            Input.MoveY.SetValue(y);
            Input.Aim.SetValue(new Vector2(x, y));
            Input.Feather.SetValue(new Vector2(x, y));
            HostInput.SetMouseButtons(held.Contains("lclick"), held.Contains("rclick"));
        }

        private static Vector2 Vec(string[] xy) =>
            new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), xy.Length > 1 ? float.Parse(xy[1], CultureInfo.InvariantCulture) : 0);
    }
}
