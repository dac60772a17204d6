/*
 * Exercises the mod's portal features in one walled room: the weapon trigger, the mouse,
 * controller and lemon aims, bullets and portals, signals, and the statistic and challenge pages.
 * Tests drive frames and inputs through Host.Run, then inspect entities and their private members
 * with the Probe helpers, or call the mod's static methods by reflection. Many checks depend on
 * the exact logged and added or removed lines, so the frame counts in each script decide the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

using static BelveRel.Tests.Probe;

namespace BelveRel.Tests
{
    /// <summary>Portal gun, portals, signal dispatch and the portal statistics.</summary>
    public class PortalTests
    {
        /// <summary>
        /// Written with an opening and a closing tag, unlike a self-closing one, so children such
        /// as values or node elements can go inside.
        /// </summary>
        private static string E(string name, int id, int x, int y, string attrs = "", string inner = "") =>
            $"<entity name=\"{name}\" id=\"{id}\" x=\"{x}\" y=\"{y}\" {attrs}>{inner}</entity>";
        /// <summary>A 320x184 room walled 16 px on every side, the player standing at (40,168).</summary>
        private static string Walled(string entities = "", string triggers = "") =>
            "<level name=\"a-00\" x=\"0\" y=\"0\" width=\"320\" height=\"184\"><solids>" +
            string.Concat(Enumerable.Range(0, 23).Select(r => (r < 2 || r > 20 ? new string('1', 40) : "11" + new string('0', 36) + "11") + "\n")) +
            $"</solids><entities><entity name=\"player\" id=\"0\" x=\"40\" y=\"168\"/>{entities}</entities><triggers>{triggers}</triggers></level>";
        /// <summary>
        /// A 48 px square from (24,120) to (72,168), around the start spot at x 40. It sets blue on
        /// the left click and red on the right.
        /// </summary>
        private static readonly string Weapon = E("Portal/WeaponSetTrigger", 50, 24, 120, "width=\"48\" height=\"48\" leftClick=\"PortalBlue\" rightClick=\"PortalRed\"");
        /// <summary>
        /// Invokes, on a null target, the first public method of the type with that name and
        /// argument count. It therefore serves only static methods, and of two overloads with the
        /// same count, whichever GetMethods lists first is called.
        /// </summary>
        private static object Call(Host host, string type, string method, params object[] args) =>
            host.Runner.ModAssembly.GetType("Celeste.Mod.BelveRel.Portaline." + type).GetMethods()
                .First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(null, args);

        [Fact]
        public void MouseAimShowsTheHitAndClicksOpenBlueAndRedPortalsOnTheWalls()
        {
            using var host = new Host().Start(Walled(triggers: Weapon));
            // Switches to the mouse aim and puts the mouse at (5,159), inside the left wall, so
            // the aim has to find the wall face at x 16.
            host.Run("1 menu=PortalControls,Mouse\n2\n1 mouse=5,159\n1");
            var aim = Find(host, "PortalMouseAimEntity");
            Assert.Equal("CreatePortal", Get(aim, "collide_result").ToString());
            Assert.Equal(new Vector2(16, 160), Get(aim, "portal_center"));
            host.Run("1 lclick\n30\n1 mouse=315,159\n1 rclick\n60");
            Assert.Contains("[audio] event:/portal/portals/shootBlue", host.Lines);
            // 20 and 300 each lie 4 px in from the wall faces at 16 and 304, so the two portals
            // mirror each other.
            Assert.Contains("[added] PortalCustom (20,160)", host.Lines);
            Assert.Contains("[added] PortalCustom (300,160)", host.Lines);
            // All keeps the level's entity order, so the blue portal, added first, is listed
            // first.
            Assert.Equal(new[] { true, false }, All(host, "PortalCustom").Select(p => (bool)Get(p, "isBlue")));
            Assert.Equal(2, Session(host, "PortalsCountRoom"));
            // Clicks while she is dead fire nothing.
            ((Celeste.Player)Find(host, "Player")).Die(Vector2.Zero);
            // Marks how many lines there were at the death, so that only later lines are searched
            // for bullets.
            int dead = host.Lines.Count;
            host.Run("1 lclick\n1\n1 rclick\n5");
            Assert.DoesNotContain(host.Lines.Skip(dead), l => l.StartsWith("[added] PortalBullet"));
        }

        [Fact]
        public void ControllerAimFiresOnReleaseAndTheLemonAimThrowsALemon()
        {
            // The stick turns the aim at 1.4 rad/s; holding "up" from 0 for 75 frames reaches -pi/2.
            using (var host = new Host().Start(Walled(triggers: Weapon)))
            {
                // The shot is held for 75 frames and fires on the frame it is released. It hits
                // the ceiling face at y 16 straight above x 40, giving the portal at (40,20).
                host.Run("3\n75 PortalShot up\n1\n40");
                Assert.Contains("[added] PortalCustom (40,20)", host.Lines);
                host.Run("1 at=150,168\n1 PortalColorSwitch\n1\n5 PortalShot up\n1\n40");
                Assert.Equal(new[] { true, false }, All(host, "PortalCustom").Select(p => (bool)Get(p, "isBlue")));
                // Switching the controls in the menu while aiming on the ground leaves her free.
                host.Run("10 PortalShot\n1 PortalShot menu=PortalControls,Mouse\n2");
                Assert.False(((Celeste.Player)Find(host, "Player")).StateMachine.Locked);
            }
            // Replace changes only the left click, so the weapon throws lemons and keeps red on
            // the right click.
            using (var host = new Host().Start(Walled(triggers: Weapon.Replace("PortalBlue", "Lemon"))))
            {
                host.Run("3\n1 PortalShot\n3");
                Assert.NotNull(Find(host, "PortalLemonAimEntity"));
                Assert.Contains(host.Lines, l => l.StartsWith("[added] ExplosiveLemon ("));
            }
        }

        [Fact]
        public void ClearTriggersRemovePortalsShotsInFlightAndTheWeaponAndGeneratorsOpenPortalsOnTheirSignal()
        {
            // The generator at (150,80) faces down on signal gen. The sender spans x 80 to 96, the
            // portal clear 120 to 136 and the weapon clear 160 to 176, all over y 120 to 168.
            using var host = new Host().Start(Walled(
                E("Portal/PortalGenerator", 7, 150, 80, "direction=\"Down\" signalsGet=\"gen\""),
                Weapon + E("Portal/SignalSendTrigger", 9, 80, 120, "width=\"16\" height=\"48\" signalSend=\"gen\"") +
                E("Portal/ClearPortalsTrigger", 10, 120, 120, "width=\"16\" height=\"48\"") +
                E("Portal/WeaponClearTrigger", 11, 160, 120, "width=\"16\" height=\"48\"")));
            host.Run("1 menu=PortalControls,Mouse\n2\n1 at=88,168\n2");
            Assert.Contains("[added] PortalCustom (150,80)", host.Lines);
            // Portals a generator opens are not counted as the room's portals.
            Assert.Equal(0, Session(host, "PortalsCountRoom"));
            // She enters the clear trigger in the frame the shot reaches the right wall: it opens nothing.
            host.Run("1 mouse=315,100\n1 lclick\n37\n1 at=128,168\n2");
            Assert.Contains("[removed] PortalCustom (150,80)", host.Lines);
            Assert.Contains("[audio] event:/portal/portals/dissect", host.Lines);
            Assert.Empty(All(host, "PortalBullet"));
            Assert.Empty(All(host, "PortalCustom"));
            // x 168 lies inside the weapon clear trigger.
            host.Run("1 at=168,168\n2");
            Assert.Null(Find(host, "PortalMouseAimEntity"));
            Assert.Contains("[dump] BelveRelSaveData.WeaponLoaded = False", EndLines(host));
        }

        /// <summary>
        /// Dump writes the save-data lines into the same list, which is returned so an assertion
        /// can search it straight away.
        /// </summary>
        private static List<string> EndLines(Host host) { host.Runner.Dump(); return host.Lines; }

        [Fact]
        public void WalkingIntoOnePortalLeavesTheOtherMovingOutOfItsFace()
        {
            using var host = new Host().Start(Walled(triggers: Weapon));
            host.Run("1 menu=PortalControls,Mouse\n2\n1 mouse=5,159\n1 lclick\n20\n1 mouse=315,159\n1 rclick\n60");
            // Walks left one frame at a time, at most 30 frames, until a portal logs that she left
            // it.
            for (int i = 0; i < 30 && !host.Lines.Any(l => l.Contains("player left")); i++) host.Run("1 left");
            Assert.Contains("[log] Verbose PortalCustom: player left the red portal at 300,160", host.Lines);
            var player = Find(host, "Player");
            // She comes out at or left of 296, 4 px in from the red portal's x, with her speed
            // pointing left, away from the right wall.
            Assert.True(player.X <= 296 && (float)((Vector2)Get(player, "Speed")).X < 0);
            // Turning back at once into the exit, or standing still at a portal, takes her nowhere.
            host.Run("30 right");
            Assert.True(player.X > 290);
            host.Run("1 at=24,168\n60");
            Assert.Equal(1, Session(host, "MoveThroughPortalsCurrent"));
            Assert.Equal(1, Session(host, "MoveThroughPortalsTotal"));
        }

        [Fact]
        public void PortalRulesRefusedSpotsReplacingAColourAndTurningTheSpeed()
        {
            using var host = new Host().Start(Walled(triggers: Weapon));
            // Too close to the floor: the portal's mouth would be in solid.
            host.Run("1 menu=PortalControls,Mouse\n2\n1 mouse=5,165\n1 lclick\n20");
            Assert.Contains("[log] Verbose PortalBullet: blue portal refused at 16,168", host.Lines);
            // Aimed past the floor, the shot opens a blue portal where it lands; a red one over it is refused.
            host.Run("1 mouse=80,175\n1 lclick\n20\n1 rclick\n20\n1 mouse=315,120\n1 rclick\n60");
            Assert.Contains("[added] PortalCustom (56,164)", host.Lines);
            Assert.Contains("[log] Verbose PortalBullet: red portal refused at 56,168", host.Lines);
            Assert.Contains("[added] PortalCustom (300,128)", host.Lines);
            // Falling into the floor portal leaves the wall portal moving left at the falling speed.
            host.Run("1 at=56,60\n1");
            var player = Find(host, "Player");
            for (int i = 0; i < 60 && !host.Lines.Any(l => l.Contains("player left")); i++) host.Run("1");
            var speed = (Vector2)Get(player, "Speed");
            // Speed.ToString() is the failure message, so a failing run shows the actual exit
            // speed.
            Assert.True(speed.X < -100 && Math.Abs(speed.Y) < 20, speed.ToString());
            // A new blue portal on the left wall must replace the floor one, leaving two portals.
            host.Run("1 mouse=5,100\n1 lclick\n60");
            Assert.Contains("[removed] PortalCustom (56,164)", host.Lines);
            Assert.Equal(2, All(host, "PortalCustom").Count);
        }

        [Fact]
        public void SignalsReachEveryReceiverThatTakesOneOfTheSentNames()
        {
            // Generator 7 takes a and b, the orange generator 8 takes c, and the line takes x. The
            // sender spans x 0 to 80, around her start spot.
            using var host = new Host().Start(Walled(
                E("Portal/PortalGenerator", 7, 100, 80, "direction=\"Down\" signalsGet=\"a,b\"") +
                E("Portal/PortalGenerator", 8, 200, 80, "direction=\"Down\" orangePortal=\"true\" restorePortalAfterDeactivate=\"true\" signalsGet=\"c\"") +
                E("Portal/SignalLine", 10, 120, 40, "width=\"16\" height=\"8\" signalsGet=\"x\""),
                E("Portal/SignalSendTrigger", 9, 0, 0, "width=\"80\" height=\"184\" signalSend=\"x;b\"")));
            host.Run("2");
            // "x;b" is split on the semicolon and reaches two receivers: the line through x and
            // generator 7 through b.
            Assert.Contains("[log] Verbose PortalController: signal \"x;b\" (on) reached 2", host.Lines);
            Assert.Contains("[added] PortalCustom (100,80)", host.Lines);
            Assert.True((bool)Get(Find(host, "SignalLine"), "is_activated"));
            Call(host, "PortalController", "SendSignal", host.Runner.Level, "c", true);
            Call(host, "PortalController", "SendSignal", host.Runner.Level, "ab", true);
            // "ab" is matched as one whole name, so neither the a nor the b receiver takes it.
            Assert.Contains("[log] Verbose PortalController: signal \"ab\" (on) reached 0", host.Lines);
            // The c generator's portal appears only after a frame runs.
            host.Run("1");
            Assert.Contains("[added] PortalCustom (200,80)", host.Lines);
            // Off: a plain receiver toggles; the restoring generator puts back where its colour's portal was before (none: it leaves none).
            Call(host, "PortalController", "SendSignal", host.Runner.Level, "c;x", false);
            host.Run("1");
            Assert.False((bool)Get(Find(host, "SignalLine"), "is_activated"));
            Assert.Contains("[log] Verbose PortalController: signal \"c;x\" (off) reached 2", host.Lines);
            Assert.Contains("[removed] PortalCustom (200,80)", host.Lines);
            // There was no portal before c, so the restoring generator puts none back; the check
            // is that no portal was added at (0,0).
            Assert.DoesNotContain("[added] PortalCustom (0,0)", host.Lines);
            Assert.Equal(new[] { true }, All(host, "PortalCustom").Select(p => (bool)Get(p, "isBlue")));
        }

        [Fact]
        public void StatisticPagesChallengeCompletionPopupAndChallengeWindow()
        {
            // A cutscene that starts while a page is open and does not take the player leaves her free: she goes for the moon berry it waits for.
            using (var waiting = new Host().Start(Walled(E("Portal/StatisticLoader", 7, 0, 0) + E("strawberry", 8, 200, 160, "moon=\"true\""),
                E("BelveRel/CutsceneLoadTrigger", 9, 24, 120, "width=\"48\" height=\"48\" cutsceneName=\"Portal_X05_Moon_Part1\" flagOnly=\"go\" checkOnStay=\"true\""))))
            {
                // Opens a page, then sets go while she stays in the trigger, so checkOnStay starts
                // the scene. She then walks 100 frames right to the berry at x 200.
                waiting.Run("20\n1 StatisticPageChange\n5\n1 flag=go\n70\n100 right\n30");
                Assert.Contains("[audio] event:/game/general/strawberry_get", waiting.Lines);
            }
            using var host = new Host().Start(Walled(
                E("Portal/StatisticLoader", 7, 0, 0) +
                E("Portal/ChallengeWindow", 8, 40, 150, "enabled=\"true\" challengeID=\"CC_PORTAL_CHALLENGE_PEL\" description=\"CH_D\" goaltype=\"Nothing\" condition=\"Nothing\" goal=\"0\" textureCompleted=\"decals/x\" textureLocked=\"decals/y\" showOrder=\"1\"", "<values name=\"CH_PEL\"/>") +
                E("Portal/Pellet", 3, 60, 100, "direction=\"Left\"") + E("Portal/PelletGet", 4, 200, 100, "direction=\"Left\"") +
                E("Portal/ChallengeWindow", 5, 250, 150, "enabled=\"true\" challengeID=\"C10\" showOrder=\"10\"") + E("Portal/ChallengeWindow", 6, 280, 150, "enabled=\"true\" challengeID=\"C2\" showOrder=\"2\"")));
            host.Run("120");
            var ui = Find(host, "PortalStatisticUI");
            var window = Find(host, "ChallengeWindowUI");
            Assert.Equal("????????", Get(window, "name"));
            // The challenges page lists them by showOrder as numbers: 10 after 2.
            Assert.Equal(new object[] { "CC_PORTAL_CHALLENGE_PEL", "C2", "C10" },
                ((System.Collections.IList)Call(host, "PortalStatisticController", "GetChallengesAll")).Cast<object>().Select(c => Get(c, "GetID")));
            Assert.Contains("[dump] BelveRelSaveData.PortalCompletedChallenges = [CC_PORTAL_CHALLENGE_PEL]", EndLines(host));
            Assert.Contains("[added] ChallengePopupUI (0,0)", host.Lines);
            Assert.Equal(1, Get(ui, "completed_challenges"));
            var player = Find(host, "Player");
            var pages = new List<string>();
            for (int i = 0; i < 4; i++)
            {
                // Each pass presses the page key for one frame, runs one more, and records the
                // page and the player's state.
                host.Run("1 StatisticPageChange\n1");
                pages.Add($"{Get(ui, "page")}:{((Celeste.Player)player).StateMachine.State}");
            }
            // Pages 1 to 3 hold her in state 11. The fourth press wraps to page 0 and gives her
            // state 0 back.
            Assert.Equal(new[] { "1:11", "2:11", "3:11", "0:0" }, pages);
        }

        [Fact]
        public void LeastPortalsMedalsGobletAndHallOfFameReadTheSaveData()
        {
            using var host = new Host();
            // Save data is edited before Start, so the room reads 1 portal for R01 and 5 for R02.
            // R03 has no count.
            var counts = (Dictionary<string, int>)Get(host.Runner.Module._SaveData, "PortalsRoomsPortalCount");
            counts["R01"] = 1;
            counts["R02"] = 5;
            string Medal(string id, string tiers, string more = "", int x = 0) =>
                E("Portal/ChallengeLeastPortalsStartTrigger", 20, x, 120, $"width=\"8\" height=\"48\" roomID=\"{id}\" {tiers} {more}", $"<values name=\"{id}\"/>");
            host.Start(Walled(E("Portal/ChallengeGoblet", 9, 200, 150, "roomID=\"R02\"") + E("Portal/StatisticLoader", 7, 0, 0),
                Medal("R01", "bronze=\"6\" silver=\"4\" golden=\"2\" platinum=\"1\" havePlatinum=\"true\"") +
                Medal("R02", "bronze=\"6\" silver=\"4\" golden=\"2\"", x: 100) + Medal("R03", "bronze=\"6\"", "visibleBeforeHallOfFame=\"false\"")));
            host.Run("2\n1 at=200,168\n20");
            var goblet = Find(host, "ChallengeGoblet");
            var stat = Get(goblet, "stat");
            Assert.Equal(1, (int)stat.GetType().GetMethod("GetCountTrophies").Invoke(stat, new object[] { "" }));
            Assert.True((bool)Get(Find(host, "ChallengeGobletUI"), "is_visible"));
            var ui = Find(host, "PortalStatisticUI");
            // R01: bronze, silver, golden and platinum; R02: bronze; R03 is hidden but empty.
            Assert.Equal(new object[] { 2, 1, 1, 1 }, new[] { "cnt_bronze", "cnt_silver", "cnt_golden", "cnt_platinum" }.Select(f => Get(ui, f)));
            // The list is fetched once; isVisible is read again after the hall-of-fame flag, so
            // the same objects must update in place.
            var all = (System.Collections.IList)Call(host, "PortalStatisticController", "GetLeastPortalsAll");
            Assert.Equal(2, all.Cast<object>().Count(s => (bool)Get(s, "isVisible")));
            host.Run("1 flag=PortalHallOfFameVisited\n1");
            Assert.Equal(3, all.Cast<object>().Count(s => (bool)Get(s, "isVisible")));
            // Entering a start trigger starts its chamber: the room's counts from 0, the total kept.
            var session = host.Runner.Module._Session;
            // All three counts are set to 3 so the test can see which are reset and which are
            // kept.
            foreach (string count in new[] { "PortalsCountRoom", "PortalsCountRoomSaved", "PortalsCountTotal" })
                session.GetType().GetProperty(count).SetValue(session, 3);
            // x 104 lies inside R02's start trigger, which spans x 100 to 108.
            host.Run("1 at=104,168\n2");
            Assert.Equal(new object[] { "R02", "started", 0, 0, 3 },
                new[] { "PortalsCurrentRoomID", "PortalsCurrentRoomState", "PortalsCountRoom", "PortalsCountRoomSaved", "PortalsCountTotal" }.Select(m => Session(host, m)));
        }

        [Fact]
        public void ChangeRespawnIfHoldingMovesTheRespawnOnlyWhenHolding()
        {
            // Trigger 5 spans x 100 to 116 with its node at (104,168); trigger 6 spans x 200 to
            // 216 with its node at (204,168).
            using var host = new Host().Start(Walled(E("theoCrystal", 3, 150, 168),
                E("BelveRel/ChangeRespawnIfHoldingTrigger", 5, 100, 120, "width=\"16\" height=\"48\"", "<node x=\"104\" y=\"168\"/>") +
                E("BelveRel/ChangeRespawnIfHoldingTrigger", 6, 200, 120, "width=\"16\" height=\"48\"", "<node x=\"204\" y=\"168\"/>")));
            // Entered without holding anything, trigger 5 leaves the respawn at the start spot
            // (40,168) and stays in the level.
            host.Run("1 at=108,168\n3");
            Assert.Equal(new Vector2(40, 168), host.Runner.Level.Session.RespawnPoint);
            Assert.Equal(2, All(host, "ChangeRespawnIfHoldingTrigger").Count);
            // Grabs the crystal at x 150 and carries it into trigger 6, with grab held throughout.
            host.Run("1 at=150,168\n10 grab\n1 at=208,168 grab\n3 grab");
            Assert.Equal(new Vector2(204, 168), host.Runner.Level.Session.RespawnPoint);
            Assert.Single(All(host, "ChangeRespawnIfHoldingTrigger"));
        }
    }
}
