using System.Linq;
using Xunit;

namespace BelveRel.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void ModuleLoadsAndAMapRuns()
        {
            using var host = new Host().Start(Host.Room("a-00"), "<backgrounds><backdrop name=\"BelveRel/FlamingRects\" rectsCount=\"5\"/></backgrounds>");
            host.Run("10 right");
            Assert.Contains("[host] Load BelveRelModule (BelveRel 1.0.0)", host.Lines);
            // The module's Load registered its backdrop handler, which made the map's backdrop.
            Assert.Contains(host.Lines, l => l.StartsWith("[backdrop] created FlamingRectsEffect"));
        }
    }
}
