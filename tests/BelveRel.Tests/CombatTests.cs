/*
 * These tests build a three-room map: room a-00 holds the given entities and triggers, and rooms
 * b-00 and b-00d are empty. Each test drives the map with scripts through Host.Run. In those
 * scripts a line starts with a frame count and may add inputs or commands such as at=, flag=, talk
 * and confirm. The tests then check the log lines the host records ("[added]", "[removed]",
 * "[audio]", "[textbox]", "[flag]", "[cutscene]", "[room]", "[death]") and read fields, save data
 * and session values by reflection. Start seeds Calc.Random and sets the invincibility assist
 * before the host starts, and Dispose undoes both after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

using static BelveRel.Tests.Probe;

namespace BelveRel.Tests
{
    /// <summary>Celestris combat: Arkanoid rounds, Badeline powers, chasers, shots and turrets, the final battle.</summary>
    public class CombatTests : IDisposable
    {
        /// <summary>
        /// Both values are process-wide, so resetting them here keeps the next test from inheriting
        /// invincibility or the seeded random sequence.
        /// </summary>
        public void Dispose() { SaveData.Instance.Assists.Invincible = false; Calc.Random = new Random(); }

        /// <summary>
        /// The id is derived from the position, for example x 96 and y 24 give 96024, so two
        /// entities in one room need different positions; attrs is pasted in raw and must already
        /// be valid attribute text.
        /// </summary>
        private static string E(string name, int x, int y, string attrs = "") => $"<entity name='{name}' id='{x * 1000 + y}' x='{x}' y='{y}' {attrs}/>";
        /// <summary>
        /// Mod entities get the "BelveRel/" prefix, while E alone is used for built-in names such
        /// as spikesLeft, seeker or spinner.
        /// </summary>
        private static string B(string name, int x, int y, string attrs = "") => E("BelveRel/" + name, x, y, attrs);
        /// <summary>
        /// The trigger sits at x 0, y 100 and is 84 px high; tests that place the player at x 20
        /// start inside it with the default width of 40.
        /// </summary>
        private static string Cutscene(string name, int width = 40) => B("CutsceneLoadTrigger", 0, 100, $"width='{width}' height='84' cutsceneName='{name}'");
        /// <summary>
        /// The grid covers x 96 to 224 and y 24 to 168; tests that put the player at 156,110 place
        /// her inside it.
        /// </summary>
        private static string Grid(string attrs = "") => B("CelestrisGridEntity", 96, 24, "width='128' height='144' " + attrs);
        /// <summary>
        /// The fall period defaults to 0.1, and the final-battle test passes 0.4.
        /// </summary>
        private static string Figures(string fall = "0.1") => B("CelestrisFigureGenerator", 160, 24, $"figureSet='Normal' periodFall='{fall}'");
        /// <summary>
        /// The box spans x 100 to 132 and the refill sits at x 50, so a player walking right from x
        /// 16 passes the refill before reaching the box.
        /// </summary>
        private static readonly string Box = B("TurretBreakerBox", 100, 136, "width='32' height='32' turretDestroyTag='a' patternSet='Spiral#CNTTURRETS'") + B("DashRefillBlockDestroy", 50, 156);
        /// <summary>Walks from the left through the breaking-dash refill and dashes into the box.</summary>
        private const string BreakBox = "1 at=16,160\n40 right\n1 right dash\n10\n";
        /// <summary>
        /// Each repetition waits 30 frames and then confirms for one frame, so Confirms(3) runs 93
        /// frames; this steps through dialogue at a fixed pace.
        /// </summary>
        private static string Confirms(int n) => string.Concat(Enumerable.Repeat("30\n1 confirm\n", n));

        /// <summary>Rooms a-00 (the entities and triggers), b-00 and b-00d; shots and chasers do not kill unless asked.</summary>
        private static Host Start(string entities, string triggers = "", bool invincible = true)
        {
            SaveData.Instance.Assists.Invincible = invincible;
            // With the fixed seed, random spawns and patterns repeat from run to run, which exact
            // counts such as ten figures rely on.
            Calc.Random = new Random(5);
            // The other rooms sit to the right, so "[room] b-00" or "[room] b-00d" in the log
            // shows that the player was sent on.
            return new Host().Start(Host.Room("a-00", entities, triggers) + Host.Room("b-00", x: 400) + Host.Room("b-00d", x: 800));
        }
        /// <summary>
        /// The match is exact, so an expected line must include the coordinates whenever the log
        /// prints them.
        /// </summary>
        private static void Saw(Host host, params string[] lines) { foreach (string l in lines) Assert.Contains(l, host.Lines); }
        /// <summary>
        /// The match is by prefix, so "[removed] TetrisBlockFixed" counts removals at any position.
        /// </summary>
        private static int Count(Host host, string line) => host.Lines.Count(l => l.StartsWith(line));
        private static object Saved(Host host, string name) => Get(host.Runner.Module._SaveData, name);
        /// <summary>
        /// Single throws when no type or more than one type has the name, which fails the test.
        /// </summary>
        private static Type ModType(Host host, string name) => host.Runner.ModAssembly.GetTypes().Single(t => t.Name == name);

        [Fact]
        public void ArkanoidBallIsReleasedByTalkAndBreaksBlocksAndTheCheaterTriggerArmsIt()
        {
            // Eight 16 px red bricks fill the grid's top row, from x 96 to 224 at y 24.
            string bricks = string.Concat(Enumerable.Range(0, 8).Select(i => B("TetrisBlockFixed", 96 + 16 * i, 24, "width='16' height='16' color='Red'")));
            // The 250 px cutscene trigger covers the player's start, and the cheater trigger lies
            // beyond it, from x 280 to 320.
            using var host = Start(Grid() + bricks, Cutscene("CS_Celestris_C02_R2", 250) + B("ArkanoidCheaterTrigger", 280, 100, "width='40' height='84' checkGround='true'"));
            // After 60 frames the ball exists but has not broken any brick, because it is not
            // released yet.
            host.Run("1 at=160,160\n60");
            Entity ball = All(host, "ArkanoidBall").Single();
            Assert.Equal(0, Count(host, "[removed] TetrisBlockFixed"));
            // Talking releases the ball, and 300 frames give it time to break at least one brick.
            host.Run("1 talk\n300");
            Saw(host, "[audio] event:/mitaro/arkanoid_start", "[audio] event:/mitaro/arkanoid_board");
            Assert.InRange(Count(host, "[removed] TetrisBlockFixed"), 1, 8);
            // The saved total must match the logged removals exactly.
            Assert.Equal(Count(host, "[removed] TetrisBlockFixed"), (int)Saved(host, "CelestrisTotalBlocksDestroyedBaddy"));
            Assert.Equal(0, Count(host, "[added] BadelineShotEnemy"));
            // Moving the player into the cheater trigger triggers the airhorn and a volley of
            // enemy shots, while the ball stays in the scene.
            host.Run("1 at=300,160\n20");
            Saw(host, "[audio] event:/mitaro/meme_airhorn");
            Assert.True(Count(host, "[added] BadelineShotEnemy") >= 8);
            Assert.NotNull(ball.Scene);
        }

        [Fact]
        public void FirstArkanoidRoundPlaysTheTerminalSceneAndEndsWithTheBall()
        {
            using var host = Start(Grid() + E("spikesLeft", 300, 100, "height='16'"), Cutscene("CS_Celestris_C02_R1"));
            // The 110 confirms run 3410 frames, enough to step through the whole terminal scene.
            host.Run("1 at=20,160\n" + Confirms(110));
            // The textboxes must be A through H in that order, with no other textbox in between.
            Assert.Equal("ABCDEFGH".Select(k => "[textbox] CC_EVIDENCE02_CELESTRIS_C02" + k), host.Lines.Where(l => l.StartsWith("[textbox]")));
            Saw(host, "[removed] Spikes (300,100)", "[flag] set CS_Celestris_FlagBerryRoom02");
            Assert.Equal(10, Count(host, "[added] TetrisFigure"));
            Assert.Single(All(host, "ArkanoidBall"));
        }

        [Fact]
        public void BonusesActWhenCaught()
        {
            using var host = Start(Grid() + E("templeCrackedBlock", 200, 160, "width='16' height='8'") +
                B("TetrisBlockFixed", 16, 40, "width='16' height='16' color='Red'"), Cutscene("CS_Celestris_C02_R2"));
            host.Run("1 at=20,160\n5");
            Level level = host.Runner.Level;
            Player player = level.Tracker.GetEntity<Player>();
            Entity ball = All(host, "ArkanoidBall").Single();
            // AddFloorBlock is called by reflection on the cracked block, so the Restore bonus has
            // a floor block to rebuild.
            ModType(host, "ArkanoidController").GetMethod("AddFloorBlock").Invoke(null, new object[] { level.Entities.FindFirst<TempleCrackedBlock>() });
            // Each bonus is spawned on the player's centre so it is caught at once, and then the
            // given number of frames runs.
            void Catch(string type, int frames = 2)
            {
                level.Add((Entity)Activator.CreateInstance(ModType(host, "ArkanoidBonus"), player.Center, type));
                host.Run(frames.ToString());
            }
            Catch("Triple");
            Assert.Equal(3, All(host, "ArkanoidBall").Count);
            Catch("Restore");
            // The count is two because one block comes from the map and one is rebuilt by Restore.
            Assert.Equal(2, Count(host, "[added] TempleCrackedBlock"));
            Catch("Trace");
            Assert.Equal(18f, (float)Get(ball, "timer_trace"), 0.1f);
            Catch("Sight");
            Assert.Single(All(host, "ArkanoidSight"));
            Assert.True(player.StateMachine.Locked);
            // Beam gets 150 frames to reach the brick at 16,40 and to leave the scene afterwards.
            Catch("Beam", 150);
            Saw(host, "[removed] TetrisBlockFixed (16,40)");
            Assert.Empty(All(host, "ArkanoidBeam"));
            // Death is only observable without invincibility, and the test expects exactly one
            // death line.
            SaveData.Instance.Assists.Invincible = false;
            Catch("Death");
            Assert.Single(host.Lines, l => l.StartsWith("[death]"));
        }

        [Fact]
        public void AmogusRoundSetsUpTheFloorListBeforeItsBallBouncesOffTheBarrierAndBreaksTheFloor()
        {
            using var host = Start(Grid() + E("templeCrackedBlock", 24, 160, "width='16' height='8'") + B("BadelineShotBarrier", 24, 60, "width='16' height='8'"),
                Cutscene("CS_Celestris_C02_Amogus"));
            // The static list survives between tests, so setting it to null checks that the Amogus
            // round builds the list itself.
            ModType(host, "ArkanoidController").GetField("list_destroyed_blocks", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // The player starts at 32,158, just above the cracked block at 24,160.
            host.Run("1 at=32,158\n20\n1 talk\n30 right\n100");
            Saw(host, "[audio] event:/mitaro/arkanoid_block2", "[removed] TempleCrackedBlock (24,160)");
            // A free ball running right and a little down into the barrier's end bounces once, not on each frame inside it.
            int before = Count(host, "[audio] event:/mitaro/arkanoid_block2");
            // Existing balls are removed so that only the new ball can play the block sound.
            All(host, "ArkanoidBall").ForEach(b => b.RemoveSelf());
            host.Runner.Level.Add((Entity)Activator.CreateInstance(ModType(host, "ArkanoidBall"), new Vector2(10, 54), new Vector2(120, 30), false, 45f));
            host.Run("40");
            // The barrier spans x 24 to 40 and y 60 to 68, and within 40 frames the new ball must
            // add exactly one block sound.
            Assert.Equal(before + 1, Count(host, "[audio] event:/mitaro/arkanoid_block2"));
        }

        [Fact]
        public void BadelinePowersAimAtNearBlocksShootOnDashAndCountersUpgrade()
        {
            using var host = Start(Grid() + Figures() + B("BaddySuperpowersEntity", 8, 8,
                "shootPowerLevel='1' aimPowerLevel='1' counter0='1' event0='UpgradeShootAndAim' counter1='2' event1='Nothing'"));
            // Sixty single-frame lines each put the player back at 156,110, inside the grid where
            // the figures land.
            host.Run("10\n" + string.Concat(Enumerable.Repeat("1 at=156,110\n", 60)));
            Saw(host, "[audio] event:/mitaro/th_warning_lower");
            Assert.True(Count(host, "[added] BadelineAim") >= 1);
            Assert.Equal(2, Count(host, "[added] FloatyWordsEntityGradient"));
            // Both levels go from 1 to 2; the first counter's event upgrades them, and the second
            // counter's event is Nothing.
            Assert.Equal(new object[] { 2, 2 }, new[] { Session(host, "BadelinePowerShoot"), Session(host, "BadelinePowerAim") });
            Assert.True((int)Saved(host, "CelestrisTotalBlocksDestroyedBaddy") >= 2);
            int before = Count(host, "[added] BadelineShotFriendly");
            // From the floor, one upward dash must add exactly one friendly shot at level 2.
            host.Run("1 at=40,160\n20\n1 up dash\n5");
            Assert.Equal(before + 1, Count(host, "[added] BadelineShotFriendly"));
        }

        [Fact]
        public void ShootLevelFiveFiresThreeBlocksDropItemsAndDeathClearsOneRoomPowers()
        {
            using var host = Start(Grid() + Figures() + B("BaddySuperpowersEntity", 8, 8,
                "shootPowerLevel='5' generateBItems='true' counter0='1' event0='UpgradeShoot'"), invincible: false);
            // At shoot level 5 a single dash fires three shots.
            host.Run("5\n1 up dash\n5");
            Assert.Equal(3, Count(host, "[added] BadelineShotFriendly"));
            host.Run("1 at=156,110\n60");
            Assert.True(Count(host, "[added] BaddyPowerItem") >= 1);
            Saw(host, "[audio] event:/mitaro/th_powerup");
            // The first counter raises the level from 5 to 6.
            Assert.Equal(6, Session(host, "BadelinePowerShoot"));
            // The player is moved far below the room, and since invincibility is off she dies and
            // the shoot level falls to 0.
            host.Run("1 at=-40,300\n10");
            Assert.Equal(0, Session(host, "BadelinePowerShoot"));
        }

        [Fact]
        public void ChaserTriggersSpawnChangeAndDeleteTheAngryChaser()
        {
            // The spawn trigger covers x 0 to 60, the change trigger x 200 to 220 and the delete
            // trigger x 250 to 320; removeOnLeave='false' keeps the chaser after the player leaves
            // the first trigger.
            using var host = Start(Grid(), B("BadelineChaserSpawnTrigger", 0, 100, "width='60' height='84' pattern='CCBurritoPathwayPhase01' removeOnLeave='false'") +
                B("BadelineChaserChangePatternTrigger", 200, 100, "width='20' height='84' pattern='CCBurritoPathwayPhase02'") + B("BadelineChaserDeleteTrigger", 250, 100, "width='70' height='84'"));
            host.Run("20 right\n80");
            Entity chaser = All(host, "BadelineChaserAngwy").Single();
            Assert.NotEmpty(All(host, "BossShot"));
            // The first pattern fires only ArrowViolet shots.
            Assert.All(All(host, "BossShot"), a => Assert.Equal("ArrowViolet", Get(a, "bullet_type").ToString()));
            int before = Count(host, "[added] BossShot");
            host.Run("1 at=210,160\n240");
            Assert.Equal("CCBurritoPathwayPhase02", Get(chaser, "pattern"));
            // The second pattern must add at least eight more shots within 240 frames.
            Assert.True(Count(host, "[added] BossShot") >= before + 8);
            host.Run("1 at=280,160\n2");
            // A null Scene means the delete trigger removed the chaser.
            Assert.Null(chaser.Scene);
        }

        [Fact]
        public void TheAngryChasersSecondPatternAimsItsVolleysAtThePlayersCentre()
        {
            // The player runs two seconds and stops; the chaser, a second behind on the path, fires while still on her way.
            using var host = Start("", B("BadelineChaserSpawnTrigger", 0, 100, "width='30' height='84' pattern='CCBurritoPathwayPhase02' followTime='1' removeOnLeave='false'"));
            host.Run("120 right\n50");
            Vector2 target = host.Runner.Level.Tracker.GetEntity<Player>().Center;
            // Only the second pattern's PointerViolet shots are checked.
            var shots = All(host, "BossShot").Where(s => Get(s, "bullet_type").ToString() == "PointerViolet").ToList();
            Assert.NotEmpty(shots);
            // Each shot's line passes through the player's centre.
            Assert.All(shots, s => { Vector2 v = Vector2.Normalize((Vector2)Get(s, "Speed")), d = target - s.Position; Assert.InRange(d.X * v.Y - d.Y * v.X, -1f, 1f); });
        }

        [Fact]
        public void TheBadelineCopyThatReplacesAMapBadelineAfterADeathKeepsTheMapsOffsetFacingAndDepth()
        {
            // The upward spikes at x 64 to 72 lie in the player's path to the right, and
            // invincibility is off, so she dies there.
            using var host = Start(B("BadelineDummyCustom", 40, 140, "dx='-40' dy='30' facing='left' depth='5'") + E("spikesUp", 64, 168, "width='8'"), invincible: false);
            host.Run("60 right\n200");
            Saw(host, "[audio] event:/char/badeline/disappear");
            Player player = host.Runner.Level.Tracker.GetEntity<Player>();
            // Both the map's new Badeline and the copy of the old one hover 40 px ahead of the player and 30 up, facing left.
            Assert.All(All(host, "BadelineDummyCustom"), d => Assert.True(Vector2.Distance(d.Center, player.Center + new Vector2(40, -30)) < 4 &&
                ((BadelineDummy)d).Sprite.Scale.X == -1 && d.Depth == 5));
        }

        [Fact]
        public void D98BossWaitsForThePlayerToMoveThenAttacks()
        {
            using var host = Start(Grid(), Cutscene("CS_Celestris_D98"));
            // Four confirms play the D98 dialogue, and the next 60 frames pass without moving.
            host.Run("1 at=20,160\n" + Confirms(4) + "60");
            Saw(host, "[textbox] CC_EVIDENCE02_CELESTRIS_DIALOGUE_D98");
            Assert.Single(All(host, "BadelineChaserBoss"));
            Assert.Equal(0, Count(host, "[added] BadelineShotEnemy"));
            // The boss starts shooting only after the player moves right and then left.
            host.Run("60 right\n120 left");
            Assert.True(Count(host, "[added] BadelineShotEnemy") >= 5);
        }

        [Fact]
        public void TurretsFireFromTheStartByFlagOrByDistanceAndShotsKill()
        {
            // Every turret has a 0.5 s cooldown and ignores walls.
            string T(int x, int y, string a) => B("BadelineTurret", x, y, "cooldown='0.5' collideWalls='false' " + a);
            using var host = Start(T(100, 20, "activeFromStart='true' direction='Up'") + T(200, 20, "activateType='Flag' activateFlag='go' direction='Up'") +
                T(300, 20, "activateType='Player distance' activateDistance='160' direction='Up'") + T(60, 100, "activateType='Flag' activateFlag='aim'"), invincible: false);
            host.Run("20");
            // In the first 20 frames only the turret active from the start fires, and it fires
            // exactly once.
            Assert.Equal(new[] { "[added] BossShot (100,20)" }, host.Lines.Where(l => l.StartsWith("[added] BossShot")));
            // The point 290,160 is about 140 px from the turret at 300,20, since the square root
            // of 10² + 140² is about 140.4, which is inside the 160 px distance; the test expects
            // two shots from that turret within these frames.
            host.Run("1 flag=go\n1 at=290,160\n59");
            Saw(host, "[added] BossShot (200,20)");
            Assert.Equal(2, Count(host, "[added] BossShot (300,20)"));
            // The turret at 60,100 waits for its own flag, which is not yet set.
            Assert.Equal(0, Count(host, "[added] BossShot (60,100)"));
            host.Run("1 flag=aim\n90");
            // Once "aim" is set, the test expects exactly one death, with the player at x 290.
            Assert.Single(host.Lines, l => l.StartsWith("[death] Player (290,"));
            Assert.True((int)Saved(host, "CelestrisTotalBulletsAvoided") >= 4);
        }

        [Fact]
        public void ShotsHitWithinTheirRadiusStunSeekersBreakSpinnersBounceOffBarriersAndTheTriggerClearsThem()
        {
            // The 5 s cooldown lets each of these turrets fire only once within the test's frames.
            string T(int x, int y, string a) => B("BadelineTurret", x, y, "cooldown='5' activeFromStart='true' " + a);
            // The player's hitbox spans x 12..20; a shot 3 px beside it still hits with its 4 px circle.
            using var host = Start(T(23, 0, "direction='Down' collideWalls='false'") + T(150, 40, "direction='Right' collideSpinners='true'") +
                E("spinner", 200, 40) + E("seeker", 150, 120) + T(150, 150, "direction='Up'") + T(110, 150, "direction='Up'") +
                B("BadelineShotBarrier", 100, 90, "width='20' height='8'") + B("BadelineTurret", 280, 150, "cooldown='0.3' activeFromStart='true' direction='Up'"),
                B("BadelineShotDestroyTrigger", 240, 100, "width='80' height='84'"), invincible: false);
            host.Run("60");
            // The turret at x 23 fires down beside the player's hitbox, and she dies at x 16.
            Assert.Single(host.Lines, l => l.StartsWith("[death] Player (16,"));
            // These sounds are the spinner breaking, the stunned seeker and the shot bouncing off
            // the barrier.
            Saw(host, "[audio] event:/game/06_reflection/fall_spike_smash", "[audio] event:/game/05_mirror_temple/seeker_booped", "[audio] event:/mitaro/arkanoid_block2");
            host.Run("100");
            // The shots are collected before the player enters the destroy trigger (x 240 to 320).
            var shots = All(host, "BossShot");
            Assert.NotEmpty(shots);
            host.Run("1 at=290,160\n1");
            // A single frame inside the trigger removes every collected shot.
            Assert.All(shots, s => Assert.Null(s.Scene));
        }

        [Fact]
        public void FinalBattlePhaseOneTurnsBlocksToLightningAndItsFinishStartsPhaseTwoAgainstTheTurrets()
        {
            // The figures fall slowly enough that the stack does not top out (a game over) before the battle ends.
            using var host = Start(Grid("gameType='FinalBattle' goalEvent='SpecialCutscene_FinalBattle' goal='2'") + Figures("0.4") + Box + B("DashRefillBlockDestroy", 70, 156) +
                B("EyeTurret", 40, 20, "tag='a'") + B("EyeTurret", 280, 20, "tag='b' pattern='Ring'") + B("EyeAlien", 60, 20, "tag='a'"), Cutscene("CS_Celestris_FinalBattle"));
            // The player starts at x 20; three confirms start the battle, and 150 frames of phase
            // 1 follow.
            host.Run("1 at=20,160\n" + Confirms(3) + "150");
            Saw(host, "[cutscene] start CS_Celestris_FinalBattlePhase1");
            Assert.True(Count(host, "[added] Lightning") >= 1);
            Assert.True(Count(host, "[added] AlienShotGrav") >= 2);
            Assert.True(Count(host, "[added] AlienShotSlowdownActivate") >= 24);
            // Two landed blocks broken by the refill's breaking dashes count toward the phase's goal.
            host.Run("1 at=50,160\n1 at=136,168\n1 right dash\n15\n1 at=70,160\n1 at=152,168\n1 up dash\n15\n1 at=20,160\n" + Confirms(2) + "30");
            Saw(host, "[flag] set CS_Celestris_FlagPhase2");
            var turrets = All(host, "EyeTurret");
            // Phase 2 wakes both turrets.
            Assert.All(turrets, t => Assert.True((bool)Get(t, "isActive")));
            host.Run(BreakBox);
            // The test takes turrets[0] as the tag-'a' turret: breaking the box turns it off and
            // switches the tag-'b' turret to Spiral.
            Assert.False((bool)Get(turrets[0], "isActive"));
            Assert.Equal("Spiral", Get(turrets[1], "pattern"));
            // The alien tagged 'a' goes with its turret, and the finish cutscene is the B variant.
            Saw(host, "[removed] EyeAlien (60,20)", "[cutscene] start CS_Celestris_FinalBattleFinishB");
            host.Run(Confirms(20));
            Saw(host, "[room] b-00");
            // The NoBaddyHelp completion flag is set in this map, which has no MultiplyPlayer.
            Assert.Contains("FinalBattle_NoBaddyHelp", (IEnumerable<string>)Saved(host, "CelestrisCompletionFlags"));
        }

        [Fact]
        public void D99TurretsWakeBoxesNeedABreakingDashTheLastOneEndsTheBattleAndTheSuicideRoomSendsTheUnreadyAway()
        {
            // Each of the three blocks below uses its own host, and each host is disposed when its
            // block ends.
            using (var host = Start(Grid("gameType='DestroyTurrets' goalEvent='SpecialCutscene_MoonberryBattle' goal='1'") + Box + B("EyeTurret", 40, 20, "tag='a'"),
                Cutscene("CS_Celestris_D99")))
            {
                host.Run("1 at=20,160\n" + Confirms(12));
                Saw(host, "[audio] event:/game/02_old_site/sequence_phone_pickup");
                Assert.True((bool)Get(All(host, "EyeTurret").Single(), "isActive"));
                // Clear resets the refill state, so the next dash is not a breaking dash.
                ModType(host, "DashRefillBlockDestroy").GetMethod("Clear").Invoke(null, null);
                // From x 84, one dash right reaches the box at x 100; the error sound plays and
                // the box stays.
                host.Run("1 at=84,160\n1 right dash\n20");
                Saw(host, "[audio] event:/mitaro/error");
                Assert.Single(All(host, "TurretBreakerBox"));
                // A real breaking dash destroys the box, and the D99 finish sends the player to
                // b-00d.
                host.Run(BreakBox + Confirms(20));
                Saw(host, "[cutscene] start CS_Celestris_D99_Finish", "[room] b-00d");
            }
            using (var host = Start(Grid() + B("EyeTurret", 40, 20), Cutscene("CS_Celestris_SuicideRoom_Start")))
            {
                host.Run("1 at=20,160\n" + Confirms(4));
                // Without the twelve-keys flag, the player is sent out to b-00.
                Saw(host, "[textbox] CC_EVIDENCE02_CELESTRIS_DIALOGUE_SUICIDE_ROOM_KICKOUT", "[room] b-00");
            }
            using (var host = Start(Grid() + Figures() + B("EyeTurret", 40, 20), Cutscene("CS_Celestris_SuicideRoom_Start")))
            {
                // One who found the twelve keys stays: after the entry dialogue the turrets wake and the pieces fall again.
                ((List<string>)Saved(host, "CelestrisCompletionFlags")).Add("CC_Celestris_Found12Keys");
                // Two confirms cover the entry dialogue, and 120 frames give the turret and the
                // figures time to start.
                host.Run("1 at=20,160\n" + Confirms(2) + "120");
                Saw(host, "[textbox] CC_EVIDENCE02_CELESTRIS_DIALOGUE_SUICIDE_ROOM_ENTER");
                Assert.True((bool)Get(All(host, "EyeTurret").Single(), "isActive"));
                Assert.True(Count(host, "[added] TetrisFigure") > 1);
            }
        }

        [Fact]
        public void FinalBattleEndsHappyOnceMultiplyPlayerHasTeleported()
        {
            using var host = Start(Grid("gameType='FinalBattle' goalEvent='SpecialCutscene_FinalBattle' goal='2'") + Box + B("EyeTurret", 40, 20, "tag='a'") +
                B("MultiplyPlayer", 16, 152, "countPlayers='2' positionList='0,0;0,-60'"), Cutscene("CS_Celestris_FinalBattle"));
            // The phase-2 flag of an earlier entry makes the trigger start phase 2; one switch counts a teleport.
            host.Run("1 flag=CS_Celestris_FlagPhase2\n1 at=20,160\n" + Confirms(3) + "1 SwitchCharacters\n60\n" + BreakBox + Confirms(20));
            Saw(host, "[cutscene] start CS_Celestris_FinalBattlePhase2", "[cutscene] start CS_Celestris_FinalBattleFinish", "[textbox] CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART3G", "[room] b-00");
            // The "(" after the name makes the prefix skip longer type names that start with
            // BadelineDummy.
            Assert.Equal(3, Count(host, "[added] BadelineDummy ("));
            // Unlike in phase 1, using the switch leaves the NoBaddyHelp flag unset.
            Assert.DoesNotContain("FinalBattle_NoBaddyHelp", (IEnumerable<string>)Saved(host, "CelestrisCompletionFlags"));
            // The player's own invincibility assist outlives the switch and the room.
            Assert.True(SaveData.Instance.Assists.Invincible);
        }
    }
}
