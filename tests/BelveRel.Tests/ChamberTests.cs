/*
 * Exercises the chamber entities in rooms from Host.Room. E writes each entity's XML, putting
 * Portal/ before bare capitalised names, and T turns one into a trigger strip the room's full
 * height. A test either starts the room as it is or first edits the XML string, filling or
 * clearing solid cells or moving the player. After running input scripts, the tests read the
 * host's log: Sent extracts the PortalController signal lines, Lines and Has count or find
 * prefixes, and entity state comes from fields read through Probe. In every room here, the
 * "reached N" of a signal equals the number of entities listening to that name.
 */
using System;
using System.Linq;
using System.Reflection;
using Monocle;
using Xunit;

using static BelveRel.Tests.Probe;

namespace BelveRel.Tests
{
    /// <summary>Test-chamber elements: holdables, buttons, doors, fields, signals, platforms, turrets, pellets, lemons, Helpy.</summary>
    public class ChamberTests
    {
        /// <summary>
        /// The prefix of a signal line. Sent drops it and the space after it, then removes double
        /// quotes, leaving for example "pg (on) reached 4".
        /// </summary>
        private const string Sig = "[log] Verbose PortalController: signal";
        /// <summary>
        /// Shared by every E call and never reset, so ids keep rising across all tests in the
        /// process and stay unique within each room.
        /// </summary>
        private static int id;
        /// <summary>An entity; a capitalised name without a '/' is a Portal/ one. Single quotes in attrs become double.</summary>
        private static string E(string name, int x, int y, string attrs = "") =>
            $"<entity name=\"{(char.IsUpper(name[0]) && !name.Contains('/') ? "Portal/" : "")}{name}\" id=\"{++id}\" x=\"{x}\" y=\"{y}\" {attrs.Replace('\'', '"')}/>";
        /// <summary>A trigger 8 px wide over the room's height.</summary>
        private static string T(string name, int x, string attrs = "") => E(name, x, 0, "width='8' height='184' " + attrs);
        /// <summary>
        /// Counts lines starting with the prefix, so "[audio]" alone counts every sound.
        /// </summary>
        private static int Lines(Host host, string start) => host.Lines.Count(l => l.StartsWith(start));
        /// <summary>
        /// Host.Room gives the room the name a-00 and its own player, whose XML reads x="16"
        /// y="160"; tests needing another start replace that text in the room string.
        /// </summary>
        private static Host Start(string entities, string triggers = "") => new Host().Start(Host.Room("a-00", entities, triggers));
        /// <summary>
        /// Cast to the game's Player so tests can read Speed and StateMachine.
        /// </summary>
        private static Celeste.Player Player(Host host) => (Celeste.Player)Find(host, "Player");
        /// <summary>
        /// True as soon as any line starts with the prefix, so "[removed] Cube (2" stands for any x
        /// beginning with 2.
        /// </summary>
        private static bool Has(Host host, string start) => host.Lines.Any(l => l.StartsWith(start));
        /// <summary>
        /// Doors keep their open state in the bool isOpened; the cast throws if that member holds
        /// anything else.
        /// </summary>
        private static bool Open(Entity door) => (bool)Get(door, "isOpened");
        /// <summary>The signals sent, as "name (on|off) reached N".</summary>
        private static string[] Sent(Host host) => host.Lines.Where(l => l.StartsWith(Sig)).Select(l => l.Substring(Sig.Length + 1).Replace("\"", "")).ToArray();

        /// <summary>
        /// The generator, the grill and both portal generators all listen to pg, sent by the
        /// trigger around the player's start, which gives reached 4.
        /// </summary>
        [Fact]
        public void CubeIsCarriedThroughAPortalAndTheGeneratorReplacesADeadCube()
        {
            using var host = Start(
                E("Cube", 40, 168) + E("CubeGenerator", 240, 40, "genID='g1' activatedOnStart='false' signalsGet='pg'") + E("Cube", 240, 60, "generatorID='g1'") +
                E("FieldAntiExpropriation_new", 224, 150, "width='32' height='8' signalsGet='pg'") +
                E("PortalGenerator", 100, 160, "direction='Left' signalsGet='pg'") +
                E("PortalGenerator", 180, 100, "direction='Down' orangePortal='true' signalsGet='pg'"),
                E("SignalSendTrigger", 0, 0, "width='32' height='184' signalSend='pg'"));
            // After two frames the generator has dropped its cube at (240,46), exactly once.
            host.Run("2");
            Assert.Equal(1, Lines(host, "[added] Cube (240,46)"));
            // Walking right with grab held for 25 frames picks up the first cube.
            host.Run("8\n25 grab right");
            var cube = Find(host, "Cube");
            Assert.Equal("Holding", Get(cube, "state").ToString());
            // Forty more frames take the player into the red portal; the cube then sits above y
            // 140 and right of x 170, still held.
            host.Run("40 grab right");
            Assert.True(Has(host, "[log] Verbose PortalCustom: player left the red portal"));
            Assert.True(cube.Y < 140 && cube.X > 170 && Get(cube, "state").ToString() == "Holding");
            // One frame later the cube's Speed.X reads exactly 90.
            host.Run("1");
            Assert.Equal(90f, ((Microsoft.Xna.Framework.Vector2)Get(cube, "Speed")).X);
            // The signal started the generator and the grill: the generator's cube died in the grill and a new one dropped.
            Assert.Equal(new[] { "pg (on) reached 4" }, Sent(host));
            // The added line already matched the first drop checked earlier, so the removal of a
            // cube at an x beginning with 2 is what shows the replacement.
            Assert.True(Has(host, "[added] Cube (240,46)") && Has(host, "[removed] Cube (2"));
        }

        /// <summary>
        /// The cube rests on ButtonNormal, so b1 reaches its four listeners at the start; the walk
        /// then passes the other senders in turn.
        /// </summary>
        [Fact]
        public void ButtonsPushButtonsAndTriggersSendSignalsToDoorsAndIndicators()
        {
            using var host = Start(
                E("Cube", 100, 160) + E("ButtonNormal", 100, 156, "signalSend='b1'") +
                E("Door", 140, 156, "signalsGet='b1'") + E("SignalLine", 100, 120, "width='16' height='8' signalsGet='b1'") +
                E("SignalPoint", 120, 120, "signalsGet='b1'") + E("SignalDetector", 130, 120, "signalsGet='b1' image='markerActive1'") +
                E("PushButton", 20, 160, "signalSend='p1'") + E("ButtonOneUse", 60, 156, "signalSend='o1'") +
                E("ButtonTimer", 80, 156, "signalSend='t1' period='0.3'") +
                E("Door", 300, 156, "signalsGet='p1;o1' activations='2'") + E("DoorDisplay", 290, 120),
                E("SignalSendDelayedTrigger", 180, 0, "width='16' height='184' signalSend='dl' delay='0.5' oneUse='false'") +
                E("SignalSendMovingTrigger", 210, 0, "width='16' height='184' signalSend='mv' dx='-30'"));
            // Ten frames, then a three-frame talk presses the PushButton beside the player; p1
            // leaves the two-activation door one short.
            host.Run("10\n3 talk\n5");
            // The second door is reached through the DoorDisplay's door field.
            var door2 = (Entity)Get(Find(host, "DoorDisplay"), "door");
            Assert.Equal(1, Get(door2, "GetCountActivationsRest"));
            // The 160-frame walk passes ButtonOneUse, ButtonTimer and both triggers. The timer's
            // 0.3 s period ends within the run, giving its off, and dl, entered first at x 180 but
            // held 0.5 s, is logged after mv at x 210.
            host.Run("160 right\n40");
            Assert.Equal(new[] { "b1 (on) reached 4", "p1 (on) reached 1", "o1 (on) reached 1", "t1 (on) reached 0", "t1 (off) reached 0",
                "mv (on) reached 0", "dl (on) reached 0" }, Sent(host));
            // p1 and o1 are the two activations of the door at 300, and b1 opens the one at 140.
            Assert.True(Open(door2) && Open(Find(host, "Door")));
            // The line and point light on b1; the detector also listens to b1 but reports
            // is_activated false.
            Assert.Equal(new object[] { true, true, false }, new[] { "SignalLine", "SignalPoint", "SignalDetector" }.Select(t => Get(Find(host, t), "is_activated")));
            // The moving trigger has shifted by its dx of -30, from 210 to 180.
            Assert.Equal(180f, Find(host, "SignalSendMovingTrigger").X);
            // Entered again, the delayed trigger waits its delay once more and sends once.
            host.Run("1 at=150,160\n1 at=188,160\n20");
            Assert.Equal(1, Sent(host).Count(s => s.StartsWith("dl")));
            host.Run("40");
            Assert.Equal(2, Sent(host).Count(s => s.StartsWith("dl")));
        }

        /// <summary>
        /// The companion door at 200 opens for a player carrying a cube within its radius of 100,
        /// and the special button then leaves every door open.
        /// </summary>
        [Fact]
        public void CompanionDoorOpensForACarrierAndTheJailButtonSoftlocksDoorsOpen()
        {
            using var host = Start(
                E("Cube", 30, 168) + E("DoorCompanion", 200, 156, "radius='100'") +
                E("PushButtonSpecial", 120, 160, "command='R14_gaybabyjail' talkType='#ignore'") + E("Door", 300, 156, "signalsGet='c'"),
                T("SignalSendTrigger", 140, "signalSend='c'"));
            // Ten frames grabbing the cube at 30, then 60 frames walking right with it.
            host.Run("10 grab\n60 grab right");
            var door = Find(host, "DoorCompanion");
            Assert.True(Open(door));
            // One frame without grab held, and the door reads closed again.
            host.Run("1");
            Assert.False(Open(door));
            // Walking on, a three-frame talk uses the special button at 120, then the trigger at
            // 140 sends c on the way right.
            host.Run("10 right\n3 talk\n30 right");
            Assert.Contains("[flag] set R14_gaybabyjail_opened", host.Lines);
            // The first signal is left out; after it comes only c, to its one listening door.
            Assert.Equal(new[] { "c (on) reached 1" }, Sent(host).Skip(1));
            // Every entity whose type name starts with Door, the companion door included, is open
            // afterwards.
            Assert.True(host.Runner.Level.Entities.OfType<Entity>().Where(e => e.GetType().Name.StartsWith("Door")).All(Open));
        }

        /// <summary>
        /// The period is 3 s: after 5 frames, a talk and 150 frames (2.5 s), the point is still
        /// lit.
        /// </summary>
        [Fact]
        public void ATimerPushButtonSendsItsSignalForItsPeriod()
        {
            using var host = Start(E("PushButtonTimer", 20, 160, "signalSend='pt' period='3'") +
                E("SignalPoint", 60, 120, "signalsGet='pt'"));
            host.Run("5\n3 talk\n150");
            Assert.True((bool)Get(Find(host, "SignalPoint"), "is_activated"));
            // Forty-five more frames pass the 3 s mark, and the off follows the on.
            host.Run("45");
            Assert.Equal(new[] { "pt (on) reached 1", "pt (off) reached 1" }, Sent(host));
            // Ticks at 2.25, 1.5, 1 and 0.5 s left.
            Assert.Equal(4, Lines(host, "[audio] event:/portal/Button TickTock"));
            // One arm sound on the press and one at the timeout.
            Assert.Equal(2, Lines(host, "[audio] event:/portal/Button Arm"));
        }

        /// <summary>
        /// Three rooms: the grill removes a portal and the signalled bounce field launches the
        /// player, a laser kills until switched off while the glass breaks, and turret shots break
        /// glass.
        /// </summary>
        [Fact]
        public void FieldsRemovePortalsLaunchKillAndGlassBreaks()
        {
            // The trigger around the start sends pg, which makes both portals and switches on the
            // second bounce field.
            using (var host = Start(
                E("PortalGenerator", 200, 100, "direction='Left' signalsGet='pg'") +
                E("PortalGenerator", 280, 100, "direction='Down' orangePortal='true' signalsGet='pg'") +
                E("FieldAntiExpropriation_new", 60, 100, "width='8' height='68' active='true'") +
                E("FieldBounce_new", 90, 100, "width='8' height='68'") + E("FieldBounce_new", 120, 100, "width='8' height='68' signalsGet='pg'"),
                E("SignalSendTrigger", 0, 0, "width='32' height='184' signalSend='pg'")))
            {
                // After 72 frames walking right, crossing the active grill at 60 has removed the
                // orange portal at (280,100).
                host.Run("5\n72 right");
                Assert.Contains("[removed] PortalCustom (280,100)", host.Lines);
                // The inactive field at 90 lets the player pass; the one at 120, activated by the signal, launches.
                Assert.True(Player(host).StateMachine.State == 7 && Player(host).Speed.X < -100 && Player(host).Speed.Y < 0 && Player(host).X > 100);
            }
            // A laser at 60 that the off signal deactivates, and glass at 150 that the trigger at
            // 100 breaks with damage 2.
            using (var host = Start(
                E("FieldLaser", 60, 100, "width='8' height='68' signalDeactivate='off'") + E("FieldGlass", 150, 100, "width='8' height='68' glassID='g'"),
                T("GlassBrokeTrigger", 100, "glassID='g' damage='2'") + T("SignalSendTrigger", 0, "signalSend='off' coversScreen='true' flagOnly='f'")))
            {
                // Exactly one death over the run means the first walk into the laser kills only
                // once; after the respawn, flag f makes the covering trigger send off, so the
                // second walk reaches the glass trigger.
                host.Run("60 right\n40\n1 flag=f\n5\n70 right");
                Assert.Equal(1, Lines(host, "[death] Player"));
                Assert.Contains("[removed] FieldGlass (150,100)", host.Lines);
            }
            // Glass at x 50 stands between the turret at 80 and the player at 16.
            using (var host = Start(E("Turret", 80, 160, "scatter='0.02' scatterBullets='0'") + E("FieldGlass", 50, 120, "width='8' height='48'")))
            {
                // Within 4 s the turret's shots break the glass and kill the player.
                host.Run("240");
                Assert.True(Has(host, "[removed] FieldGlass") && Has(host, "[death] Player"));
            }
        }

        [Fact]
        public void PlatformsMoveOnSignalsAndCarryThePlayer()
        {
            // One signal, m1, drives the straight, old and track platforms and the root of tree
            // group t, while group u is started by its own trigger.
            string room = Host.Room("a-00",
                E("MovingPlatform", 10, 120, "width='32' height='8' dx='64' dy='0' speed='60' signalsGet='m1'") +
                E("MovingPlatform_old", 200, 40, "width='16' height='8' dy='32' speed='60' type='Infinite Move' signalsGet='m1'") +
                E("MovingPlatformTree", 166, 60, "width='16' height='8' group='t' step='1' direction='Left'") +
                E("MovingPlatformTree", 150, 60, "width='16' height='8' group='t' step='0' direction='Left' distance='16' speed='60' signalsGet='m1'") +
                E("MovingPlatformTree", 150, 20, "width='16' height='8' group='u' step='0' direction='Up' distance='16'") +
                E("TrackPlatform", 250, 140, "width='16' height='8' dy='-40' speed='30' type='EndPoint' signalsGet='m1'"),
                E("SignalSendTrigger", 0, 0, "width='60' height='184' signalSend='m1'") +
                E("MovingPlatformTreeActivateTrigger", 0, 0, "width='60' height='184' groupList='u'") +
                E("MovingPlatformSetSpeedTrigger", 240, 110, "width='40' height='8' platformSpeed='120'"));
            // Moves the player from (16,160) to (24,112), onto the 32 px platform at (10,120).
            using var host = new Host().Start(room.Replace("x=\"16\" y=\"160\"", "x=\"24\" y=\"112\""));
            host.Run("1");
            var trees = host.Runner.Level.Entities.Where(e => e.GetType().Name == "MovingPlatformTree").ToList();
            // The child, listed before its root, waits for the root to slide out.
            Assert.Equal(new[] { false, true, true }, trees.Select(t => t.Collidable));
            // Group u has not moved after one frame, although the player stands in its activation
            // trigger.
            Assert.Equal(20f, trees[2].Y);
            float oldY = Find(host, "MovingPlatform_old").Y;
            host.Run("90");
            // After 1.5 s the platform has gone from x 10 by 64 to 74, its end. The player rode
            // along to x 81, the child stays at 166, and the track platform has risen its 40 px
            // from 140 to 100, its speed raised to 120 by the set-speed trigger it passed.
            Assert.Equal(new[] { 74f, 81f, 166f, 100f, 120f }, new[] { Find(host, "MovingPlatform").X, Player(host).X, trees[0].X,
                Find(host, "TrackPlatform").Y, (float)Get(Find(host, "TrackPlatform"), "speed") });
            // The child is now solid, and the old platform has moved on m1.
            Assert.True(trees[0].Collidable && oldY != Find(host, "MovingPlatform_old").Y);
        }

        [Fact]
        public void TurretsFireAtThePlayerWhileTheShotTriggerAndTheCompanionDoNot()
        {
            // Each turret type, placed facing left, sounds its alarm, brings up the life bar and
            // kills the player within 3 s.
            foreach (var t in new[] { "Portal/Turret", "Portal/Turret_new" })
                using (var host = Start(E(t, 80, 160, "left='true' scatter='0.02' scatterBullets='0'")))
                {
                    host.Run("180");
                    Assert.True(Has(host, "[audio] event:/portal/turrets/alarm") && Has(host, "[added] LifeUI") && Has(host, "[death] Player"));
                }
            // A companion at 50 sits between the turret at 80 and the player, with the
            // shot-destroy trigger at 60: bullets are fired, but no death or life bar follows.
            using (var host = Start(E("Turret", 80, 160) + E("TurretCompanion", 50, 160),
                E("TurretShotDestroyTrigger", 60, 100, "width='8' height='84'")))
            {
                host.Run("90");
                Assert.True(Has(host, "[added] TurretBullet") && !Has(host, "[death]") && !Has(host, "[added] LifeUI"));
            }
            // A shot the trigger takes does not also crack the glass it is in.
            using (var host = Start(E("Turret", 100, 162, "scatter='0.02' scatterBullets='0'") + E("FieldGlass", 90, 100, "width='8' height='68'"),
                E("TurretShotDestroyTrigger", 80, 0, "width='40' height='184'")))
            {
                host.Run("150");
                Assert.True(Has(host, "[removed] TurretBullet") && !Has(host, "[removed] FieldGlass"));
            }
            // Thrown left under a low ceiling, a turret settles tilted; its laser and bullets still go at the player.
            string room = Host.Room("a-00", E("Turret", 100, 162, "left='false' scatterBullets='0'"));
            // Taking each solids row as 40 cells plus a newline, 8 characters past "<solids>" plus
            // 17*41 is the start of row 17; overwriting its 40 cells makes a ceiling at y 136 to
            // 144.
            int ceiling = room.IndexOf("<solids>") + 8 + 17 * 41;
            using (var host = new Host().Start(room.Remove(ceiling, 40).Insert(ceiling, new string('1', 40))))
            {
                // Walking right into the turret with grab held, then 5 frames left with grab, then
                // 40 frames to settle: its angle is under 3 and its state is Normal.
                host.Run("80 grab right\n5 grab left\n40");
                var turret = Find(host, "Turret");
                Assert.True((float)Get(turret, "angle") < 3f && Get(turret, "turret_state").ToString() == "Normal");
                // The player is placed 50 px left of it on the floor and dies within a second.
                host.Run($"1 at={(int)turret.X - 50},168\n60");
                Assert.True(Has(host, "[death] Player"));
            }
            // Spun round a full turn by a lemon, a turret whose shot angle is still the first one sees a player in its cone.
            using (var host = Start(E("Turret_new", 69, 162, "radius='40'"), E("WeaponSetTrigger", 0, 0, "width='40' height='184' leftClick='Lemon'")))
            {
                // A lemon is fired from inside the weapon trigger, 2.5 s pass, then the player at
                // (230,168) sets off the alarm.
                host.Run("5\n1 PortalShot\n150\n1 at=230,168\n10");
                Assert.True(Has(host, "[audio] event:/portal/turrets/alarm"));
            }
        }

        [Fact]
        public void ATurretFallingOutDiesAndADeadCompanionKillsThePlayer()
        {
            // string.Replace changes every run of 40 solid cells, so each all-solid row gets an
            // open cell at column 10 (x 80 to 88), and the turret at 84 drops through the floor.
            using (var host = new Host().Start(Host.Room("a-00", E("Turret", 84, 100)).Replace(new string('1', 40), new string('1', 10) + "0" + new string('1', 29))))
            {
                host.Run("90");
                // It plays its fizzler line and is removed; the space after Turret in the prefix
                // keeps TurretBullet and similar names from matching.
                Assert.True(Has(host, "[audio] event:/portal/turrets/voice/turret_fizzler_1") && Has(host, "[removed] Turret "));
            }
            // Knocked over, a turret is counted as it shuts down, and not again when a grill then fizzles it.
            foreach (var t in new[] { "Turret", "Turret_new" })
                using (var host = Start(E(t, 30, 162, "left='false'") + E("FieldAntiExpropriation_new", 0, 160, "width='320' height='8' signalsGet='z'") +
                    E("ChallengeWindow", 280, 40, "enabled='true' challengeID='dt' goaltype='DestroyedTurrets'"),
                    T("SignalSendTrigger", 0, "signalSend='z' coversScreen='true' flagOnly='f'")))
                {
                    // The challenge is started by its flag, a grab-walk knocks the turret over,
                    // 200 frames let it shut down, and then flag f switches on the grill across
                    // the floor beneath it.
                    host.Run("1 flag=PORTAL_START_CHALLENGE_dt\n8 grab right\n200\n1 flag=f\n40");
                    Assert.True(Has(host, "[audio] event:/portal/turrets/voice/turret_disabled") && Has(host, "[audio] event:/portal/turrets/voice/turret_fizzler_1"));
                    // The counter named by challengeID dt must read 1 after both the shutdown and
                    // the fizzle.
                    Assert.Equal(1, host.Runner.Level.Session.GetCounter("dt"));
                }
            // A companion above an active grill: the player dies within a second.
            using (var host = Start(E("TurretCompanion", 100, 120) +
                E("FieldAntiExpropriation_new", 90, 150, "width='20' height='8' active='true'")))
            {
                host.Run("60");
                Assert.True(Has(host, "[death] Player"));
            }
            // The final trigger holds the companion and the silent one the player, and both scenes
            // start within 5 frames.
            using (var host = Start(E("TurretCompanion", 100, 160),
                E("TurretCompanionFinalTrigger", 90, 140, "width='20' height='28'") + E("TurretCompanionSilentTrigger", 0, 0, "width='40' height='184'")))
            {
                host.Run("5");
                Assert.True(Has(host, "[cutscene] start CS_A15_TurretCompanionFinal") && Has(host, "[cutscene] start CS_A15_TurretCompanionSilent"));
            }
            // A companion far from the player says one lost line; the next waits a full period.
            using (var host = Start(E("TurretCompanion", 300, 160)))
            {
                // One second yields exactly one audio line of any kind.
                host.Run("60");
                Assert.Equal(1, Lines(host, "[audio]"));
            }
            // Two companions in the final trigger at once start one scene.
            using (var host = Start(E("TurretCompanion", 100, 160) + E("TurretCompanion", 104, 160), E("TurretCompanionFinalTrigger", 90, 140, "width='20' height='28'")))
            {
                // Companions at 100 and 104 both stand in the trigger, yet only one start line is
                // logged.
                host.Run("5");
                Assert.Equal(1, Lines(host, "[cutscene] start CS_A15_TurretCompanionFinal"));
            }
        }

        [Fact]
        public void PelletsBounceBreakBlocksAndReachTheirCatcher()
        {
            // A slow pellet turns back off a barrier once instead of sticking in it.
            using (var slow = Start(E("Pellet", 40, 60, "direction='Left' shotSpeed='30' period='4'") + E("PelletShotBarrier", 100, 40, "width='8' height='40' vertical='true'")))
            {
                // Within 250 frames, a shot is removed at an x beginning with 2.
                slow.Run("250");
                Assert.True(Has(slow, "[removed] PelletShot (2"));
            }
            // The pellet at (40,120) feeds the catcher at 280, which sends p1 to the door and the
            // upgraded launcher, giving reached 2. The other launchers are paired with a breakable
            // block, a barrier and a barrier that shortens a shot's life.
            using var host = Start(
                E("Pellet", 40, 120, "direction='Left'") + E("PelletGet", 280, 120, "direction='Left' signalSend='p1'") +
                E("Door", 200, 156, "signalsGet='p1'") + E("PelletDisplay", 30, 100) +
                E("Pellet", 150, 80, "direction='Down'") + E("PelletDestructiveBlock", 150, 20) +
                E("Pellet", 60, 40, "direction='Left'") + E("PelletShotBarrier", 100, 20, "width='8' height='40' vertical='true'") +
                E("PelletUpgraded", 250, 20, "direction='Up' rotateSpeed='90' signalsGet='p1' dontActivateOnStart='true'") +
                E("Pellet", 300, 60, "direction='Right'") + E("PelletDisappearBarrier", 260, 50, "width='8' height='20' shotSetTTL='0.1'"));
            // The display's pellet object is read by field name, and GetDisplayRow is invoked on
            // it by reflection with "Seconds" and "00".
            var pellet = Get(Find(host, "PelletDisplay"), "pellet");
            Func<object> row = () => pellet.GetType().GetMethod("GetDisplayRow").Invoke(pellet, new object[] { "Seconds", "00" });
            host.Run("40");
            // After 40 frames the row reads "11", the block is broken, and a shot has been removed
            // at an x beginning with 25.
            Assert.Equal("11", row());
            Assert.True(Has(host, "[removed] PelletDestructiveBlock") && Has(host, "[removed] PelletShot (25"));
            // Sixty more frames: a shot leaves at a negative x, the door is open, and the row
            // reads "**".
            host.Run("60");
            Assert.True(Has(host, "[removed] PelletShot (-") && Open(Find(host, "Door")));
            Assert.Equal(new[] { "p1 (on) reached 2" }, Sent(host));
            Assert.Equal("**", row());
            host.Run("30");
            // Started by p1, the upgraded launcher has turned past π/2 + 0.3 rad within half a
            // second.
            float angle = (float)Get(Find(host, "PelletUpgraded"), "angle");
            Assert.True(angle > MathF.PI / 2 + 0.3f, $"upgraded launcher turns toward the player: {angle}");
        }

        [Fact]
        public void LemonsExplodeAndAreLimitedAndHelpyFinishes()
        {
            // Within the weapon trigger the player fires lemons; the prevent trigger covers both
            // spinners and the limiter has a step of 0.5.
            using (var host = Start(
                E("spinner", 50, 150) + E("spinner", 60, 140, "dust='true'") + E("BelveRel/ExplosiveLemonLimiter", 0, 0, "step='0.5'"),
                E("WeaponSetTrigger", 0, 0, "width='40' height='184' leftClick='Lemon'") +
                E("LemonExplodePreventTrigger", 40, 100, "width='60' height='84' spinner='true'")))
            {
                // Of three lemon shots, each followed by one frame, two explode and the error
                // sound plays, so one is refused.
                host.Run("5\n1 PortalShot\n1\n1 PortalShot\n1\n1 PortalShot\n20");
                Assert.Equal(2, Lines(host, "[audio] event:/new_content/game/10_farewell/puffer_splode"));
                Assert.Contains("[audio] event:/mitaro/error", host.Lines);
                // Split(' ')[1] takes the type name from each removal starting with C; the only
                // one is CrystalStaticSpinner.
                Assert.Equal(new[] { "CrystalStaticSpinner" }, host.Lines.Where(l => l.StartsWith("[removed] C")).Select(l => l.Split(' ')[1]));
            }
            // A lemon meeting a wall and the floor in one frame explodes once.
            string corner = Host.Room("a-00", triggers: E("WeaponSetTrigger", 0, 0, "width='40' height='184' leftClick='Lemon'"));
            // Row 20, column 9: one solid cell at x 72 to 80 and y 160 to 168, on the floor's
            // edge, with the player moved from x 16 to 22.
            int tile = corner.IndexOf("<solids>") + 8 + 20 * 41 + 9;
            using (var host = new Host().Start(corner.Remove(tile, 1).Insert(tile, "1").Replace("x=\"16\"", "x=\"22\"")))
            {
                host.Run("5\n1 PortalShot\n40");
                // The lemon meets the wall and the floor at once but explodes only once.
                Assert.Equal(1, Lines(host, "[audio] event:/new_content/game/10_farewell/puffer_splode"));
            }
            using (var host = Start(
                E("BelveRel/HelpyRobot", 100, 60, "width='64' height='16' signalSendOnFinish='hf'") + E("BelveRel/HelpyShot", 200, 20, "helpyRobotTrace='true'") +
                E("PushButtonSpecial", 20, 160, "command='fusion_genshot_right' talkType='#ignore'") +
                E("BelveRel/HelpyBasket", 30, 140, "width='24' height='28' signalSend='hb'")))
            {
                // A three-frame talk uses the special button's command, and 2.5 s later, the first
                // signal aside, hf goes out before hb, both without listeners, and the robot has
                // been removed.
                host.Run("3 talk\n150");
                Assert.Equal(new[] { "hf (on) reached 0", "hb (on) reached 0" }, Sent(host).Skip(1));
                Assert.Contains("[removed] HelpyRobot (100,60)", host.Lines);
            }
            using (var host = Start(E("BelveRel/HelpyShot", 200, 100, "helpyRobotTrace='true'") +
                E("BelveRel/HelpySpikes", 180, 150, "width='40' height='30'")))
            {
                // The player dies within 1.5 s.
                host.Run("90");
                Assert.True(Has(host, "[death] Player"));
            }
            // A Helpy pellet has no launcher to tell, and a catcher still takes it.
            using (var host = new Host().Start(Host.Room("a-00", E("BelveRel/HelpyRobot", 100, 152, "width='64' height='16'") +
                E("PelletGet", 188, 155, "direction='Left' signalSend='pg'")).Replace("x=\"16\"", "x=\"200\"")))
            {
                // The robot's pellet reaches the catcher, and pg goes out with no listeners.
                host.Run("30");
                Assert.Equal(new[] { "pg (on) reached 0" }, Sent(host));
            }
            using (var host = Start(E("BelveRel/HelpyRobot", 100, 152, "width='64' height='16'")))
            {
                // No pellet shot appears in half a second; with the player at (200,168), the robot
                // kills them within another half second.
                host.Run("30");
                Assert.Equal(0, Lines(host, "[added] PelletShot"));
                host.Run("1 at=200,168\n30");
                Assert.True(Has(host, "[death] Player"));
            }
        }

        [Fact]
        public void SmallTriggersCancelWallJumpsRemoveTheoAndDamage()
        {
            // Replace hits every empty row followed by a newline, so column 10 becomes solid from
            // the top down to the floor: a wall at x 80 to 88, with the player moved to x 70
            // beside it.
            string wall = Host.Room("a-00", triggers: E("BelveRel/WallJumpCancelTrigger", 0, 0, "width='80' height='184'"));
            wall = wall.Replace(new string('0', 40) + "\n", new string('0', 10) + "1" + new string('0', 29) + "\n").Replace("x=\"16\"", "x=\"70\"");
            // The last run shows the hook was given back when the level before ended with the player inside.
            foreach (bool cancel in new[] { false, true, false })
                using (var host = new Host().Start(cancel ? wall : wall.Replace("BelveRel/WallJumpCancelTrigger", "Nothing")))
                {
                    // Run right into the wall, jump, keep going right, jump again. Without the
                    // trigger the wall jump sends the player left; with it, Speed.X stays at or
                    // above 0.
                    host.Run("10 right\n1 right jump\n3 right\n1 right jump");
                    Assert.Equal(cancel, Player(host).Speed.X >= 0);
                }
            using (var host = Start(E("theoCrystal", 30, 168) + E("theoCrystal", 200, 168),
                T("BelveRel/KillTheoIfLeftTrigger", 100) + T("BelveRel/TakeDamageTrigger", 140, "damage='1'")))
            {
                // Walking right, the first two removals are the theo at 30, left behind, and then
                // the trigger at 100 itself; the damage trigger at 140 then brings up the life bar
                // and a death follows.
                host.Run("100 right");
                Assert.Equal(new[] { "[removed] TheoCrystal (30,168)", "[removed] KillTheoIfLeftTrigger (100,0)" }, host.Lines.Where(l => l.StartsWith("[removed]")).Take(2));
                Assert.True(Has(host, "[added] LifeUI") && Has(host, "[death] Player"));
            }
        }

        [Fact]
        public void DoorsCountActivationsFromCommaOrSemicolonListsAndMovingTriggersSendOff()
        {
            // A player caught inside a closing fat door is put out on the side of their center and can walk away.
            using (var caught = Start(E("Door", 100, 156, "fat='true' opened='true' signalsGet='d'"), T("SignalSendTrigger", 96, "signalSend='d'")))
            {
                // Teleported to x 99, inside the trigger at 96, the player is in the doorway as it
                // closes; 20 frames walking left then take them past x 80.
                caught.Run("5\n1 at=99,168\n5\n20 left");
                Assert.True(!Open(Find(caught, "Door")) && Player(caught).X < 80);
            }
            // The door needs two activations from a or b; the senders are a plain a, the one name
            // x;b, and a moving a.
            using var host = Start(E("Door", 300, 156, "signalsGet='a,b' activations='2'"),
                T("SignalSendTrigger", 40, "signalSend='a'") +
                T("SignalSendTrigger", 80, "signalSend='x;b'") +
                T("SignalSendMovingTrigger", 120, "signalSend='a' dx='40'"));
            var door = Find(host, "Door");
            // Twenty-five frames bring in only a, one of the two activations.
            host.Run("25 right");
            Assert.False(Open(door));
            // x;b, sent as a single name, still counts for b: the door opens and its sprite is in
            // an open animation.
            host.Run("20 right");
            Assert.True(Open(door));
            Assert.StartsWith("open", ((Sprite)Get(door, "sprite")).CurrentAnimationID);
            // The moving trigger sends a again, leaving -1 activations to go.
            host.Run("30 right");
            Assert.Equal(-1, Get(door, "GetCountActivationsRest"));
            // Its later off brings the count back to 0, and the door stays open.
            host.Run("30 right");
            Assert.Equal(new[] { "a (on) reached 1", "x;b (on) reached 1", "a (on) reached 1", "a (off) reached 1" }, Sent(host));
            Assert.True(Open(door) && (int)Get(door, "GetCountActivationsRest") == 0);
        }

        [Fact]
        public void LemonPreventListsScaleOnlyTheNamedKinds()
        {
            // With explodePowerKoef 0, naming cube covers the free cube, which stays within 10 px;
            // naming cubeOnButton does not cover it, so the blast moves it more than 10 px.
            foreach (var (kind, pushed) in new[] { ("cubeOnButton", true), ("cube", false) })
                using (var host = Start(E("Cube", 60, 168),
                    E("WeaponSetTrigger", 0, 0, "width='40' height='184' leftClick='Lemon'") +
                    E("LemonExplodePreventTrigger", 40, 100, $"width='60' height='84' explodePowerKoef='0' {kind}='true'")))
                {
                    host.Run("5\n1 PortalShot\n20");
                    Assert.Equal(pushed, Math.Abs(Find(host, "Cube").X - 60) > 10);
                }
        }

        [Fact]
        public void ALauncherWaitsItsDelayAfterItsShotExpires()
        {
            // A period of 0.25 s and a delay of 0.5 s give three shots in 100 frames, about 1.67
            // s.
            using var host = Start(E("Pellet", 100, 60, "direction='Left' period='0.25' delay='0.5'"));
            host.Run("100");
            Assert.Equal(3, Lines(host, "[added] PelletShot"));
        }
    }
}
