/*
 * Tests for the in-game terminal, driven by scripts run through Host. Each script line starts with
 * a number and may add inputs such as talk, esc, type=, mouse= or lclick. Start builds a room
 * holding the terminal, and Open brings the player to an open window. Each test then checks the
 * logged lines: terminal output carries prefix T and echoed commands carry P. Window and Field
 * read the window entity directly, including its private size fields through reflection.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Celeste;
using Monocle;
using Xunit;

namespace BelveRel.Tests
{
    /// <summary>The in-game terminal: its window, typed commands and the entities they convert.</summary>
    public class TerminalTests
    {
        /// <summary>
        /// Every terminal output line starts with this prefix, and a command echo adds the prompt
        /// in P, so P + "goto b-00" matches the echoed command exactly.
        /// </summary>
        private const string T = "[log] Verbose BelveRel/Terminal: ";
        private const string P = T + "madeline@celeste:~$ ";
        /// <summary>Walks to the terminal, talks, closes the one-time dialogue.</summary>
        private const string Open = "20 right\n10\n1 talk\n5\n1 confirm\n10\n";

        /// <summary>
        /// Room a-00 holds the terminal, whose window starts at (200,100) and is 900 by 600, plus
        /// any extra entity XML a test passes in; room b-00 gives goto a second, real target.
        /// </summary>
        private static Host Start(string entities = "") => new Host().Start(Host.Room("a-00",
            "<entity name=\"BelveRel/UbuntuTerminal\" id=\"1\" x=\"40\" y=\"160\" title=\"CC_EVIDENCE02_CELESTRIS_TERMINAL_TITLE\" " +
            "dialogueBeforeOpen=\"TERMINAL_INTRO\" windowX=\"200\" windowY=\"100\" windowWidth=\"900\" windowHeight=\"600\"/>" + entities) +
            Host.Room("b-00", x: 320));

        /// <summary>
        /// Single throws if the level holds no window entity or more than one, so a duplicate
        /// window fails the test.
        /// </summary>
        private static Entity Window(Host host) => host.Runner.Level.Entities.Single(e => e.GetType().Name == "UbuntuTerminalInteractiveUI");
        /// <summary>
        /// The size fields are private ints declared on the runtime type's base class, so they are
        /// read there rather than on the type itself.
        /// </summary>
        private static int Field(Entity e, string name) => (int)e.GetType().BaseType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(e);

        [Fact]
        public void TalkingOpensTheWindowTypedLinesRunAndEscFreesThePlayerUntilTheNextTalk()
        {
            using var host = Start();
            // In typed text, \b deletes one character: "listxx\b" leaves "listx", and "\b levels"
            // then makes "list levels". The second talk reopens the window without the intro
            // dialogue.
            host.Run(Open + "1 type=listxx\\b\n5\n1 type=\\b levels\\n\n1\n2 esc\n5\n1 talk\n5\n1 type=list objtypes\\n\n1");
            Assert.Single(host.Lines, "[textbox] TERMINAL_INTRO");
            // The first five terminal lines are the banner, an empty line, the echoed command and
            // the room list.
            Assert.Equal(new[] { T + "Welcome to Ubuntu (GNU/Linux x86_64)", T + "Last login: today on tty1", T, P + "list levels", T + "a-00 b-00" },
                host.Lines.Where(l => l.StartsWith(T)).Take(5));
            Assert.Contains(host.Lines, l => l.StartsWith(T + "maddy baddy dashrefill dashrefilltwo strawberry key "));
            Assert.True(Window(host).Visible);
            host.Run("2 esc\n1");
            Assert.False(Window(host).Visible);
            Player player = host.Runner.Level.Tracker.GetEntity<Player>();
            Assert.False(player.StateMachine.Locked);
        }

        [Fact]
        public void AWindowLeftOpenStopsTakingTypedTextWhenTheLevelEnds()
        {
            using var host = Start();
            host.Run(Open);
            // The level ends and is cleared, and then text is typed straight into host input; an
            // unchanged line count shows that the old window printed nothing.
            host.Runner.EndLevel();
            host.Runner.Level = null;
            int count = host.Lines.Count;
            Celeste.Mod.Host.HostInput.Type("list levels\\n");
            Assert.Equal(count, host.Lines.Count);
        }

        [Fact]
        public void SpawnRemoveAndReplaceConvertEntitiesAndEachErrorPrintsItsMessage()
        {
            // Both refills are plain "refill" entities; id 4 differs only by twoDashes.
            using var host = Start("<entity name=\"refill\" id=\"3\" x=\"240\" y=\"100\"/><entity name=\"refill\" id=\"4\" x=\"260\" y=\"100\" twoDashes=\"true\"/>" +
                "<entity name=\"booster\" id=\"5\" x=\"280\" y=\"60\"/>");
            host.Run(Open + "1 type=spawn strawberry -x 100 -y 100\\n\n1 type=spawn unicorn\\n\n1 type=spawn key -x 5.5\\n\n1 type=spawn\\n\n" +
                "1 type=list rooms\\n\n1 type=remove unicorn\\n\n1 type=remove dashrefill\\n\n1 type=replace boosterblue kevin\\n\n2");
            var shown = host.Lines.SkipWhile(l => l != P + "spawn strawberry -x 100 -y 100").ToList();
            // shown[1] is the line straight after the echo, so the strawberry is added before
            // anything else is printed.
            Assert.Equal("[added] Strawberry (100,100)", shown[1]);
            Assert.Contains(T + "Error: object type unicorn does not exist.", shown);
            Assert.Contains(T + "Param x is not a number.", shown);
            Assert.Contains(T + "Error: not enough arguments.", shown);
            Assert.Contains(T + "Error: list what? Use \"list levels\" or \"list objtypes\".", shown);
            // Only the refill at 240 is removed, so "dashrefill" leaves the two-dash refill in
            // place. The replace logs the new CrushBlock before the removed Booster.
            Assert.Equal(new[] { "[removed] Refill (240,100)", "[added] CrushBlock (270,52)", "[removed] Booster (280,60)" },
                shown.Where(l => l.StartsWith("[removed]") || l.StartsWith("[added] C")));
            // A cat with no ground under it stops at the room's bottom; a repeated flag takes the later value.
            Assert.True(Task.Run(() => host.Run("1 type=spawn cat -x 1000\\n\n1 type=spawn cube -x 10 -y 50 -x 20\\n\n1")).Wait(10000));
            Assert.Contains("[added] PettableCat (1000,176)", host.Lines);
            Assert.Contains("[added] Cube (20,50)", host.Lines);
        }

        [Fact]
        public void GotoChangesTheRoomAndAnUnknownRoomIsAnError()
        {
            using var host = Start();
            // The 400 frames leave time for the room change to run to its end.
            host.Run(Open + "1 type=goto nowhere\\n\n1 type=goto b-00\\n\n400");
            Assert.Contains(T + "Error: level nowhere does not exist.", host.Lines);
            var after = host.Lines.SkipWhile(l => l != P + "goto b-00").ToList();
            Assert.Contains("[cutscene] start ChangeLevelCutscene", after);
            Assert.Contains("[room] b-00", after);
            Assert.False(host.Runner.Level.Tracker.GetEntity<Player>().StateMachine.Locked);
        }

        [Fact]
        public void DebugCommandsEditSaveDataAndLogLinesGoIntoTheOpenTerminal()
        {
            using var host = Start("<entity name=\"strawberry\" id=\"2\" x=\"200\" y=\"100\" moon=\"true\"/>" +
                "<entity name=\"Portal/PushButtonTimer\" id=\"3\" x=\"20\" y=\"160\" signalSend=\"pt\" period=\"1.5\"/>");
            SaveData.Instance.TotalStrawberries = 5;
            object save = host.Runner.Module._SaveData;
            // The counters start at 5 and 7, and the debug commands below bring them to 3 and 0.
            save.GetType().GetProperty("CelestrisMoonberryRecord").SetValue(save, 7);
            // The timer button's "off" signal is logged while "debug 3" is half typed, outside any command.
            host.Run("1 talk\n5\n" + Open + "1 type=debug 2\\n\n1 type=debug 4\\n\n1 type=debug 5\\n\n1 type=debug 1\\n\n1 type=debug\n40\n1 type= 3\\n\n1");
            Assert.Equal(3, SaveData.Instance.TotalStrawberries);
            Assert.Equal(0, save.GetType().GetProperty("CelestrisMoonberryRecord").GetValue(save));
            var shown = host.Lines.Where(l => l.StartsWith(T)).ToList();
            Assert.True(shown.IndexOf(P + "debug 5") < shown.IndexOf(T + "[Celeste.Strawberry -- FieldInfo] type=System.Boolean;  Name=collected;   value=False;"));
            // "debug" and " 3" are typed 40 frames apart, yet they join into one command, "debug
            // 3", echoed after the timer line.
            Assert.Equal(new[] { P + "debug 1", T + "[PortalController] signal \"pt\" (off) reached 0", P + "debug 3" }, shown.TakeLast(3));
        }

        [Fact]
        public void TheWindowDragsByItsTitleAndResizesByItsEdgesWithinLimits()
        {
            using var host = Start();
            // Here mouse units are a sixth of window units. The title drag of (50,20) moves the
            // window from (200,100) to (500,220). The right edge sits at (500+900)/6 ≈ 233, and
            // dragging it to 300 gives 300·6−500 = 1300. The bottom edge sits at (220+600)/6 ≈
            // 137; the drag to 30 would give 180−220, yet height stays at 300.
            host.Run(Open + "1 mouse=100,20\n1 lclick\n1 mouse=150,40 lclick\n1\n" +
                "1 mouse=233,60\n1 lclick\n1 mouse=300,60 lclick\n1\n1 mouse=150,137\n1 lclick\n1 mouse=150,120 lclick\n1 mouse=150,30 lclick\n1");
            Entity window = Window(host);
            Assert.Equal(new Microsoft.Xna.Framework.Vector2(500, 220), window.Position);
            Assert.Equal(1300, Field(window, "width"));
            Assert.Equal(300, Field(window, "height"));
        }
    }
}
