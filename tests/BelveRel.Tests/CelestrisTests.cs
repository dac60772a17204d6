/*
 * Drives the Celestris entities through a full host run and checks what they leave behind. Each
 * test builds one or two rooms of map XML, starts them in a Host and feeds it an input script. A
 * script is newline-separated steps: a count of frames, optionally followed by an action held or
 * given for them, such as a dash, talk, confirm, pause, typed text, at= to place the player or
 * flag= to set a flag. Checks read the host's log lines, entity fields fetched by reflection
 * through Probe's All, Find and Get, and the save and session values Dump prints. Most tests build
 * on the Grid and Squares strings and edit them with string Replace, so their exact spelling
 * matters to every test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Monocle;
using Xunit;

using static BelveRel.Tests.Probe;

namespace BelveRel.Tests
{
    /// <summary>Celestris: the falling-block game on its grid, its displays, blocks, rules, rooms, records and cutscenes.</summary>
    public class CelestrisTests
    {
        /// <summary>A 2x9 grid fed with squares, so each square clears two rows.</summary>
        private const string Grid = "<entity name='BelveRel/CelestrisGridEntity' id='1' x='144' y='24' width='32' height='144' ";
        /// <summary>
        /// The generator sits at x 160 inside the grid that starts at 144. Tests edit its
        /// periodFall (seconds per row, as the comments below show), its x, its figureSet, and its
        /// closing "/&gt;" to add attributes.
        /// </summary>
        private const string Squares = "<entity name='BelveRel/CelestrisFigureGenerator' id='2' x='160' y='24' figureSet='SquaresOnly' periodFall='0.05'/>";
        /// <summary>
        /// This is the death line for the player at the a-00 spawn. Tests compare its index against
        /// game-over lines to prove they came before the death.
        /// </summary>
        private const string Died = "[death] Player (16,168) in a-00";
        /// <summary>
        /// Fifty rounds of 20 idle frames and one confirm make 1050 frames. That is enough to play
        /// a triggered scene through and advance each textbox it opens.
        /// </summary>
        private static readonly string Confirms = string.Concat(Enumerable.Repeat("20\n1 confirm\n", 50));

        /// <summary>
        /// Each test's room is a-00 with the given entities and triggers. An empty b-00 placed at x
        /// 320 follows it as the target of level changes, and the story lines show the host
        /// starting in a-00.
        /// </summary>
        private static Host Start(string entities, string triggers = "") =>
            new Host().Start(Host.Room("a-00", entities, triggers) + Host.Room("b-00", x: 320));
        /// <summary>
        /// The id is the sum of the attribute text's character codes, so "ab" gives 97 + 98 = 195.
        /// Entities with different attributes thus get ids without hand numbering, as long as their
        /// sums differ.
        /// </summary>
        private static string E(string name, string attrs) => $"<entity name='BelveRel/{name}' id='{attrs.Sum(c => c)}' {attrs}/>";
        /// <summary>
        /// The trigger spans x 0-64 and y 100-184, which covers the player's spawn at (16,168). The
        /// named scene therefore starts as the room loads, and more carries extra attributes such
        /// as checkOnStay.
        /// </summary>
        private static string Trigger(string name, string more = "") => E("CutsceneLoadTrigger", $"x='0' y='100' width='64' height='84' cutsceneName='{name}' {more}");
        /// <summary>
        /// The "[dump]" save and session lines the tests read appear only after EndLevel. The
        /// runner's level is then cleared, so Dump must be the last check made on a host.
        /// </summary>
        private static List<string> Dump(Host host)
        {
            host.Runner.EndLevel();
            host.Runner.Level = null;
            return host.Lines;
        }
        /// <summary>
        /// Keeps the room, cutscene and textbox lines in log order, the sequence the story checks
        /// compare.
        /// </summary>
        private static List<string> Story(Host host) => host.Lines.Where(l => l.StartsWith("[cutscene]") || l.StartsWith("[textbox]") || l.StartsWith("[room]")).ToList();

        [Fact]
        public void FullRowsClearWithLinesAndPointsCountedAndTheGoalGoesToTheNextRoom()
        {
            // With DestroyLines, a goal of 4 and nextLevelID b-00, the fourth cleared line plays
            // ChangeLevelCutscene into b-00.
            using var host = Start(Grid + "nextLevelID='b-00' gameType='DestroyLines' goal='4'/>" + Squares);
            host.Run("400");
            // Each double clear on the two-column grid breaks 2 × 2 = 4 blocks, and two squares
            // make 8 break sounds.
            Assert.Equal(8, host.Lines.Count(l => l == "[audio] event:/game/general/wall_break_dirt"));
            Assert.Equal(new[] { "[room] a-00", "[cutscene] start ChangeLevelCutscene", "[cutscene] end ChangeLevelCutscene", "[room] b-00" }, Story(host));
            // Two squares: 4 blocks landed at 10 each, then 100 * 2 * 2 for each double clear.
            Assert.Subset(Dump(host).ToHashSet(), new[] { "BelveRelSaveData.CelestrisTotalPoints = 880", "BelveRelSaveData.CelestrisTotalLines = 4",
                "BelveRelSaveData.CelestrisTotalLines2 = 2", "BelveRelSession.CelestrisTotalLines = 4" }.Select(s => "[dump] " + s).ToHashSet());
        }

        [Fact]
        public void DashesShiftDropAndTurnAFigure()
        {
            // A 6x9 grid; the square spawns in columns 2-3 and falls a row a second.
            string map = Grid.Replace("x='144'", "x='112'").Replace("'32'", "'96'") + "/>" + Squares.Replace("0.05", "1");
            // Each case gets its own host, so every dash meets the square at the same spawn and
            // fall time.
            using (var host = Start(map))
            {
                // After 10 frames the player is placed beside the falling square and dashes right
                // into it. The landed figure's removal line records where the shift left it.
                host.Run("10\n1 at=134,40\n1 right dash\n600");
                Assert.Contains("[removed] TetrisFigure (136,112)", host.Lines);
            }
            using (var host = Start(map))
            {
                // After 125 frames the square has fallen partway, and a down dash from above sends
                // it down. The session's points are then exactly 100.
                host.Run("125\n1 at=160,36\n1 down dash\n100");
                Assert.Contains("[removed] TetrisFigure (120,112)", host.Lines);
                Assert.Contains("[dump] BelveRelSession.CelestrisCurrentPoints = 100", Dump(host));
            }
            // An upward dash turns the T a quarter about its frame centre, from pointing left to pointing down.
            using (var host = Start(map.Replace("'SquaresOnly'", "'Normal' firstFigures='T'")))
            {
                host.Run("10\n1 at=164,70\n1 up dash\n10");
                // Block positions are compared as sorted text, so the order in which All finds the
                // blocks does not matter.
                Assert.Equal(new[] { "144,24", "160,24", "160,40", "176,24" }, All(host, "TetrisBlockFigure").Select(b => $"{b.X},{b.Y}").OrderBy(p => p));
            }
            // A five-long bar upright against the right wall turns by moving in by its whole overflow, two cells.
            using (var host = Start(map.Replace("x='160'", "x='200'").Replace("'SquaresOnly'", "'Normal' firstFigures='PI'")))
            {
                host.Run("10\n1 at=200,88\n1 up dash\n10");
                // After the turn the five cells span x 128-192, so the bar ends at the grid's
                // right edge: 112 + 96 = 208 = 192 + 16.
                Assert.Equal(new[] { "128,24", "144,24", "160,24", "176,24", "192,24" }, All(host, "TetrisBlockFigure").Select(b => $"{b.X},{b.Y}").OrderBy(p => p));
            }
        }

        [Fact]
        public void ABlockedSpawnATimeLimitAndTheCarActionEndInGameOver()
        {
            // Upright bars in one column: the third has no room left. In the final battle's phase 1 (six columns) its
            // broken blocks count toward no goal, so the game over comes alone.
            foreach (string grid in new[] { Grid + "/>", Grid.Replace("x='144'", "x='112'").Replace("'32'", "'96'") + "gameType='FinalBattle' goalEvent='SpecialCutscene_FinalBattle' goal='1'/>" })
                using (var host = Start(grid + Squares.Replace("/>", " firstFigures='I,I,I'/>")))
                {
                    // With nine rows, the two upright bars that land take eight rows, leaving one
                    // row where the third needs four. This rests on the comment above that the
                    // third bar has no room, which only holds if a bar is four cells long.
                    host.Run("200");
                    // A lower bound of 1 fails if the game-over tile was never added (index -1),
                    // and the upper bound puts it before the death.
                    Assert.InRange(host.Lines.IndexOf("[added] GameoverTile (0,0)"), 1, host.Lines.IndexOf(Died));
                    Assert.DoesNotContain("[cutscene] start CS_Celestris_FinalBattlePhase2", host.Lines);
                }
            using (var host = Start(Grid + "timeLimit='1'/>"))
            {
                // No generator is placed here, so only the one-second limit can end the game, and
                // it does so within 120 frames.
                host.Run("120");
                Assert.Contains(Died, host.Lines);
            }
            using (var host = Start(Grid + "timeLimit='0.5' gameoverAction='CarGameoverYeah'/>"))
            {
                host.Run("300");
                // gameoverAction picks the car game-over entity in place of the usual tile, and it
                // is still added before the death.
                Assert.InRange(host.Lines.IndexOf("[added] CarGameoverEntity (0,0)"), 1, host.Lines.IndexOf(Died));
            }
        }

        [Fact]
        public void AChaserRemovedBeforeSheFollowsGivesTheGameBack()
        {
            // The player stands in the spawn trigger, then is put outside it before moving, so the chaser never follows.
            using (var host = Start(Grid + "goal='100'/>" + Squares, E("BadelineChaserSpawnTrigger", "x='0' y='100' width='30' height='84'")))
            {
                // On frame 6 the player is moved out of the 30-px-wide trigger, before the chaser
                // starts following.
                host.Run("5\n1 at=100,160\n300");
                Assert.Contains("[removed] BadelineChaserAngwy (16,184)", host.Lines);
                // Seven figures are removed within 300 frames, so the game ran on after the chaser
                // was gone.
                Assert.Equal(7, host.Lines.Count(l => l.StartsWith("[removed] TetrisFigure")));
            }
            // So does the boss, spawned and removed at the terminal while the player stands at it.
            using (var host = Start(Grid + "goal='100'/>" + Squares + E("UbuntuTerminal", "x='40' y='160' windowWidth='900' windowHeight='600'")))
            {
                // The player walks right to the terminal at x 40 and talks to open it. In each
                // typed command, the "\\n" at the end reaches HostInput.Type as a backslash and n,
                // which it turns into '\r' (Enter). The boss is spawned at (250,100), then
                // removed, and esc closes the window.
                host.Run("20 right\n10\n1 talk\n60\n1 type=spawn badelineboss -x 250 -y 100\\n\n5\n1 type=remove badelineboss\\n\n2 esc\n300");
                Assert.Contains("[removed] BadelineChaserBoss (250,100)", host.Lines);
                // More than two removed figures show the game resumed once the boss left.
                Assert.True(host.Lines.Count(l => l.StartsWith("[removed] TetrisFigure")) > 2);
            }
        }

        [Fact]
        public void TheDisplaysShowTheLiveValuesAndTheNextFigure()
        {
            // This is a Points game with a goal of 1000, whose first figure is an upright bar.
            // Three labels read points, goal and speed, and panels and visualizers are placed
            // beside them.
            using (var host = Start(Grid + "gameType='Points' goal='1000'/>" + Squares.Replace("/>", " firstFigures='I'/>") +
                E("CelestrisNextFigures", "x='240' y='24' countFigures='2' direction='Down'") + E("CelestrisParamLabel", "x='240' y='100' tag='Points'") +
                E("CelestrisParamLabel", "x='240' y='120' tag='Goal'") + E("CelestrisParamLabel", "x='240' y='140' tag='Speed'") +
                E("CelestrisMatrixPanel", "x='16' y='16' width='64' height='32' tag='Points' text='PTS' rowType='twoRows'") +
                E("CelestrisFieldVisualizer", "x='16' y='80' width='48' height='72' pix='4'") + E("CelestrisCautionVisualizer", "x='0' y='0'")))
            {
                host.Run("60");
                // All returns four CelestrisParamLabel entities here against three placed in the
                // map, in the order the two asserts below check.
                var labels = All(host, "CelestrisParamLabel").ToList();
                // The bar lands (40), the square lands on it (40) and clears two rows (400).
                Assert.Equal(new[] { "480", "480 / 1000", "300.0", "" }, labels.Select(l => (string)Get(l, "text")));
                Assert.Equal(new[] { "Points", "Score points", "Speed", "Next" }, labels.Select(l => (string)Get(l, "label")));
            }
            // An Up queue of a square, an upright bar and a square (once the first square falls): each piece stands one
            // cell above the one before it.
            using (var host = Start(Grid + "/>" + Squares.Replace("/>", " firstFigures='O,O,I,O'/>") + E("CelestrisNextFigures", "x='240' y='100' countFigures='3' direction='Up'")))
            {
                host.Run("1");
                // Each Y is the tile grid's top plus 8 px for each empty top row of its figure,
                // which gives the piece's visible top. With 8-px cells the bar is 32 px tall and
                // stands 8 px above the square (0 - 8 - 32 = -40). The next square, 16 px tall,
                // gives -40 - 8 - 16 = -64.
                Assert.Equal(new[] { 0f, -40f, -64f }, ((object[])Get(Find(host, "CelestrisNextFigures"), "stack_figures"))
                    .Select(c => ((TileGrid)Get(c, "tilegrid")).Position.Y + 8 * (int)Get(c, "top")));
            }
            // An Alphabet spin spells a title that begins with A, the first glyph of its set.
            using (var host = Start(Grid + "/>" + E("CelestrisMatrixPanel", "x='16' y='16' width='64' height='32' text='ARCADE'")))
            {
                host.Run("150");
                // All six letters of ARCADE stand within 150 frames.
                Assert.Equal(6, Get(Find(host, "CelestrisMatrixPanel"), "count_letters"));
            }
            // A Random spin shows six glyphs, a step each 4 frames, for every letter: two letters stand after 60 frames.
            using (var host = Start(Grid + "/>" + E("CelestrisMatrixPanel", "x='16' y='16' width='64' height='32' text='ARCADE' spinType='Random'")))
            {
                host.Run("60");
                Assert.Equal(2, Get(Find(host, "CelestrisMatrixPanel"), "count_letters"));
            }
        }

        [Fact]
        public void GoalTypesFinishWithTheirEventOnTheBerryOrPortalSignal()
        {
            string extra = Squares + "<entity name='strawberry' id='6' x='60' y='100'/>" +
                E("CelestrisMatrixPanel", "x='16' y='16' width='64' height='32' tag='Goal' text='GOAL' signalsGet='sig1'");
            foreach (var (grid, seen) in new[] {
                ("gameType='FillBlocks' goal='4' goalEvent='Collect berry'", "[audio] event:/game/general/strawberry_get"),
                ("gameType='Points' goal='40' goalEvent='SendPortalSignal' nextLevelID='sig1'", "[log] Verbose PortalController: signal \"sig1\" (on) reached 1") })
            {
                // FillBlocks with a goal of 4 is met by the first square's four blocks. Points
                // with a goal of 40 is met by those four blocks at 10 each.
                using var host = Start(Grid + grid + "/>" + extra);
                host.Run("20");
                // Nothing is seen after 20 frames, so the event comes from reaching the goal and
                // not from the room loading.
                Assert.DoesNotContain(seen, host.Lines);
                host.Run("100");
                Assert.Contains(seen, host.Lines);
            }
        }

        [Fact]
        public void ABreakingDashBreaksTheMarkedFixedBlockWhichFinishesTheGoal()
        {
            using var host = Start(Grid + "nextLevelID='b-00' gameType='DestroyBlocks' goal='1'/>" +
                E("TetrisBlockFixed", "x='144' y='152' width='16' height='16' separative='false' color='Red' requiredDestroy='true'") +
                E("TetrisBlockDream", "x='160' y='152' width='16' height='16'") + E("DashRefillBlockDestroy", "x='120' y='150'"));
            // The player is placed at (130,168), left of the red block at x 144 and beside the
            // refill at x 120, then dashes right into the block.
            host.Run("2\n1 at=130,168\n5\n1 right dash\n20");
            Assert.Contains("[added] DreamBlock (160,152)", host.Lines);
            // In order: the refill is touched, the block breaks and is removed, then the level
            // changes. A single break therefore meets the DestroyBlocks goal of 1.
            Assert.Equal(new[] { "[audio] event:/game/general/diamond_touch", "[audio] event:/game/general/wall_break_dirt", "[removed] TetrisBlockFixed (144,152)",
                "[cutscene] start ChangeLevelCutscene" }, host.Lines.Where(l => l.StartsWith("[audio]") || l.StartsWith("[cutscene]") || l.StartsWith("[removed] Tetris")).Take(4));
            // The break counts as a block destroyed with the refill's dash.
            Assert.Contains("[dump] BelveRelSaveData.CelestrisTotalBlocksDestroyedRefill = 1", Dump(host));
        }

        [Fact]
        public void AFixedBlockKeepsItsCellWhileItHasLivesAndFreesItOnceDestroyed()
        {
            // The left bottom cell: a breaking dash takes the block's one life, so the square lands on it and not in its cell,
            // while a separative block broken by the nail lets the square land on the floor.
            foreach (var (block, script, floor) in new[] { ("lifes='1' separative='false'", "1 at=130,168\n5\n1 right dash\n200", false), ("", "1 at=136,168\n5\n1 SwingButton\n200", true) })
            {
                // periodFall 0.2 slows the square so the dash or nail acts on the fixed block
                // before the square lands.
                using var host = Start(Grid + "/>" + E("TetrisBlockFixed", $"x='144' y='152' width='16' height='16' {block}") + E("DashRefillBlockDestroy", "x='120' y='150'") + Squares.Replace("0.05", "0.2"));
                host.Run("2\n" + script);
                // The check looks for a removed figure block in the fixed block's cell (144,152).
                // Such a block is there only when the square reached the floor.
                Assert.Equal(floor, host.Lines.Contains("[removed] TetrisBlockFigure (144,152)"));
            }
        }

        [Fact]
        public void LineCountsSpeedUpTheFallAndRevealTheBerryWhileInflationDebtEndsTheGame()
        {
            // The difficulty entity sets the speed to 30 once 2 lines are cleared. The berry is
            // tied to a two-line Multiline condition that reveals it and records the TwoLines save
            // flag.
            using (var host = Start(Grid + "goal='100'/>" + Squares + E("CelestrisDifficultyIncreaseEntity", "x='0' y='0' line0='2' speed0='30'") +
                E("CelestrisParamLabel", "x='240' y='140' tag='Speed'") + "<entity name='strawberry' id='6' x='60' y='100'/>" +
                E("CelestrisAdditionalCondition", "x='0' y='0' goalType='Multiline' goal='2' action='Reveal berry' savedataFlag='TwoLines'")))
            {
                host.Run("20");
                Entity berry = All(host, "Strawberry").Single();
                // The berry is hidden while the condition is unmet.
                Assert.False(berry.Visible);
                host.Run("100");
                // Once revealed, the berry is visible and collectable and has kept its map y of
                // 100.
                Assert.True(berry.Visible && berry.Collidable && berry.Y == 100);
                Assert.Equal("30.0", Get(All(host, "CelestrisParamLabel").Single(), "text"));
                Assert.Contains("[dump] BelveRelSaveData.CelestrisCompletionFlags = [TwoLines]", Dump(host));
            }
            // A timed generator's spawn period shrinks by its step down to its minimum, 1.2 to 1.0, and no further.
            using (var host = Start(Grid + "goal='100'/>" + Squares.Replace("/>", " generateType='OnTimer' periodCreate='1.2' periodCreateDel='0.5' periodCreateMin='1'/>")))
            {
                host.Run("150");
                // The period steps from 1.2 by 0.5, which would give 0.7, below periodCreateMin 1.
                // It therefore stops at 1 and does not fall further over 150 frames.
                Assert.Equal(1f, Get(Find(host, "CelestrisFigureGenerator"), "period_create"));
            }
            using (var host = Start(Grid + "gameType='Points' goal='1000'/>" + E("CelestrisInflationEntity", "x='200' y='40' gameStartPoints='20'")))
            {
                host.Run("200");
                // No generator is placed, so points can only drop from the 20 start. The first
                // three matching lines must be, in order: a floaty word near the inflation entity,
                // the debt game over, and the death.
                Assert.Equal(new[] { "[added] FloatyWordsEntity (194,40)", "[added] DebtGameoverEntity (0,0)", Died },
                    host.Lines.Where(l => l.StartsWith("[added] Floaty") || l.Contains("Debt") || l.StartsWith("[death]")).Take(3));
            }
        }

        [Fact]
        public void TheTallyScenesPayExactlyTheStartPointsAndASkippedD23PaysThemToo()
        {
            // Steps of 25 and of 20; a retry, with the scene's flag set, skips D23.
            foreach (var (name, points, script) in new[] { ("D23", 60, Confirms), ("D23", 60, "1 flag=CS_Celestris_D23\n5"), ("C04", 50, Confirms) })
            {
                // pointsDecreasePerSecond 0 holds the points still, so only the tally scene can
                // change them.
                using var host = Start(Grid + "/>" + E("CelestrisInflationEntity", $"x='200' y='40' gameStartPoints='{points}' pointsDecreasePerSecond='0'"), Trigger("CS_Celestris_" + name));
                // In the second case, the flag set on the first frame makes D23 count as already
                // seen, and five frames follow in place of the long Confirms run.
                host.Run(script);
                // Whether played or skipped, the session must end with exactly gameStartPoints,
                // neither short of it nor past it.
                Assert.Contains($"[dump] BelveRelSession.CelestrisCurrentPoints = {points}", Dump(host));
            }
        }

        [Fact]
        public void TheBatteryDoorFillsWithTheGoalAndBurstsWhileSeekersAndTheBreakSoundFollowTheMap()
        {
            // The battery door opens on a goal of 2 lines, and one square clears both. A seeker
            // spawn point, a blinking decal and a break sound level of 5 share the room.
            using var host = Start(Grid + "goal='2' goalEvent='BatteryDoorOpen'/>" + Squares + E("BatteryDoor", "x='280' y='120' width='16' height='48'") +
                E("SeekerSpawnPoint", "x='60' y='60' countSeekers='1' playerDX='100' playerDY='-60'") +
                E("BlinkingDecal", "x='10' y='10' texture='decals/x' duration='0.5' enabled='true'") + E("FuckingBreakSoundController", "x='0' y='0' soundLevel='5'"));
            host.Run("400");
            Assert.Equal(9, host.Lines.Count(l => l == "[audio] event:/mitaro/battery_sound"));
            // The seeker's x, 116, equals the player's spawn x 16 plus playerDX 100.
            Assert.Subset(host.Lines.ToHashSet(), new HashSet<string> { "[removed] BatteryDoor (280,120)", "[added] BatteryDoorParticles (284,124)",
                "[added] Seeker (116,102.5)", "[audio] event:/mitaro/wall_break_dirt05" });
            // With the break sound controller present, broken rows play the mitaro sound and the
            // game's stock wall_break_dirt never plays.
            Assert.DoesNotContain("[audio] event:/game/general/wall_break_dirt", host.Lines);
        }

        [Fact]
        public void HubTeleportersChangeRoomsAndTheHallOfFameListsTheSavedRecords()
        {
            // The host is built without Start, so the save data can be seeded before any room
            // loads.
            using var host = new Host();
            // SaveData is read by reflection from the runner's module. Its CelestrisLevelPoints
            // map, keyed by room name, gets 500 for a-00.
            object save = host.Runner.Module.GetType().GetProperty("SaveData").GetValue(host.Runner.Module);
            ((Dictionary<string, int>)save.GetType().GetProperty("CelestrisLevelPoints").GetValue(save))["a-00"] = 500;
            host.Start(Host.Room("b-00", E("TeleportTalker", "x='20' y='160' roomID='a-00' showWindow='true' windowText='W' windowWidth='300'") +
                E("HallOfFameBird", "x='200' y='160' massRooms='a-00,a-01'")) + Host.Room("a-00", E("TeleportQuick", "x='0' y='0' roomID='b-00'"), x: 400));
            // Cast walks the two-dimensional mass_rows row by row, giving a room label then its
            // points. a-00 shows the seeded 500, and a-01, which has no record, shows "-".
            Assert.Equal(new[] { "[CC_EVIDENCE02_CELESTRIS_ROOM_A00]", "500", "[CC_EVIDENCE02_CELESTRIS_ROOM_A01]", "-" },
                ((string[,])Get(All(host, "HallOfFameUI").Single(), "mass_rows")).Cast<string>());
            // Talking at the TeleportTalker goes to a-00, where 30 frames of talk use the
            // TeleportQuick back to b-00. Each move plays ChangeLevelCutscene.
            host.Run("10\n1 talk\n300\n30 talk\n300");
            Assert.Equal(new[] { "[room] b-00", "[cutscene] start ChangeLevelCutscene", "[cutscene] end ChangeLevelCutscene", "[room] a-00",
                "[cutscene] start ChangeLevelCutscene", "[cutscene] end ChangeLevelCutscene", "[room] b-00" }, Story(host));
        }

        [Fact]
        public void FishHeavenScoresPufferExplosionsAndItsGoalBringsTheKeyAndTheRecords()
        {
            // A room as tall as the area the puffers are spread over (640 px); the EXIT teleporter is switched off meanwhile.
            using var host = new Host().Start("<level name='a-00' x='0' y='0' width='320' height='648'><solids>" +
                string.Concat(Enumerable.Repeat(new string('0', 40) + "\n", 79)) + new string('1', 40) + "\n" + new string('1', 40) + "</solids><entities><entity name='player' id='0' x='16' y='632'/>" +
                E("FishHeavenTalker", "x='20' y='624' fishes='12' goal='1'") + E("TeleportTalker", "x='100' y='624' roomID='b-00'") + "<entity name='key' id='1449' x='200' y='40'/></entities><triggers/></level>");
            // Talking to the talker and confirming twice starts the game.
            host.Run("5\n1 talk\n10\n1 confirm\n60\n1 confirm\n30");
            // Twelve puffers, one for each of the talker's fishes.
            Assert.Equal(12, All(host, "Puffer").Count());
            Assert.Contains("[audio] event:/celestris/music/TrueLoveFast", host.Lines);
            // The chosen puffer sits inside the room, clear of the side walls and above the floor,
            // so the player can be placed on it.
            Entity puffer = All(host, "Puffer").First(p => p.Y < 600 && p.X > 40 && p.X < 300);
            // Placing the player 4 px below the puffer's position makes the player touch it. The
            // explosion scores the goal of 1, which detaches the key.
            host.Run($"1 at={(int)puffer.X},{(int)puffer.Y + 4}\n2");
            Assert.Contains("[audio] event:/new_content/game/10_farewell/strawberry_gold_detach", host.Lines);
            // The key no longer stands at its map x of 200.
            Assert.NotEqual(200, All(host, "Key").Single().X);
            // Talking again sends every puffer out of the room and explodes it there, for no points.
            host.Run("1 at=20,632\n5\n1 talk\n60");
            Assert.All(All(host, "Puffer"), p => Assert.True(p.X < 0 || p.X > 320));
            host.Run("300");
            // After 300 more frames every puffer sent out has exploded and is gone.
            Assert.Empty(All(host, "Puffer"));
            // The goal recorded a moonberry record of 1 and the FishHeaven completion flag.
            Assert.Subset(Dump(host).ToHashSet(), new HashSet<string> { "[dump] BelveRelSaveData.CelestrisMoonberryRecord = 1",
                "[dump] BelveRelSaveData.CelestrisCompletionFlags = [CC_Celestris_FishHeaven]" });
        }

        [Fact]
        public void TheIntroScenesHandOutTheTutorialFiguresAndItsGoalEndsWithTheLastLine()
        {
            // The generator runs the Intro1 sequence, and the goal of 8 lines ends with the
            // intro's last-line scene into b-00. The second trigger has checkOnStay, so it can
            // fire while the player is still inside it after the first scene.
            using var host = Start(Grid + "nextLevelID='b-00' goal='8' goalEvent='SpecialCutscene_Intro01'/>" + Squares.Replace("/>", " generateType='Intro1'/>"),
                Trigger("CS_Celestris_Intro1") + Trigger("CS_Celestris_Intro1_Part2", "checkOnStay='true'"));
            // The 1050 frames of Confirms carry both scenes, the play between them and the goal
            // scene through to b-00.
            host.Run(Confirms);
            const string D = "[textbox] CC_EVIDENCE02_CELESTRIS_DIALOGUE_INTRO_", C = "[cutscene] ";
            Assert.Equal(new[] { "[room] a-00", C + "start CS_Celestris_Intro1_Part1", D + "PART1A", D + "PART1B", D + "PART1C", D + "PART1D",
                C + "end CS_Celestris_Intro1_Part1", C + "start CS_Celestris_Intro1_Part2", D + "PART2A", C + "end CS_Celestris_Intro1_Part2",
                C + "start ChangeLevelCutscene", D + "PART3A", C + "end ChangeLevelCutscene", "[room] b-00" }, Story(host));
            // One figure from each scene, two from the generator between them.
            Assert.Equal(4, host.Lines.Count(l => l == "[added] TetrisFigure (0,0)"));
        }

        [Fact]
        public void TriggeredScenesAndTheA12GoalScenePlayTheirDialogue()
        {
            foreach (string name in new[] { "A08", "B00", "D22" })
            {
                using var host = Start(Grid + "/>", Trigger("CS_Celestris_" + name));
                host.Run(Confirms);
                var story = Story(host);
                // story[0] is the room line, story[1] and story[3] frame the scene, and story[2]
                // is its one textbox.
                Assert.Equal(new[] { "[cutscene] start CS_Celestris_" + name, "[cutscene] end CS_Celestris_" + name }, new[] { story[1], story[3] });
                // That textbox's dialogue key ends with the scene's name.
                Assert.EndsWith(name, story[2]);
            }
            // A goal of 2 is met by the first square's double clear, which plays the A12 finish
            // scene before the move to b-00.
            using (var host = Start(Grid + "nextLevelID='b-00' goal='2' goalEvent='SpecialCutscene_A12'/>" + Squares))
            {
                host.Run(Confirms);
                Assert.Equal(new[] { "[room] a-00", "[cutscene] start CS_Celestris_A12_Finish", "[textbox] CC_EVIDENCE02_CELESTRIS_DIALOGUE_A12_FINISH",
                    "[cutscene] end CS_Celestris_A12_Finish", "[room] b-00" }, Story(host));
            }
        }

        [Fact]
        public void AMoonberryFinishSkippedAtOnceStillCarriesTheMoonBerryIntoTheNextRoom()
        {
            // The next room is b-00d, not b-00. The berry in a-00 is a moon berry.
            using var host = new Host().Start(Host.Room("a-00", Grid + "goal='10' gameType='Points' goalEvent='SpecialCutscene_MoonberryBattle'/>" + Squares +
                "<entity name='strawberry' id='6' x='60' y='100' moon='true'/>") + Host.Room("b-00d", x: 320));
            // Pausing right after the goal, at frame 30, skips the finish scene at once.
            host.Run("30\n1 pause\n60");
            Assert.Contains("[cutscene] end CS_Celestris_D99_Finish (skipped)", host.Lines);
            // The session still holds the one berry after the move.
            Assert.Single(host.Runner.Level.Session.Strawberries);
        }

        [Fact]
        public void AOneColumnEndlessGridKeepsItsPointsOutOfTheTotalsAndASkippedTutorialClearsItsArrowsAndShowsItsPanel()
        {
            // A single 16-px column runs an Endless game with 20 start points.
            using (var host = Start(Grid.Replace("'32'", "'16'") + "gameType='Endless'/>" + E("CelestrisInflationEntity", "x='200' y='40' gameStartPoints='20'")))
            {
                host.Run("5");
                // The session holds the 20 points while the saved total stays 0, so Endless points
                // stay out of the totals.
                Assert.Subset(Dump(host).ToHashSet(), new HashSet<string> { "[dump] BelveRelSession.CelestrisCurrentPoints = 20", "[dump] BelveRelSaveData.CelestrisTotalPoints = 0" });
            }
            using (var host = Start(Grid + "/>" + Squares + E("CelestrisNextFigures", "x='240' y='24'"), Trigger("CS_Celestris_A05")))
            {
                // Two confirms move the A05 scene to where it sets the bottom arrows flag.
                host.Run("60\n1 confirm\n60\n1 confirm\n60");
                Assert.Equal("[flag] set CS_Fusion_Intro2_ArrowsBottom", host.Lines.Last(l => l.StartsWith("[flag]")));
                // A panel still hidden when the scene is skipped before its reveal is shown at the end.
                Entity panel = Find(host, "CelestrisNextFigures");
                // The panel is hidden by hand to stand for one not yet revealed when the scene is
                // skipped.
                panel.Visible = false;
                host.Run("1 pause\n60");
                // The skip clears the arrows flag it had set.
                Assert.Equal("[flag] cleared CS_Fusion_Intro2_ArrowsBottom", host.Lines.Last(l => l.StartsWith("[flag]")));
                Assert.Contains("[cutscene] end CS_Celestris_A05 (skipped)", host.Lines);
                Assert.True(panel.Visible);
            }
            // Skipped while the camera is held up on the arrows, it leaves the camera free.
            using (var host = Start(Grid + "/>" + Squares + E("CelestrisNextFigures", "x='240' y='24'"), Trigger("CS_Celestris_A05")))
            {
                // A third confirm and 120 frames bring the scene to the top arrows, where it holds
                // the camera up.
                host.Run("60\n1 confirm\n60\n1 confirm\n60\n1 confirm\n120");
                Assert.Equal("[flag] set CS_Fusion_Intro2_ArrowsTop", host.Lines.Last(l => l.StartsWith("[flag]")));
                host.Run("1 pause\n60");
                // After the skip the camera lock mode is None.
                Assert.Equal(Celeste.Level.CameraLockModes.None, host.Runner.Level.CameraLockMode);
            }
        }
    }
}
