/*
 * Checks, through the Host harness, the game's own movement and room rules that the mod relies on.
 * Each test builds a room from map XML, runs a script of frames and inputs, then reads the player
 * or the logged lines. Every Host is disposed by using, so nothing carries into the next test.
 */
using System.Linq;
using Celeste;
using Xunit;

namespace BelveRel.Tests
{
    /// <summary>The game's plain behaviour that the mod's jobs stand on: jump height, climbing, room sides, squishing.</summary>
    public class HostTests
    {
        /// <summary>
        /// Looks the player up through the level's tracker on each call, so the result always
        /// reflects the latest Run.
        /// </summary>
        private static Player PlayerOf(Host host) => host.Runner.Level.Tracker.GetEntity<Player>();

        [Fact]
        public void AHeldJumpGetsOntoAOneTileLedgeAndATappedOneDoesNot()
        {
            // An 8 px dash block from x 80 to 320 whose top is at y 160. The tapped run stays at
            // 168, one tile lower, so 160 means she got on top.
            const string ledge = "<entity name=\"dashBlock\" id=\"1\" x=\"80\" y=\"160\" width=\"240\" height=\"8\"/>";
            using (var host = new Host().Start(Host.Room("a-00", ledge)))
                Assert.Equal(160f, PlayerOf(host.Run("50 right\n10 jump right\n40 right")).Y);
            using (var host = new Host().Start(Host.Room("a-00", ledge)))
                Assert.Equal(168f, PlayerOf(host.Run("50 right\n1 jump right\n49 right")).Y);
        }

        [Fact]
        public void GrabHoldsThePlayerOnAWallAndUpClimbsUnlessAWeaponIsSetWithGrabbingDisabled()
        {
            // A wall 8 px wide at x 160, reaching down to y 168.
            const string wall = "<entity name=\"dashBlock\" id=\"1\" x=\"160\" y=\"0\" width=\"8\" height=\"168\"/>";
            string weapon(string disable) => "<entity name=\"Portal/WeaponSetTrigger\" id=\"5\" x=\"0\" y=\"0\" width=\"64\" height=\"184\" leftClick=\"PortalBlue\"" + disable + "/>";
            // With disableGrabbing set to false she may grab. The second room leaves the attribute
            // out and expects her to slide down to the floor at 168 instead.
            using (var host = new Host().Start(Host.Room("a-00", wall, weapon(" disableGrabbing=\"false\""))))
            {
                Player player = PlayerOf(host.Run("2\n1 at=150,120\n20 grab right"));
                float held = player.Y;
                // X 156 is the wall face at 160 less 4 px, so she is held against the wall.
                Assert.Equal((Player.StClimb, 156f), (player.StateMachine.State, player.X));
                Assert.Equal(held, PlayerOf(host.Run("20 grab")).Y);
                Assert.True(PlayerOf(host.Run("20 grab up")).Y < held - 10);
                // Reads the player captured above again: after 60 idle frames she is back on the
                // floor at 168 in the normal state.
                Assert.Equal((Player.StNormal, 168f), (PlayerOf(host.Run("60")).StateMachine.State, player.Y));
            }
            using (var host = new Host().Start(Host.Room("a-00", wall, weapon(""))))
                Assert.Equal(168f, PlayerOf(host.Run("2\n1 at=150,120\n40 grab right")).Y);
        }

        [Fact]
        public void ARoomSideWithoutANeighbourHoldsThePlayerInAndOneWithANeighbourLeadsThere()
        {
            // The second room starts at x 320, right against a-00's right edge, while nothing
            // borders a-00's left side.
            using var host = new Host().Start(Host.Room("a-00") + Host.Room("b-00", x: 320));
            // 4 is the room's left edge plus 4 px, where the side stops her.
            Assert.Equal(4f, PlayerOf(host.Run("60 left")).X);
            host.Run("300 right");
            Assert.DoesNotContain(host.Lines, l => l.StartsWith("[death]"));
            Assert.Equal(new[] { "[room] a-00", "[room] b-00" }, host.Lines.Where(l => l.StartsWith("[room]")));
        }

        [Fact]
        public void ACelestrisFigureLandingOnThePlayerKillsItAndTheRoomRespawnsIt()
        {
            using var host = new Host().Start(Host.Room("a-00",
                "<entity name='BelveRel/CelestrisGridEntity' id='1' x='144' y='24' width='32' height='144' gameType='DestroyLines' goal='4'/>" +
                "<entity name='BelveRel/CelestrisFigureGenerator' id='2' x='160' y='24' figureSet='SquaresOnly' periodFall='0.05'/>"));
            host.Run("1 at=160,168\n300");
            // The death must be logged at the spot where the square lands, and before the respawn
            // line.
            int death = host.Lines.IndexOf("[death] Player (160,168) in a-00");
            Assert.True(death >= 0 && death < host.Lines.IndexOf("[respawn] a-00 (16,160)"));
        }
    }
}
