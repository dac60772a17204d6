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

        private void Dump(Host host) { foreach (var l in host.Lines.Where(l => !l.StartsWith("[dump] Belve"))) output.WriteLine(l); }

        [Fact]
        public void J1()
        {
            using var host = new Host().Start(Host.Room("a-00",
                E("Portal/Cube", 1, 40, 168) + E("Portal/CubeGenerator", 2, 240, 40, "genID=\"g1\"") + E("Portal/Cube", 3, 240, 60, "generatorID=\"g1\"") +
                E("Portal/FieldAntiExpropriation_new", 4, 224, 150, "width=\"32\" height=\"8\" active=\"true\"") +
                E("Portal/PortalGenerator", 5, 100, 160, "direction=\"Left\" signalsGet=\"pg\"") +
                E("Portal/PortalGenerator", 6, 180, 100, "direction=\"Down\" orangePortal=\"true\" signalsGet=\"pg\""),
                E("Portal/SignalSendTrigger", 9, 0, 0, "width=\"8\" height=\"184\" signalSend=\"pg\"")));
            foreach (var step in new[] { "10", "10 grab", "25 grab right", "20 grab right", "1", "20" })
            {
                host.Run(step);
                var cube = Find(host, "Cube"); var p = Find(host, "Player");
                output.WriteLine($"{step}: cube {cube?.Position} {Get(cube, "state")} player {p?.Position}");
            }
            Dump(host);
        }
    }
}
