/*
 * Drives the mod's puzzle and extra entities through Host, which writes a one-room map from
 * Host.Room XML, runs input scripts frame by frame and keeps the log lines the run printed. Each
 * test builds its own room with E, advances it with Host.Run and asserts between runs, so the
 * order and length of the runs is part of each scenario. Outcomes are read two ways: private
 * fields through Probe.Get, and exact log lines such as "[added]", "[death]" or "[audio]". Static
 * state, such as the current music and the extra player's dash-hook flag, outlives a Host, so
 * tests that depend on it reset it or check that it returns to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Monocle;
using Xunit;
using V = Microsoft.Xna.Framework.Vector2;

using static BelveRel.Tests.Probe;

namespace BelveRel.Tests
{
    /// <summary>Puzzles and extras: Game of Life, Langton's ant, the dance battle, extra players, Bad Apple, small entities.</summary>
    public class ExtrasTests
    {
        /// <summary>
        /// Single quotes in attrs become double quotes, so attributes can be written inside a C#
        /// string without escaping: "type='medium'" becomes type="medium".
        /// </summary>
        private static string E(string name, int id, int x, int y, string attrs = "") =>
            $"<entity name=\"{name}\" id=\"{id}\" x=\"{x}\" y=\"{y}\" {attrs.Replace('\'', '"')}/>";
        /// <summary>
        /// Matches on the simple type name only, so any entity type named that way is counted,
        /// whatever its namespace.
        /// </summary>
        private static int Count(Host host, string type) => host.Runner.Level.Entities.Count(e => e.GetType().Name == type);
        /// <summary>
        /// The cast returns the entity's own array, not a copy, so writes through it change the
        /// running field and later reads see its updates. Cells are indexed [column, row].
        /// </summary>
        private static bool[,] Field(Entity gol) => (bool[,])Get(gol, "field");
        /// <summary>
        /// Cast flattens the two-dimensional array so that every cell is counted once.
        /// </summary>
        private static int Live(Entity gol) => Field(gol).Cast<bool>().Count(b => b);
        private static bool Stopped(Entity gol) => (bool)Get(gol, "is_stopped");

        [Fact]
        public void GameOfLifeStepsAndACarriedBombClearsCellsAndFreezesTheField()
        {
            // With 5-pixel cells the 20x11 field covers x 80 to 180 and y 100 to 155. The bomb
            // rests on the floor, which starts at y 168 in Host.Room.
            using var host = new Host().Start(Host.Room("a-00",
                E("BelveRel/GameOfLife", 1, 80, 100, "sizeW='20' sizeH='11' cell='5' period='0.5' damagePlayer='true'") +
                E("BelveRel/GameOfLifeBomb", 2, 40, 168, "type='medium'")));
            var gol = Find(host, "GameOfLife");
            host.Run("1");
            // The clone is needed because Field returns the live array; without it, before would
            // change with the field and the comparison could never differ.
            var before = (bool[,])Field(gol).Clone();
            // The 32 frames cover at least one 0.5-second period, so the field must have stepped.
            host.Run("32");
            Assert.NotEqual(before.Cast<bool>(), Field(gol).Cast<bool>());
            // The player picks the bomb up and carries it over the field, above the lethal cells.
            host.Run("1 at=30,168\n10 grab right");
            var bomb = Find(host, "GameOfLifeBomb");
            int i = 0;
            while (!(bool)Get(bomb, "is_exploded") && i++ < 100) host.Run("1 grab right");
            Assert.True(Stopped(gol));
            // Probe.Get tries a field first and then a property, so this name resolves either way.
            var cleared = (List<Microsoft.Xna.Framework.Point>)Get(bomb, "GetListCoords");
            Assert.InRange(cleared.Count, 1, 9);
            // Each cell the bomb reports must now be dead in the live field.
            Assert.All(cleared, p => Assert.False(Field(gol)[p.X, p.Y]));
            host.Run("40");
            // A null Scene means the bomb has been removed from the level.
            Assert.Null(bomb.Scene);
            Assert.False(Stopped(gol));
            // The field has damagePlayer set, so this checks that carrying the bomb above it did
            // not kill the player.
            Assert.DoesNotContain(host.Lines, l => l.StartsWith("[death]"));
        }

        [Fact]
        public void BombsClearTheirPatternAcrossTheEdgesAndTheFieldWaitsForTheLastOne()
        {
            // A period of 100 keeps the field from stepping on its own during the test, so every
            // cleared cell comes from a bomb. The bombs start above the field's top edge at y 100.
            using var host = new Host().Start(Host.Room("a-00",
                E("BelveRel/GameOfLife", 1, 80, 100, "sizeW='20' sizeH='11' cell='5' period='100'") +
                E("BelveRel/GameOfLifeBomb", 2, 92, 80, "type='small'") + E("BelveRel/GameOfLifeBomb", 3, 132, 80, "type='medium'") +
                E("BelveRel/GameOfLifeBomb", 4, 172, 70, "type='big'")));
            var gol = Find(host, "GameOfLife");
            var field = Field(gol);
            // Writing through the live array fills every cell, which makes each cleared cell
            // visible.
            for (int x = 0; x < 20; x++) for (int y = 0; y < 11; y++) field[x, y] = true;
            var bombs = host.Runner.Level.Entities.Where(e => e.GetType().Name == "GameOfLifeBomb").ToList();
            host.Run("30");
            // Each bomb hit the top row; its pattern wraps to the bottom rows.
            Assert.Equal(new[] { 5, 9, 13 }, bombs.Select(b => ((System.Collections.IList)Get(b, "list_coords_explode")).Count));
            // The big bomb at x 172 hits column (172 - 80) / 5 = 18. Row 9 is next to the bottom
            // of the 11 rows, so it was reached by wrapping upward past row 0.
            Assert.False(field[18, 9]);
            Assert.True(Stopped(gol));
            host.Run("32");
            // After 32 more frames two bombs have gone, and one remains in the scene.
            Assert.Equal(1, bombs.Count(b => b.Scene != null));
            // The field stays frozen while that one bomb is still in the scene.
            Assert.True(Stopped(gol));
            host.Run("10");
            Assert.False(Stopped(gol));
        }

        [Fact]
        public void GameOfLifeWaitsForItsSignalKillsOnLiveCellsRestartsAndTakesGlidersAndBombs()
        {
            // signalsGet makes the field wait for "go", which the trigger spanning x 40 to 56
            // sends as the player walks through it. The button's command restarts the field.
            using var host = new Host().Start(Host.Room("a-00",
                E("BelveRel/GameOfLife", 1, 80, 60, "sizeW='20' sizeH='12' cell='5' period='100' damagePlayer='true' signalsGet='go'") +
                E("Portal/PushButtonSpecial", 2, 30, 168, "command='GameOFLife_Restart'") +
                E("BelveRel/GameOfLifeGliderGenerator", 3, 100, 80, "period='0.5'") +
                E("BelveRel/GameOfLifeBombGenerator", 4, 150, 40, "typeBomb='big'"),
                E("Portal/SignalSendTrigger", 9, 40, 0, "width='16' height='184' signalSend='go'")));
            var gol = Find(host, "GameOfLife");
            // The field is expected to hold one PlayerCollider per live cell.
            int Colliders() => gol.Components.Count(c => c is Celeste.PlayerCollider);
            host.Run("1");
            // Before the signal arrives, the field is still frozen.
            Assert.True(Stopped(gol));
            // The player walks right, presses the button by talking, and the field then has 120
            // frames to restart.
            host.Run("10 right\n1 talk\n120");
            Assert.False(Stopped(gol));
            // After the restart only live cells kill.
            Assert.Equal(Live(gol), Colliders());
            host.Run("30 right");
            Assert.Contains("[log] Verbose PortalController: signal \"go\" (on) reached 1", host.Lines);
            // The generator's bomb fell onto a live cell, exploded and was replaced by a new one.
            Assert.True(host.Lines.Count(l => l == "[added] GameOfLifeBomb (150,40)") >= 2);
            // The glider's cells are killed; the generator's next glider brings them back.
            var field = Field(gol);
            // Relative offsets of the five cells of a glider, centred on cell (4,4).
            var glider = new[] { (0, -1), (1, 0), (-1, 1), (0, 1), (1, 1) };
            // RemoveCell is a private instance method taking (column, row), so it is called
            // through reflection with NonPublic flags.
            foreach (var (dx, dy) in glider) gol.GetType().GetMethod("RemoveCell", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(gol, new object[] { 4 + dx, 4 + dy });
            // 31 frames give the generator's 0.5-second period time to place its next glider.
            host.Run("31");
            foreach (var (dx, dy) in glider) Assert.True(field[4 + dx, 4 + dy]);
            // Scans the 20x12 grid in row-major order, with n % 20 as the column and n / 20 as the
            // row, and takes the first live cell. First throws if no cell is live.
            var live = Enumerable.Range(0, 240).First(n => field[n % 20, n / 20]);
            // Turns the cell into a position: cell n = 25 is column 5, row 1, which gives (80 + 25
            // + 2, 60 + 5 + 7) = (107, 72). The offsets move the player onto that 5-pixel cell.
            host.Run($"1 at={80 + live % 20 * 5 + 2},{60 + live / 20 * 5 + 7}\n2");
            Assert.Contains(host.Lines, l => l.StartsWith("[death] Player"));
        }

        [Fact]
        public void LangtonAntWalksAndItsBlocksChangeItsRules()
        {
            // The blocks stand on the floor (y 144 plus a height of 24 reaches 168), so dashes
            // from chosen spots hit one block each. Path "62" gives the ant two entries.
            using var host = new Host().Start(Host.Room("a-00",
                E("BelveRel/LangtonAnt", 1, 200, 20, "sizeW='20' sizeH='20' speed='2' path='62'") +
                E("BelveRel/LangtonDirectionBlock", 2, 48, 144, "width='16' height='24' colorIndex='1'") +
                E("BelveRel/LangtonLengthBlock", 3, 48, 104, "width='16' height='16'") +
                E("BelveRel/LangtonSpeedBlock", 4, 0, 128, "width='8' height='40' increase='true' listSpeeds='1,2,5,10'") +
                E("BelveRel/LangtonRandomizeBlock", 5, 100, 144, "width='16' height='24' minLength='4' maxLength='4'")));
            var ant = Find(host, "LangtonAnt");
            host.Run("30");
            Assert.Equal(14, (int)Get(ant, "count_steps"));
            // At least two cells have been changed by the ant's walk.
            Assert.True(((bool[,])Get(ant, "changed")).Cast<bool>().Count(b => b) > 1);
            // The right dash hits the direction block at x 48. Its colorIndex 1 steps entry 1 of
            // path 6,2 from 2 to 3.
            host.Run("1 right dash\n20");
            Assert.Equal(new[] { 6, 3 }, ((int[])Get(ant, "mass_del")).Take(2));
            // The up-right dash from (40,120) hits the length block at (48,104), raising the path
            // length from 2 to 3.
            host.Run("1 at=40,120\n1 up right dash\n20");
            Assert.Equal(3, (int)Get(ant, "count_colors"));
            // The left dash hits the increasing speed block at x 0. Speed 2 steps to the next
            // entry of the list 1,2,5,10, which is 5.
            host.Run("1 at=16,168\n1 left dash\n20");
            Assert.Equal(5, (int)Get(ant, "speed"));
            // The randomize block has a minimum and maximum length of 4, so the length is fixed at
            // 4. The step count is reset, which keeps it at 10 or below after 8 frames.
            host.Run("1 at=80,168\n1 right dash\n8");
            Assert.Equal(4, (int)Get(ant, "count_colors"));
            Assert.True((int)Get(ant, "count_steps") <= 10);
            // Each of the four block hits played the button sound once.
            Assert.Equal(4, host.Lines.Count(l => l == "[audio] event:/portal/Button Arm"));
        }

        [Fact]
        public void LangtonBlocksStepTheirValuesAndWrap()
        {
            // Path "62777" has length 5. The first speed list mixes ";" and "," as separators. The
            // block at x 312 has no list at all.
            using var host = new Host().Start(Host.Room("a-00",
                E("BelveRel/LangtonAnt", 1, 200, 20, "sizeW='20' sizeH='20' path='62777'") +
                E("BelveRel/LangtonDirectionBlock", 2, 48, 144, "width='16' height='24' colorIndex='3'") +
                E("BelveRel/LangtonDirectionBlock", 3, 100, 144, "width='16' height='24' colorIndex='0'") +
                E("BelveRel/LangtonLengthBlock", 4, 48, 104, "width='16' height='16'") +
                E("BelveRel/LangtonSpeedBlock", 5, 0, 128, "width='8' height='40' listSpeeds='5;10,30'") +
                E("BelveRel/LangtonSpeedBlock", 6, 312, 128, "width='8' height='40'")));
            var ant = Find(host, "LangtonAnt");
            // The direction wraps from 7 to 0; the length 5 becomes 0 and disables every direction block.
            host.Run("10\n1 right dash\n20\n1 at=40,120\n1 up right dash\n20");
            Assert.Equal(0, ((int[])Get(ant, "mass_del"))[3]);
            Assert.Equal(0, (int)Get(ant, "count_colors"));
            // Find returns the first direction block in the level.
            Assert.False((bool)Get(Find(host, "LangtonDirectionBlock"), "is_enabled"));
            // This dash hits the direction block at x 100 with colorIndex 0, but entry 0 stays 6
            // because the block is disabled.
            host.Run("1 at=80,168\n1 right dash\n20");
            Assert.Equal(6, ((int[])Get(ant, "mass_del"))[0]);
            // Only the two hits that took effect played the button sound; the disabled block's hit
            // did not.
            Assert.Equal(2, host.Lines.Count(l => l == "[audio] event:/portal/Button Arm"));
            // Decreasing from 20 (not in the list) goes to 10, then 5, then stays at 5.
            foreach (int speed in new[] { 10, 5, 5 })
            {
                host.Run("1 at=16,168\n1 left dash\n20");
                Assert.Equal(speed, (int)Get(ant, "speed"));
            }
            // A block with no speeds in its list is a plain block.
            int arms = host.Lines.Count(l => l == "[audio] event:/portal/Button Arm");
            // The right dash from x 300 reaches the block at x 312, whose list is empty.
            host.Run("1 at=300,168\n1 right dash\n20");
            Assert.Equal(5, (int)Get(ant, "speed"));
            Assert.Equal(arms, host.Lines.Count(l => l == "[audio] event:/portal/Button Arm"));
        }

        [Fact]
        public void TheDanceStartsAtTheTriggerAndAMissedMoveKills()
        {
            // The next move (up) is answered with a wrong direction, a miss at once, or left unanswered, a miss once its
            // window has passed.
            foreach (string answer in new[] { "left", "" })
            {
                // The current music is static and outlives a Host, so it is cleared before each
                // round; otherwise the check below could pass on music left by the previous round.
                Celeste.Audio.SetMusic(null);
                using var host = new Host().Start(Host.Room("a-00",
                    E("BelveRel/DanceControllerEntity", 1, 0, 0) + E("BelveRel/CurlyBraceDanceDummy", 2, 200, 168),
                    E("BelveRel/DanceStartTrigger", 9, 0, 0, "width='64' height='184'")));
                // Curly dances down at 13.3 s; the player answers down within the window at 14.8 s.
                host.Run("880");
                // PauseLock is held while the dance is running.
                Assert.True(host.Runner.Level.PauseLock);
                Assert.Equal("event:/curly/FloweringNight", Celeste.Audio.CurrentMusic);
                Assert.Contains("[added] DanceLabel (", string.Join("\n", host.Lines));
                // 880 + 10 + 1 = 891 frames, about 14.85 s, which falls inside the window for the
                // down move.
                host.Run("10\n1 down\n30");
                // Two down sounds: Curly's move and the player's answer.
                Assert.Equal(2, host.Lines.Count(l => l == "[audio] event:/curly/curly_down"));
                Assert.DoesNotContain(host.Lines, l => l.StartsWith("[death]"));
                var presses = (System.Collections.IList)Get(Find(host, "DanceControllerEntity"), "list_presses");
                // Waits up to 300 frames until the controller lists an expected press.
                for (int i = 0; i < 300 && presses.Count == 0; i++) host.Run("1");
                // An empty answer lets 30 frames pass so the window closes; otherwise a wrong
                // direction is pressed at once.
                host.Run(answer == "" ? "30" : $"1 {answer}\n1");
                Assert.Contains(host.Lines, l => l.StartsWith("[death] Player"));
                // The death releases PauseLock.
                Assert.False(host.Runner.Level.PauseLock);
            }
        }

        [Fact]
        public void WithPlayerImitateDashThePracticeDanceRunsToItsFinish()
        {
            using var host = new Host();
            // The setting is changed after the constructor loads the mod and before Start loads
            // the level, so the entities are created with it.
            var settings = Get(host.Runner.Module, "_Settings");
            settings.GetType().GetProperty("CurlyBraceDanceBattle_PlayerImitateDash").SetValue(settings, true);
            host.Start(Host.Room("a-00",
                E("BelveRel/DanceControllerEntity", 1, 0, 0) + E("BelveRel/CurlyBraceDanceDummy", 2, 200, 168) +
                E("CollabUtils2/SilverBerry", 3, 100, 100), E("BelveRel/DanceStartTrigger", 9, 40, 0, "width='64' height='184'")));
            // The practice flag is set before the player walks right into the trigger at x 40.
            host.Run("1 flag=curlyBraceDancePracticeMode\n30 right");
            Assert.False(Celeste.Mod.CollabUtils2.CollabModule.Instance.Session.SaveAndReturnToLobbyAllowed);
            Assert.Contains("[removed] SilverBerry (100,100)", host.Lines);
            Assert.False(host.Runner.Level.PauseLock);
            // 10800 frames, three minutes at 60 frames a second, let the whole practice dance play
            // out.
            host.Run("10800");
            Assert.DoesNotContain(host.Lines, l => l.StartsWith("[death]"));
            Assert.False(host.Runner.Level.PauseLock);
            Assert.Contains("[flag] set curlyDance_Finish", host.Lines);
            Assert.Contains("[flag] set curlyDance_Projector2", host.Lines);
            // Every move of Curly's was answered.
            Assert.Equal(0, host.Lines.Count(l => l.StartsWith("[audio] event:/curly/curly_")) % 2);
        }

        [Fact]
        public void PracticeLetsGoOfTheCarriedSilverBerryAloneAndThePlayerKeepsItsKey()
        {
            // Both followers lie in the player's path, so the player collects them before reaching
            // the trigger at x 80.
            using var host = new Host().Start(Host.Room("a-00", E("CollabUtils2/SilverBerry", 1, 28, 164) + E("key", 2, 40, 164),
                E("BelveRel/DanceStartTrigger", 9, 80, 0, "width='64' height='184'")));
            host.Run("1 flag=curlyBraceDancePracticeMode\n60 right");
            Assert.Contains(host.Lines, l => l.StartsWith("[removed] SilverBerry"));
            // After practice starts, the key is the only follower left.
            Assert.Equal(new[] { "Key" }, ((Celeste.Player)Find(host, "Player")).Leader.Followers.Select(f => f.Entity.GetType().Name));
        }

        [Fact]
        public void ExtraPlayersMirrorTheInputSwitchBetweenCopiesAndBadelineFollows()
        {
            // The three copies of the position list are separated by ";". Their x offsets of -80,
            // 0 and 100 are taken from the entity's x of 100.
            using var host = new Host().Start(Host.Room("a-00",
                E("BelveRel/AdditionalPlayer", 1, 160, 168, "badelineSprite='true' invertedHoriz='true'") +
                E("BelveRel/MultiplyPlayer", 2, 100, 160, "countPlayers='3' positionList='-80,0;0,0,B;100,0,B,L'") +
                E("BelveRel/BadelineDummyCustom", 3, 60, 120)));
            var player = (Celeste.Player)Find(host, "Player");
            var extra = (Celeste.Player)Find(host, "AdditionalPlayer");
            host.Run("10\n20 right");
            // The mirror moves the extra player by as much as the player but the other way from x
            // 160. A player at x 40, 24 pixels from 16, gives 160 - 24 = 136.
            Assert.Equal(160 - (player.X - 16), extra.X);
            float px = player.X, ex = extra.X;
            host.Run("1 right dash\n20");
            Assert.True(player.X - px > 30 && ex - extra.X > 30);
            host.Run("1 jump\n5");
            // The jump is not mirrored, so both bodies share the same Y.
            Assert.True(player.Y < 166 && extra.Y == player.Y);
            // SwitchCharacters flies the player to copy 2, then 3, then back where copy 1 was left.
            host.Run("30\n1 SwitchCharacters\n30");
            // Copy 2 has offset (0,0), so the player lands at x 100 on the floor.
            Assert.Equal(new V(100, 168), player.Position);
            Assert.Equal(Celeste.PlayerSpriteMode.MadelineSoul, player.Sprite.Mode);
            host.Run("1 SwitchCharacters\n40");
            // Copy 3 is 100 + 100 = 200.
            Assert.Equal(200, player.X);
            host.Run("1 SwitchCharacters\n120");
            // The third switch returns to index 0.
            Assert.Equal(0, (int)Get(Find(host, "MultiplyPlayer"), "player_index"));
            Assert.Equal(7, host.Lines.Count(l => l.StartsWith("[audio] event:/char/badeline/")));
            // The map-placed Badeline hovers behind the player.
            Assert.True(V.Distance(Find(host, "BadelineDummyCustom").Center, player.Center + new V(-24, -16)) < 4);
            // Removing the extra player takes its dash hook off again.
            extra.RemoveSelf();
            host.Run("1");
            // GetField without binding flags finds a public static field, read here with a null
            // target. It must be false once no extra player remains.
            Assert.False((bool)extra.GetType().GetField("isDashCoroutineLoaded").GetValue(null));
        }

        [Fact]
        public void AnEmptySlotInTheCopiesPositionListKeepsItsPlaceWithTheDefaultSpot()
        {
            using var host = new Host().Start(Host.Room("a-00", E("BelveRel/MultiplyPlayer", 1, 100, 160, "countPlayers='3' positionList='5,0;;-5,0'")));
            // Each copy in the private array exposes its spawn position as pos.
            var copies = ((Array)Get(Find(host, "MultiplyPlayer"), "mass_players")).Cast<object>().Select(c => (V)Get(c, "pos"));
            // The empty middle slot takes the entity's own spot, x 100, between 105 and 95, so
            // each copy keeps its index.
            Assert.Equal(new[] { new V(105, 168), new V(100, 168), new V(95, 168) }, copies);
        }

        [Fact]
        public void AMirroredExtraPlayerKeepsOneDashHookWhileAnotherComesAndGoes()
        {
            using var host = new Host().Start(Host.Room("a-00",
                E("BelveRel/AdditionalPlayer", 1, 160, 168, "invertedHoriz='true'") + E("BelveRel/AdditionalPlayer", 2, 240, 168, "invertedHoriz='true'")));
            var extras = All(host, "AdditionalPlayer");
            // The two extras are told apart by their x at spawn.
            var first = extras.First(e => e.X == 160);
            host.Run("10");
            extras.First(e => e.X == 240).RemoveSelf();
            host.Run("5");
            float x = first.X;
            host.Run("1 right dash\n20");
            // The remaining extra still moves left on a right dash.
            Assert.True(x - first.X > 30);
            // An extra player added later must not hook the dash a second time, which would undo the mirror.
            var added = (Entity)Activator.CreateInstance(first.GetType(), new Celeste.EntityData { Position = new V(200, 160), Values = new Dictionary<string, object> { ["invertedHoriz"] = "true" } }, V.Zero);
            host.Runner.Level.Add(added);
            host.Run("30");
            x = first.X;
            host.Run("1 left dash\n20");
            // After the new extra arrives, a left dash still moves the first extra right by more
            // than 30, so the mirror is kept.
            Assert.True(first.X - x > 30);
            first.RemoveSelf();
            added.RemoveSelf();
            host.Run("1");
            // The static flag is false only after both extras are removed.
            Assert.False((bool)first.GetType().GetField("isDashCoroutineLoaded").GetValue(null));
        }

        [Fact]
        public void BadApplePlaysItsFramesAsLethalCellsInTime()
        {
            // The field is 12 cells wide and 6 high.
            using var host = new Host().Start(Host.Room("a-00", E("BelveRel/BadAppleController", 1, 0, 0, "fieldWidth='12' fieldHeight='6'")));
            host.Run("1");
            Assert.Contains("[audio] event:/curly/BadApple!!", host.Lines);
            // The frames follow real time, so the test sleeps between runs instead of adding
            // frames.
            Thread.Sleep(400);
            host.Run("3");
            // Sixteen Lightning entities are alive for this frame.
            Assert.Equal(16, Count(host, "Lightning"));
            Assert.Contains("[added] Lightning (24,32)", host.Lines);
            Thread.Sleep(500);
            host.Run("3");
            Assert.Contains("[added] Lightning (40,32)", host.Lines);
            // A cell that was lethal in the earlier frame has been removed.
            Assert.Contains("[removed] Lightning (0,8)", host.Lines);
            // The last frame (1500 ms) is drawn, then the video ends.
            Thread.Sleep(1000);
            host.Run("3");
            Assert.Contains("[added] Lightning (72,32)", host.Lines);
            // No Coroutine remains on the controller once the last frame is drawn.
            Assert.Empty(Find(host, "BadAppleController").Components.OfType<Coroutine>());
            host.Run("1 at=68,40\n2");
            Assert.Contains(host.Lines, l => l.StartsWith("[death] Player"));
        }

        [Fact]
        public void SmallEntitiesFollowSaveFlagsAndSessionFlags()
        {
            using var host = new Host();
            // The completion flags are added to save data before Start, so the entities see them
            // when they load.
            var flags = (List<string>)Get(Get(host.Runner.Module, "_SaveData"), "CelestrisCompletionFlags");
            flags.AddRange(new[] { "CC_Celestris_PetTheCat", "keyflag", "wallflag" });
            host.Start(Host.Room("a-00",
                E("BelveRel/HilariousCatSpot", 1, 100, 168) + E("BelveRel/HilariousKeySpot", 2, 140, 150, "savedataFlag='keyflag' keyID='7'") +
                E("BelveRel/HilariousKeySpot", 3, 150, 150, "savedataFlag='other' keyID='8'") +
                E("BelveRel/HilariousWall", 4, 200, 128, "width='16' height='40' flag='wallflag'") +
                E("BelveRel/HilariousWall", 5, 240, 128, "width='16' height='40' flag='wallflag' reversed='true'") +
                E("BelveRel/FlagTriggerSolidPlatform", 6, 40, 120, "width='32' height='8' flag='plat' appearDelay='0.5'") +
                E("BelveRel/TeleportTalker", 7, 60, 168, "roomID='b-00' showWindow='true' windowText='EVIDENCE02_CURLYBRACEDANCE_DIALOGUE_TEXTBOX_C00' windowWidth='200' windowHeight='80'")));
            host.Run("5");
            Assert.Contains("[added] PettableCat (100,164)", host.Lines);
            // Only the spot whose save flag is present adds a key; "other" was never added.
            Assert.Equal(1, Count(host, "Key"));
            Assert.Contains("[added] DashBlock (200,128)", host.Lines);
            // The reversed wall with the same flag is not added.
            Assert.DoesNotContain("[added] DashBlock (240,128)", host.Lines);
            host.Run("1 flag=plat\n20");
            // 20 frames fall short of the 0.5-second appear delay.
            Assert.DoesNotContain("[added] Solid (40,120)", host.Lines);
            host.Run("20");
            // After 40 frames in all, the platform has appeared.
            Assert.Contains("[added] Solid (40,120)", host.Lines);
            // The teleport talker's text window types its text once the player stands by it.
            host.Run("30 right\n60");
            // The window has typed the full line of text.
            Assert.Equal("So you want a dance battle?".Length, (int)Get(Find(host, "TextWindowUI"), "text_length"));
        }

        [Fact]
        public void PlayerAttacherHoldsThePlayerWhereTheRadianceFinalCutscenePutsHer()
        {
            using var host = new Host();
            var settings = Get(host.Runner.Module, "_Settings");
            // Phase 2 is skipped, and hitsPhase1 of 1 lets a single hit end the fight.
            settings.GetType().GetProperty("Radiance_SkipPhase2").SetValue(settings, true);
            host.Start(Host.Room("a-00", E("BelveRel/HKRadianceBoss", 1, 44, 150, "activationFlag='go' hitsPhase1='1'") +
                E("BelveRel/HKRadianceFinalCutsceneLoader", 2, 0, 0, "playerDX='-30' playerDY='-20'")));
            // The boss wakes and is hit on the next frame, before its first attack.
            host.Run("5\n1 flag=go\n1 SwingButton\n10\n30 left jump");
            Assert.Contains("[added] PlayerAttacher (0,0)", host.Lines);
            // The boss at (44,150) plus the loader's offsets (-30,-20) gives (14,130).
            Assert.Equal(new V(14, 130), Find(host, "Player").Center);
        }
    
        [Fact]
        public void TheModuleTellsTheHubTalkersOfACollectedBerry()
        {
            // The second talker's berry room is its target room, b-00: a berry with the same ID in a-00 is not its own.
            using var host = new Host().Start(Host.Room("a-00", E("strawberry", 5, 40, 160) +
                E("BelveRel/TeleportTalker", 6, 200, 160, "berryID='5' roomID='b-00' berryRoom='a-00'") + E("BelveRel/TeleportTalker", 7, 260, 160, "berryID='5' roomID='b-00'")));
            // Find returns the first talker, which has not yet counted its berry.
            Assert.False((bool)Get(Find(host, "TeleportTalker"), "is_collected"));
            // Walking right picks up the strawberry at x 40.
            host.Run("40 right\n30");
            // The expected values follow the talkers' order in the entity list.
            Assert.Equal(new object[] { true, false }, All(host, "TeleportTalker").Select(t => Get(t, "is_collected")));
        }

        [Fact]
        public void TheBadelineCompanionFollowsTheNewPlayerAfterADeath()
        {
            // The spikes at x 64 lie in the player's path, so walking right kills the player and
            // forces a respawn.
            using var host = new Host().Start(Host.Room("a-00", E("BelveRel/BadelineDummyCustom", 7, 40, 140) +
                E("spikesUp", 8, 64, 168, "width='8'")));
            host.Run("60 right\n90");
            Assert.Contains(host.Lines, l => l.StartsWith("[respawn]"));
            // One copy replaces the companion whose player died, once the new player is there, and stays with it.
            Assert.Equal(1, host.Lines.Count(l => l == "[audio] event:/char/badeline/disappear"));
            // Every companion now follows the respawned player.
            Assert.All(All(host, "BadelineDummyCustom"), d => Assert.Same(Find(host, "Player"), Get(d, "parent")));
        }
}
}
