/*
 * Tests the module's entry points through a fresh Host: constructing one loads the module, Dispose
 * unloads it, and Start and Run drive a level. Results are read from the logged lines or, by
 * reflection through Probe, from private members.
 */
using System.Collections;
using System.Linq;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Xunit;

namespace BelveRel.Tests
{
    /// <summary>The module's start: Load and Unload, save data, the options menu and the backdrops.</summary>
    public class ModuleTests
    {
        [Fact]
        public void LoadRegistersTheBackdropHandlerAndUnloadRemovesIt()
        {
            // Not in a using, so Dispose can be called by hand and the handler count checked after
            // unload.
            var host = new Host();
            Assert.Contains("[host] Load BelveRelModule (BelveRel 1.0.0)", host.Lines);
            // Load must add exactly one level handler, and the zero below shows Unload took it
            // away again.
            Assert.Equal(1, Everest.Events.Level.HandlerCount);
            Assert.Equal(LogLevel.Info, Logger.GetLogLevel("BelveRel"));
            host.Dispose();
            Assert.Equal(0, Everest.Events.Level.HandlerCount);
        }

        [Fact]
        public void BackdropsAreMatchedWithoutRegardToCaseUnknownNamesAreLeftAloneAndWindRectsDriftWithTheWind()
        {
            // The names are given in three different cases to show matching ignores case. The wind
            // trigger's Right pattern is what should push the WindRects.
            using var host = new Host().Start(Host.Room("a-00", triggers: "<entity name=\"windTrigger\" id=\"5\" x=\"0\" y=\"0\" width=\"64\" height=\"184\" pattern=\"Right\"/>"),
                "<backgrounds><backdrop name=\"BelveRel/FlamingRects\" rectsCount=\"5\"/>" +
                "<backdrop name=\"belverel/windrects\" rectsCount=\"3\"/><backdrop name=\"Other/Thing\"/></backgrounds>" +
                "<foregrounds><backdrop name=\"BELVEREL/CALMRECTS\"/></foregrounds>");
            // Backdrops[1] is the WindRects, given the order asserted below. Its private rect list
            // is read and each position copied into an array, so the snapshot taken before the
            // frames stays fixed.
            Vector2[] rects() => ((IEnumerable)Probe.Get(host.Runner.Backdrops[1], "list_rects")).Cast<object>().Select(r => (Vector2)Probe.Get(r, "position")).ToArray();
            Vector2[] before = rects();
            host.Run("30");
            Assert.Equal(new[] { "FlamingRectsEffect", "WindRects", "CalmRects" },
                host.Runner.Backdrops.Select(b => b.GetType().Name));
            Assert.Contains("[backdrop] no backdrop for Other/Thing", host.Lines);
            // Zip pairs each rect with itself by index after 30 frames. Every rect must have moved
            // right with its Y unchanged.
            Assert.All(before.Zip(rects()), p => Assert.True(p.Second.X > p.First.X && p.Second.Y == p.First.Y));
        }

        [Fact]
        public void TheMenuShowsTheSettingsAndMovingPortalControlsInALevelReplacesTheAimEntity()
        {
            using var host = new Host().Start(Host.Room("a-00", triggers:
                "<entity name=\"Portal/WeaponSetTrigger\" id=\"5\" x=\"0\" y=\"0\" width=\"64\" height=\"184\" leftClick=\"PortalBlue\" rightClick=\"PortalRed\"/>"));
            // Five frames, one frame that changes the controls in the menu, then two frames for
            // the level to react.
            host.Run("5\n1 menu=PortalControls,Mouse\n2");
            var menu = host.Lines.Where(l => l.StartsWith("[menu]")).ToList();
            // The first nine lines are the settings as the menu lists them when opened. The tenth
            // is the change just made.
            Assert.Equal(new[] { "[menu] Portal Controls: Controller", "[menu] Randomizer: Celeste", "[menu] Portal Shot: B/Z",
                "[menu] Portal Color Switch: LeftShoulder/Tab", "[menu] Switch Characters: LeftShoulder/Tab", "[menu] Skip Cutscenes: OFF",
                "[menu] Tetris Visual Effects: ON", "[menu] Statistic Page Change: RightShoulder/Q", "[menu] Show Portals Statistic: OFF",
                "[menu] Portal Controls: Mouse" }, menu);
            // The controller aim may only be removed after the menu change is logged, and a mouse
            // aim must be added in its place.
            int removed = host.Lines.IndexOf("[removed] PortalControllerAimEntity (0,0)");
            Assert.True(removed > host.Lines.IndexOf("[menu] Portal Controls: Mouse"));
            Assert.Contains("[added] PortalMouseAimEntity (0,0)", host.Lines);
        }

        [Fact]
        public void SaveDataKeepsWhatTheModWritesIntoIt()
        {
            using var host = new Host().Start(Host.Room("a-00", triggers:
                "<entity name=\"Portal/WeaponSetTrigger\" id=\"5\" x=\"0\" y=\"0\" width=\"64\" height=\"184\" leftClick=\"PortalBlue\"/>"));
            host.Run("3");
            // Once the level is ended and cleared, the save-data dump must be among the lines,
            // with the flag the weapon trigger set.
            host.Runner.EndLevel();
            host.Runner.Level = null;
            Assert.Contains("[dump] BelveRelSaveData.WeaponLoaded = True", host.Lines);
        }
    }
}
