using Celeste;
using Xunit;

namespace BelveRel.Tests
{
    /// <summary>The game's plain behaviour that the mod's jobs stand on: jump height, climbing, room sides, squishing.</summary>
    public class HostTests
    {
        private static Player Player(Host host) => host.Runner.Level.Tracker.GetEntity<Player>();

        [Fact]
        public void AHeldJumpGetsOntoAOneTileLedgeAndATappedOneDoesNot()
        {
            const string ledge = "<entity name=\"dashBlock\" id=\"1\" x=\"80\" y=\"160\" width=\"240\" height=\"8\"/>";
            using (var host = new Host().Start(Host.Room("a-00", ledge)))
                Assert.Equal(160f, Player(host.Run("50 right\n10 jump right\n40 right")).Y);
            using (var host = new Host().Start(Host.Room("a-00", ledge)))
                Assert.Equal(168f, Player(host.Run("50 right\n1 jump right\n49 right")).Y);
        }
    }
}
