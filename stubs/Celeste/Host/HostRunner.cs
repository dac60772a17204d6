// Stand-in for the game's start: loads the mod as the loader does (with its settings file when given), loads
// a map file, runs frames from an input script, and prints the events and a final dump.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Host
{
    public class HostRunner
    {
        public EverestModule Module;
        public Assembly ModAssembly;
        public Level Level;
        public TextMenu Menu;
        public readonly List<Backdrop> Backdrops = new List<Backdrop>();
        public static HostRunner Current;

        public static int Run(string[] args)
        {
            string map = null, room = null, input = null, mod = null, settings = null;
            int frames = -1;
            bool menu = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--room": room = args[++i]; break;
                    case "--frames": frames = int.Parse(args[++i]); break;
                    case "--input": input = args[++i]; break;
                    case "--menu": menu = true; break;
                    case "--mod": mod = args[++i]; break;
                    case "--settings": settings = args[++i]; break;
                    default: map = args[i]; break;
                }
            }
            var runner = new HostRunner();
            runner.LoadMod(mod ?? Path.Combine(AppContext.BaseDirectory, "BelveRel.dll"), settings);
            try
            {
                if (menu) runner.BuildMenu(false);
                if (map != null)
                {
                    if (!runner.StartLevel(map, room)) return 1;
                    var steps = input == null ? new List<InputScript.Step>() : InputScript.Parse(File.ReadAllLines(input));
                    runner.RunFrames(steps, frames);
                    runner.EndLevel();
                }
            }
            finally
            {
                runner.UnloadMod();
            }
            return 0;
        }

        /// <summary>Loads the mod's DLL as the loader does: the other mods beside it, the module, its settings,
        /// save data (the settings read from the settings file when one is given), Load(), and the registries of map
        /// entities and tracked types.</summary>
        public void LoadMod(string path, string settingsFile = null)
        {
            Current = this;
            path = Path.GetFullPath(path);
            ModContent.Directory = Path.GetDirectoryName(path);
            foreach (string dll in Directory.GetFiles(ModContent.Directory, "*.dll"))
            {
                if (Path.GetFullPath(dll) == path) continue;
                Assembly other;
                try { other = Assembly.LoadFrom(dll); } catch (BadImageFormatException) { continue; }
                // Everest finds mods through their everest.yaml files, but here another DLL beside
                // the mod counts as a mod only when it carries EverestModName assembly metadata,
                // and only its version goes into Loader.Present.
                string name = other.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "EverestModName")?.Value;
                if (name == null) continue;
                Everest.Loader.Present[name] = other.GetName().Version;
                EntityLoaders.Register(other);
                Tracker.Register(other);
            }
            ModAssembly = Assembly.LoadFrom(path);
            Tracker.Register(typeof(Level).Assembly);
            Tracker.Register(ModAssembly);
            EntityLoaders.Register(ModAssembly);
            Type vanilla = typeof(Level).Assembly.GetType("Celeste.Mod.Host.VanillaEntities");
            vanilla?.GetMethod("Register")?.Invoke(null, null);

            Type moduleType = ModAssembly.GetTypes().First(t => typeof(EverestModule).IsAssignableFrom(t) && !t.IsAbstract);
            Module = (EverestModule)Activator.CreateInstance(moduleType, true);
            Module.Metadata = ReadMetadata(Path.Combine(ModContent.Directory, "everest.yaml"), moduleType.Assembly);
            Everest.Modules.Add(Module);
            if (Module.SettingsType != null) Module._Settings = (EverestModuleSettings)Activator.CreateInstance(Module.SettingsType, true);
            if (Module.SaveDataType != null) Module._SaveData = (EverestModuleSaveData)Activator.CreateInstance(Module.SaveDataType, true);
            if (Module._Settings != null)
                foreach (PropertyInfo p in Module.SettingsType.GetProperties().Where(p => p.PropertyType == typeof(ButtonBinding)))
                {
                    var d = p.GetCustomAttribute<DefaultButtonBindingAttribute>();
                    if (p.GetValue(Module._Settings) == null)
                        p.SetValue(Module._Settings, d == null ? new ButtonBinding() : new ButtonBinding(d.Button, d.Key));
                }
            if (settingsFile != null && Module._Settings != null) ReadSettings(settingsFile);
            HostLog.Print("host", "Load " + moduleType.Name + " (" + Module.Metadata.Name + " " + Module.Metadata.VersionString + ")");
            Module.Load();
            Module.Initialize();
            Module.LoadContent(true);
        }

        /// <summary>Reads the settings file as the loader writes it, one `Name: value` line a setting (nested lines, such
        /// as a binding's, are left out); a line naming no setting or giving a value it cannot take is printed and skipped.</summary>
        private void ReadSettings(string file)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                string[] kv = line.Split(':', 2);
                if (kv.Length < 2 || kv[1].Trim().Length == 0 || char.IsWhiteSpace(line[0])) continue;
                PropertyInfo p = Module.SettingsType.GetProperty(kv[0].Trim());
                string text = kv[1].Trim();
                object value = null;
                if (p != null && p.CanWrite)
                    try { value = p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, text, true) : Convert.ChangeType(text, p.PropertyType, CultureInfo.InvariantCulture); }
                    catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException) { }
                if (value == null) HostLog.Print("host", "settings: cannot set " + line.Trim());
                else p.SetValue(Module._Settings, value);
            }
        }

        public void UnloadMod()
        {
            if (Module == null) return;
            HostLog.Print("host", "Unload " + Module.GetType().Name);
            Module.Unload();
            Everest.Modules.Remove(Module);
            Module = null;
        }

        private static EverestModuleMetadata ReadMetadata(string yaml, Assembly assembly)
        {
            var meta = new EverestModuleMetadata { Name = assembly.GetName().Name, PathDirectory = ModContent.Directory };
            if (!File.Exists(yaml)) return meta;
            // The mod's own entry: the top-level keys of the first list item, not those of its dependencies.
            foreach (string line in File.ReadAllLines(yaml))
            {
                // Everest reads everest.yaml with a YAML parser, but here only Name, Version and
                // DLL are taken, from lines indented two spaces or less, and a later such line
                // overwrites an earlier one.
                if (line.Length - line.TrimStart().Length > 2) continue;
                string[] kv = line.Trim().TrimStart('-').Trim().Split(':', 2);
                if (kv.Length < 2 || kv[1].Trim().Length == 0) continue;
                if (kv[0] == "Name") meta.Name = kv[1].Trim();
                else if (kv[0] == "Version") meta.VersionString = kv[1].Trim();
                else if (kv[0] == "DLL") meta.DLL = kv[1].Trim();
            }
            return meta;
        }

        /// <summary>Builds the options menu as the loader does: a Create&lt;Name&gt;Entry method where the settings
        /// class has one, else the default item for the property's type; [SettingIgnore] left out.</summary>
        public TextMenu BuildMenu(bool inGame)
        {
            Menu = new TextMenu();
            object settings = Module._Settings;
            if (settings == null) return Menu;
            string prefix = "MODOPTIONS_" + Module.Metadata.Name.ToUpperInvariant() + "_";
            foreach (PropertyInfo p in Module.SettingsType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetCustomAttribute<SettingIgnoreAttribute>() != null || !p.CanRead) continue;
                int before = Menu.Items.Count;
                MethodInfo create = Module.SettingsType.GetMethod("Create" + p.Name + "Entry", new[] { typeof(TextMenu), typeof(bool) });
                string label = Dialog.Clean(prefix + p.Name.ToUpperInvariant());
                // Everest's default menu also builds items for other setting types, such as an int
                // with a SettingRange, but here a property of any other type gets no item and no
                // Property tag.
                if (create != null) create.Invoke(settings, new object[] { Menu, inGame });
                else if (p.PropertyType == typeof(bool))
                    Menu.Add(new TextMenu.OnOff(label, (bool)p.GetValue(settings)).Change(v => p.SetValue(settings, v)));
                else if (p.PropertyType.IsEnum)
                {
                    Array values = Enum.GetValues(p.PropertyType);
                    var option = new TextMenu.Option<object>(label);
                    foreach (object v in values)
                        option.Add(Dialog.Clean(prefix + p.Name.ToUpperInvariant() + "_" + v.ToString().ToUpperInvariant()), v, v.Equals(p.GetValue(settings)));
                    Menu.Add(option.Change(v => p.SetValue(settings, v)));
                }
                else if (p.PropertyType == typeof(ButtonBinding))
                    Menu.Add(new TextMenu.Binding(label, (ButtonBinding)p.GetValue(settings)));
                else continue;
                for (int i = before; i < Menu.Items.Count; i++) Menu.Items[i].Property = p.Name;
            }
            foreach (TextMenu.Item item in Menu.Items) HostLog.Print("menu", item.Label + ": " + item.ValueText);
            return Menu;
        }

        /// <summary>Moves one item of the options menu, found by its property name or label.</summary>
        public void MoveMenuItem(string item, string value)
        {
            if (Menu == null) BuildMenu(Level != null);
            TextMenu.Item found = Menu.Items.FirstOrDefault(i => string.Equals(i.Property, item, StringComparison.OrdinalIgnoreCase))
                ?? Menu.Items.FirstOrDefault(i => string.Equals(i.Label, item, StringComparison.OrdinalIgnoreCase));
            if (found == null) HostLog.Print("menu", "no menu item " + item);
            else if (!found.SetValue(value)) HostLog.Print("menu", "no value " + value + " for " + found.Label);
            else HostLog.Print("menu", found.Label + ": " + found.ValueText);
        }

        /// <summary>Starts the map in its first room or the one named; false (and a line) when there is no such room.</summary>
        public bool StartLevel(string mapPath, string room = null)
        {
            MapData map = MapFile.Load(mapPath);
            if (room != null && map.Get(room) == null)
            {
                HostLog.Print("host", "no room " + room + " in " + mapPath);
                return false;
            }
            if (Module.SessionType != null) Module._Session = (EverestModuleSession)Activator.CreateInstance(Module.SessionType, true);
            var session = new Session(map);
            if (room != null) session.Level = room;
            // Each run starts from the same random seed, so a map and a script always play the same.
            Calc.Random = new Random(0);
            Level = new Level(session);
            Engine.Scene = Level;
            LoadBackdrops(map, map.Background);
            LoadBackdrops(map, map.Foreground);
            Level.Begin();
            return true;
        }

        private void LoadBackdrops(MapData map, BinaryPacker.Element parent)
        {
            foreach (BinaryPacker.Element child in parent.Children)
            {
                // In the game, vanilla backdrops are built by the map itself, but here every
                // backdrop element goes through the LoadBackdrop event, and one for which it gives
                // null is reported and skipped.
                Backdrop backdrop = Everest.Events.Level.LoadBackdrop(map, child, parent);
                if (backdrop == null)
                {
                    HostLog.Print("backdrop", "no backdrop for " + child.Name);
                    continue;
                }
                backdrop.Name = child.Name;
                Backdrops.Add(backdrop);
                HostLog.Print("backdrop", "created " + backdrop.GetType().Name + " for " + child.Name + " in " + parent.Name);
            }
        }

        /// <summary>Runs the input script's steps, then frames up to the given count (all of the script when -1).</summary>
        public void RunFrames(List<InputScript.Step> steps, int frames)
        {
            int total = frames >= 0 ? frames : Math.Max(steps.Sum(s => s.Frames), 1);
            int frame = 0;
            var queue = new Queue<InputScript.Step>(steps);
            InputScript.Step step = null;
            int left = 0;
            while (frame < total)
            {
                if (left == 0 && queue.Count > 0)
                {
                    step = queue.Dequeue();
                    left = step.Frames;
                    InputScript.Begin(this, step);
                }
                InputScript.Apply(this, left > 0 ? step : null, left == (step?.Frames ?? 0));
                if (left > 0) left--;
                Engine.Step();
                // In the game, the level's background and foreground renderers update the
                // backdrops, but here the runner updates each one after the engine step, and only
                // while the scene is a Level.
                if (Engine.Scene is Level level) foreach (Backdrop b in Backdrops) b.Update(level);
                frame++;
            }
            HostLog.Print("host", "ran " + frame + " frames");
        }

        public void EndLevel()
        {
            Level.End();
            Dump();
        }

        /// <summary>Prints the session flags, the mod's Session, SaveData and Settings, and the live entities by type.</summary>
        public void Dump()
        {
            HostLog.Print("dump", "room " + Level.Session.Level + ", deaths " + Level.Session.Deaths);
            HostLog.Print("dump", "flags: " + string.Join(", ", Level.Session.Flags.OrderBy(f => f, StringComparer.Ordinal)));
            foreach (object part in new object[] { Module._Session, Module._SaveData, Module._Settings })
            {
                if (part == null) continue;
                foreach (PropertyInfo p in part.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (p.GetIndexParameters().Length == 0)
                        HostLog.Print("dump", part.GetType().Name + "." + p.Name + " = " + Show(p.GetValue(part)));
            }
            foreach (var group in Level.Entities.Where(e => e != Level.HelperEntity).GroupBy(e => e.GetType().Name).OrderBy(g => g.Key, StringComparer.Ordinal))
                HostLog.Print("dump", "entities " + group.Key + ": " + group.Count());
        }

        private static string Show(object value)
        {
            if (value == null) return "null";
            if (value is string s) return s;
            if (value is IDictionary d)
                return "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => Show(k) + ": " + Show(d[k]))) + "}";
            if (value is IEnumerable e) return "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
