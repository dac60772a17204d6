using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste.Mod.Host;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelveRel.Tests
{
    /// <summary>Runs the mod in the host stand-in, as the start command does, and keeps what it printed.</summary>
    public sealed class Host : IDisposable
    {
        public readonly HostRunner Runner = new HostRunner();

        public Host(bool echo = false)
        {
            HostLog.Echo = echo;
            lock (HostLog.Lines) HostLog.Lines.Clear();
            Runner.LoadMod(Path.Combine(AppContext.BaseDirectory, "BelveRel.dll"));
        }

        /// <summary>Writes a map file from the rooms' XML and starts it.</summary>
        public Host Start(string levels, string backdrops = "", string room = null)
        {
            string path = Path.Combine(Path.GetTempPath(), "belverel-test-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, "<map>" + levels + backdrops + "</map>");
            Runner.StartLevel(path, room);
            File.Delete(path);
            return this;
        }

        /// <summary>Runs the steps of an input script (one step a line).</summary>
        public Host Run(string script, int frames = -1)
        {
            Runner.RunFrames(InputScript.Parse(script.Split('\n')), frames);
            return this;
        }

        public List<string> Lines { get { lock (HostLog.Lines) return HostLog.Lines.ToList(); } }

        public void Dispose()
        {
            if (Runner.Level != null) Runner.EndLevel();
            Runner.UnloadMod();
        }

        /// <summary>A 320x184 room with a floor, the player at (16,160) and the given entities and triggers.</summary>
        public static string Room(string name, string entities = "", string triggers = "", int x = 0) =>
            $"<level name=\"{name}\" x=\"{x}\" y=\"0\" width=\"320\" height=\"184\"><solids>" +
            string.Concat(Enumerable.Repeat(new string('0', 40) + "\n", 21)) + new string('1', 40) + "\n" + new string('1', 40) +
            $"</solids><entities><entity name=\"player\" id=\"0\" x=\"16\" y=\"160\"/>{entities}</entities><triggers>{triggers}</triggers></level>";
    }

    /// <summary>What the tests read of the running level and of the mod's objects.</summary>
    public static class Probe
    {
        public static List<Entity> All(Host host, string type) => host.Runner.Level.Entities.Where(e => e.GetType().Name == type).ToList();
        public static Entity Find(Host host, string type) => All(host, type).FirstOrDefault();

        /// <summary>A field or property of the object or of its base types, private ones included.</summary>
        public static object Get(object o, string member)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                if (t.GetField(member, f) is FieldInfo fi) return fi.GetValue(o);
                if (t.GetProperty(member, f) is PropertyInfo pi) return pi.GetValue(o);
            }
            throw new MissingMemberException(o.GetType().Name, member);
        }

        /// <summary>A member of the mod's session.</summary>
        public static object Session(Host host, string member) => Get(host.Runner.Module._Session, member);
    }
}
