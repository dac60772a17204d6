using System;
using System.Linq;
using System.Reflection;
using Monocle;
using Xunit;
using Xunit.Abstractions;

namespace BelveRel.Tests
{
    /// <summary>Test-chamber elements: holdables, buttons, doors, fields, signals, platforms, turrets, pellets, lemons, Helpy.</summary>
    public class ChamberTests
    {
        private readonly ITestOutputHelper output;
        public ChamberTests(ITestOutputHelper output) { this.output = output; }

        private static string E(string name, int id, int x, int y, string attrs = "", string inner = "") =>
            $"<entity name=\"{name}\" id=\"{id}\" x=\"{x}\" y=\"{y}\" {attrs}>{inner}</entity>";
        private static Entity Find(Host host, string type) => host.Runner.Level.Entities.FirstOrDefault(e => e.GetType().Name == type);
        private static object Get(object o, string member)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(o);
                var p = t.GetProperty(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (p != null) return p.GetValue(o);
            }
            throw new MissingMemberException(o.GetType().Name, member);
        }

        [Fact]
        public void Explore()
        {
            using var host = new Host().Start(Host.Room("a-00",
                E("Portal/Cube", 1, 40, 168) + E("Portal/ButtonNormal", 2, 100, 156, "signalSend=\"d1\"") + E("Portal/Door", 3, 200, 156, "signalsGet=\"d1\"")));
            foreach (var step in new[] { "10", "10 grab", "30 grab right", "20", "60 right" })
            {
                host.Run(step);
                var cube = Find(host, "Cube"); var p = Find(host, "Player");
                output.WriteLine($"{step}: cube {cube?.Position} {Get(cube, "state")} player {p?.Position} door {Get(Find(host, "Door"), "is_opened")}");
            }
            foreach (var l in host.Lines.Where(l => !l.StartsWith("[dump]"))) output.WriteLine(l);
        }
    }
}
