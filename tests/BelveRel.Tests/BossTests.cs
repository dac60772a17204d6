/*
 * Drives the boss entities through a Host. Each test writes a room as level XML, starts the host
 * on it and feeds it input scripts: frame counts with held inputs, nail swings, teleports (at=) or
 * flags. It then checks the host's log lines and fields read through Probe. Log prefixes such as
 * [audio], [cutscene], [added], [removed], [flag] and [death] carry the evidence, and comparing
 * the indexes of lines in host.Lines checks the order of events. Room lays out the solids, Pos,
 * Attack and Count read the log, and Find and All come from the static import of Probe.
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
    /// <summary>The boss fights: Marmu in its two forms, the Radiance with its cutscenes and spikes, the shadow line.</summary>
    public class BossTests
    {
        /// <summary>A 320x184 room (floor at y 168, player at (16,168)); extra solid cells as (column, row) rectangles.</summary>
        private static string Room(string entities, string triggers = "", params (int c0, int r0, int c1, int r1)[] walls)
        {
            // Builds 23 rows of 40 cells, 8 px each, giving 320x184; rows 21 and 22 are floor, so
            // the floor's top is at y 168. Because && binds tighter than ||, a cell is solid when
            // it lies on a rectangle's left or right column within its rows, or on its top or
            // bottom row within its columns, so each rectangle is only an outline. For example,
            // (4,2,29,14) draws a hollow box from x 32 to 240 and y 16 to 120, while (3,0,3,20)
            // collapses to one column: a wall at x 24 to 32 reaching the floor.
            var rows = Enumerable.Range(0, 23).Select(r => Enumerable.Range(0, 40).Select(c =>
                r >= 21 || walls.Any(w => (c == w.c0 || c == w.c1) && r >= w.r0 && r <= w.r1 || (r == w.r0 || r == w.r1) && c >= w.c0 && c <= w.c1) ? '1' : '0'));
            // Rows go into the solids block one per line, and the player is always placed at
            // (16,168). Entities and triggers are pasted in unescaped, so callers pass ready-made
            // XML.
            return "<level name=\"a-00\" x=\"0\" y=\"0\" width=\"320\" height=\"184\"><solids>" + string.Join("\n", rows.Select(r => new string(r.ToArray()))) +
                $"</solids><entities><entity name=\"player\" id=\"0\" x=\"16\" y=\"168\"/>{entities}</entities><triggers>{triggers}</triggers></level>";
        }

        /// <summary>
        /// Casts whatever Probe.Get returns; since that is an object, T must be the stored type
        /// exactly, and reading a boxed float as int throws InvalidCastException.
        /// </summary>
        private static T Get<T>(object o, string field) => (T)Probe.Get(o, field);
        private static Vector2 Pos(string line)
        {
            // Takes the coordinate pair after the last '(' of a log line: "[added]
            // HKRadianceParticle (100.5,60)" yields "100.5,60" and so (100.5, 60). Invariant
            // culture keeps '.' as the decimal point on any locale; a line with no '(' hands its
            // whole text to float.Parse, which throws.
            float[] xy = line.Substring(line.LastIndexOf('(') + 1).TrimEnd(')').Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new Vector2(xy[0], xy[1]);
        }
        /// <summary>
        /// Matches the added lines of the three Radiance attack kinds; the space after the type
        /// name keeps longer type names that share the prefix from counting.
        /// </summary>
        private static bool Attack(string line) => new[] { "Beam", "Sword", "AttractiveBullet" }.Any(a => line.StartsWith("[added] HKRadiance" + a + " "));
        /// <summary>
        /// A prefix match, so a short prefix such as "[cutscene] start" counts every cutscene start
        /// in the log.
        /// </summary>
        private static int Count(Host host, string line) => host.Lines.Count(l => l.StartsWith(line));

        // A slow, weightless Marmu within the nail's reach of the player.
        private const string NearMarmu = "<entity name=\"BelveRel/HKBossMarmu\" id=\"1\" x=\"38\" y=\"146\" countHits=\"3\" gravity=\"0\" maxSpeed=\"1\"/>";

        /// <summary>
        /// The boss needs three hits: after two swings the start sound has played once and the
        /// voice once per hit, but no death cutscene has started.
        /// </summary>
        [Fact]
        public void MarmuCountsNailHitsAndTheLastStartsTheDieCutsceneThatRemovesIt()
        {
            using var host = new Host().Start(Room(NearMarmu));
            // Each SwingButton line is a separate one-frame press, with idle frames in between;
            // the first comes after 10 frames.
            host.Run("10\n1 SwingButton\n14\n1 SwingButton\n14");
            Assert.Equal(1, Count(host, "[audio] event:/hk/marmu_start"));
            Assert.Equal(2, Count(host, "[audio] event:/hk/marmu_voice"));
            Assert.DoesNotContain("[cutscene] start HKBossMarmu_DieCutscene", host.Lines);
            // The third swing ends the fight, and 600 frames, ten seconds at 60 frames a second,
            // give the cutscene time to finish.
            host.Run("1 SwingButton\n600");
            var l = host.Lines;
            // The removal must fall between the cutscene's start and end, so the cutscene itself
            // takes the boss out of the level.
            Assert.True(l.IndexOf("[cutscene] start HKBossMarmu_DieCutscene") < l.IndexOf("[removed] HKBossMarmu (39,145)"));
            Assert.True(l.IndexOf("[removed] HKBossMarmu (39,145)") < l.IndexOf("[cutscene] end HKBossMarmu_DieCutscene"));
            // Afterwards more than 100 particles have been added, no one has died, and the player
            // is back in the normal state rather than left in a cutscene state.
            Assert.True(Count(host, "[added] HKRadianceParticle") > 100);
            Assert.Equal(0, host.Runner.Level.Session.Deaths);
            Assert.Equal(Player.StNormal, host.Runner.Level.Tracker.GetEntity<Player>().StateMachine.State);
        }

        /// <summary>
        /// The same three hits, then a one-frame pause 20 frames into the cutscene skips it; the
        /// log marks the end as skipped and the boss is removed anyway.
        /// </summary>
        [Fact]
        public void ASkippedMarmuDieCutsceneStillRemovesTheBoss()
        {
            using var host = new Host().Start(Room(NearMarmu));
            host.Run("10\n1 SwingButton\n14\n1 SwingButton\n14\n1 SwingButton\n20\n1 pause\n5");
            Assert.Contains("[cutscene] end HKBossMarmu_DieCutscene (skipped)", host.Lines);
            Assert.Contains("[removed] HKBossMarmu (39,145)", host.Lines);
            // Standing half a second at (40,160), next to where the boss was, adds no death.
            host.Run("1 at=40,160\n30");
            Assert.Equal(0, host.Runner.Level.Session.Deaths);
        }

        /// <summary>
        /// Placed with activateByPlayer false, the boss waits for the flag go instead of the
        /// player.
        /// </summary>
        [Fact]
        public void MarmuWokenByItsFlagFiresTheTouchSwitchesItPassesAndDiesWhenAllHaveFired()
        {
            using var host = new Host().Start(Room("<entity name=\"BelveRel/HKBossMarmu\" id=\"1\" x=\"200\" y=\"100\" activateByPlayer=\"false\" flagStart=\"go\"/>" +
                "<entity name=\"touchSwitch\" id=\"2\" x=\"200\" y=\"120\"/><entity name=\"touchSwitch\" id=\"3\" x=\"170\" y=\"150\"/>"));
            // A second spent at (250,168) and a return to the start do not wake it, since no start
            // sound is logged.
            host.Run("60 at=250,168\n1 at=16,168");
            Assert.DoesNotContain("[audio] event:/hk/marmu_start", host.Lines);
            // Setting go wakes it; within two seconds both touch switches it passes fire, one
            // sound each, and once all have fired its death cutscene starts.
            host.Run("1 flag=go\n120");
            Assert.Equal(2, Count(host, "[audio] event:/game/general/touchswitch_any"));
            Assert.Contains("[cutscene] start HKBossMarmu_DieCutscene", host.Lines);
        }

        /// <summary>
        /// With countHits 3, the first two hits give the voice and the third gives the end sound
        /// and the removal at the map position (38,148), with no cutscene line of any kind.
        /// </summary>
        [Fact]
        public void UpgradedMarmuVanishesAfterItsHitsWithoutACutscene()
        {
            using var host = new Host().Start(Room("<entity name=\"BelveRel/HKBossMarmuUpgraded\" id=\"1\" x=\"38\" y=\"148\" countHits=\"3\"/>"));
            host.Run("10\n1 SwingButton\n14\n1 SwingButton\n14\n1 SwingButton\n10");
            Assert.Equal(2, Count(host, "[audio] event:/hk/marmu_voice"));
            Assert.Contains("[audio] event:/hk/marmu_end", host.Lines);
            Assert.Contains("[removed] HKBossMarmuUpgraded (38,148)", host.Lines);
            Assert.DoesNotContain(host.Lines, l => l.StartsWith("[cutscene]"));
        }

        [Fact]
        public void UpgradedMarmuAlternatesCalmAndAggressive()
        {
            // Boxed in, it bounces often: after 32 to 39 bounces it calms down (0), rises (1) and attacks again (2).
            using var host = new Host().Start(Room("<entity name=\"BelveRel/HKBossMarmuUpgraded\" id=\"1\" x=\"160\" y=\"90\"/>", "", (4, 2, 29, 14)));
            var boss = Find(host, "HKBossMarmuUpgraded");
            // The list is seeded with 0 as the first state, and only changes are appended, read
            // from the private state field once a frame.
            var states = new List<int> { 0 };
            // The loop stops at six states or 1800 frames (30 s), so a boss stuck in one state
            // fails the comparison instead of looping on.
            for (int i = 0; i < 1800 && states.Count < 6; i++)
            {
                host.Run("1");
                int s = Get<int>(boss, "state");
                if (s != states[^1]) states.Add(s);
            }
            Assert.Equal(new[] { 0, 1, 2, 0, 1, 2 }, states);
            // Calming down and attacking again does not replay the start sound.
            Assert.Equal(1, Count(host, "[audio] event:/hk/marmu_start"));
        }

        [Fact]
        public void NightmareMarmuUnderALowCeilingStillAttacksAndFallsAtItsMapGravity()
        {
            // Two bosses in one place, alike but for their gravity, under a ceiling that their rise touches.
            using var host = new Host().Start(Room("<entity name=\"BelveRel/NightmareKingMarmu\" id=\"1\" x=\"160\" y=\"60\" gravity=\"0\"/>" +
                "<entity name=\"BelveRel/NightmareKingMarmu\" id=\"2\" x=\"160\" y=\"60\" gravity=\"1200\"/>", "", (0, 4, 39, 4)));
            // Both NightmareKingMarmu entities are found under the type name HKBossMarmuUpgraded.
            // Row 4 is solid, a ceiling at y 32 to 40 above the bosses placed at y 60.
            var bosses = All(host, "HKBossMarmuUpgraded");
            // Waits at most 300 frames for the first boss to reach state 2, then 10 more. The
            // second must be attacking too and sit more than 2 px lower, with both Y values in the
            // failure message.
            for (int i = 0; i < 300 && Get<int>(bosses[0], "state") != 2; i++) host.Run("1");
            host.Run("10");
            Assert.Equal(2, Get<int>(bosses[1], "state"));
            Assert.True(bosses[1].Y > bosses[0].Y + 2f, bosses[1].Y + " " + bosses[0].Y);
        }

        /// <summary>
        /// The loader hides the boss until the player talks, then plays the intro; a death later
        /// leads to a shorter path that only starts the music.
        /// </summary>
        [Fact]
        public void RadianceIntroShowsTheBossThenItAttacksAndAfterADeathTheIntroIsSkipped()
        {
            // The loader comes before the boss in the map; it finds the boss once all are added. The intro leaves
            // the player at the loader, under one of the falling swords.
            using var host = new Host().Start(Room("<entity name=\"BelveRel/HKRadianceIntroCutsceneLoader\" id=\"1\" x=\"48\" y=\"160\" backgroundSprite=\"HollowKnight_Radiance\" bossSprite=\"HollowKnight_Radiance\"/>" +
                "<entity name=\"BelveRel/HKRadianceBoss\" id=\"2\" x=\"200\" y=\"60\"><node x=\"100\" y=\"60\"/><node x=\"160\" y=\"40\"/></entity>"));
            var boss = Find(host, "HKRadianceBoss");
            // After half a second the boss is hidden, the intro flag is set, and no attack entity
            // has appeared.
            host.Run("30");
            Assert.False(boss.Visible);
            Assert.Contains("[flag] set radiance_intro", host.Lines);
            Assert.DoesNotContain(host.Lines, Attack);
            // The talk starts the intro, and 1500 frames (25 s) cover the intro, the attacks and a
            // death.
            host.Run("1 talk\n1500");
            var l = host.Lines;
            // In order: the intro starts before its music, radiance_intro is cleared before the
            // intro ends, and radiance_boss is set only after it ends.
            int end = l.IndexOf("[cutscene] end HKRadiance_IntroCutscene");
            Assert.True(l.IndexOf("[cutscene] start HKRadiance_IntroCutscene") < l.IndexOf("[audio] event:/mitaro/radiance_music"));
            Assert.True(l.IndexOf("[flag] cleared radiance_intro") < end && end < l.IndexOf("[flag] set radiance_boss"));
            // The first attack spawns after the intro has ended, and the first death follows that
            // attack.
            int attack = l.FindIndex(Attack);
            Assert.True(attack > end);
            int death = l.FindIndex(x => x.StartsWith("[death] Player"));
            Assert.True(death > attack);
            // Back from the death, the loader sees the boss's flag and only starts the music.
            Assert.Contains("[removed] HKRadiance_IntroCutsceneLoader (48,160)", l.Skip(l.IndexOf("[respawn] a-00 (16,168)")));
            // After the respawn the boss is visible at once, and the whole log holds exactly one
            // cutscene start.
            Assert.True(Find(host, "HKRadianceBoss").Visible);
            Assert.Equal(1, Count(host, "[cutscene] start"));
        }

        // A boss low beside the player behind a wall that stops its orbs, one hit a phase, with the final
        // cutscene's loader and a shadow line.
        private static readonly (int, int, int, int) Wall = (3, 0, 3, 20);
        /// <summary>
        /// The boss at (48,150) has an empty activation flag and needs one hit per phase. The final
        /// loader at (200,100) counts three hits and uses final_start, final_hit and radiance_dead
        /// as its flags, and the shadow line's distanceBottom is 8.
        /// </summary>
        private const string FinalFight = "<entity name=\"BelveRel/HKRadianceBoss\" id=\"1\" x=\"48\" y=\"150\" activationFlag=\"\" hitsPhase1=\"1\" hitsPhase2=\"1\"/>" +
            "<entity name=\"BelveRel/HKRadianceFinalCutsceneLoader\" id=\"2\" x=\"200\" y=\"100\" playerDX=\"-40\" countHits=\"3\" flagStart=\"final_start\" flagHit=\"final_hit\" flagFinalHit=\"radiance_dead\"/>" +
            "<entity name=\"BelveRel/HKShadowLineEffect\" id=\"3\" x=\"0\" y=\"0\" distanceBottom=\"8\"/>";

        [Fact]
        public void RadianceNailHitsLeadThroughPhaseTwoToTheFinalCutsceneWhichEndsTheFight()
        {
            using var host = new Host().Start(Room(FinalFight, "", Wall));
            // Two swings, one per phase, 14 frames apart: phase two's flag is set, the final
            // cutscene has started, and no beam entity is left in the level.
            host.Run("2\n1 SwingButton\n13\n1 SwingButton\n5");
            Assert.Contains("[flag] set radiance_phase2", host.Lines);
            Assert.Contains("[cutscene] start HKRadiance_FinalCutscene", host.Lines);
            Assert.DoesNotContain(host.Runner.Level.Entities, e => e.GetType().Name == "HKRadianceBeam");
            // The host's camera follows the pinned player to (0,4); the camera attacher eases it toward (28,170),
            // halfway between the boss and the player's place 40 px left of it, 20 px lower.
            var camera = host.Runner.Level.Camera;
            // 390 frames (6.5 s) let the cutscene move the camera and place the player.
            host.Run("390");
            Assert.True(camera.Y > 12f && camera.X > 1f, camera.Position.ToString());
            var player = host.Runner.Level.Tracker.GetEntity<Player>();
            // The player's center ends within 2 px of (8,150): the boss's x of 48 plus playerDX
            // -40, at the boss's height.
            Assert.True(Vector2.Distance(new Vector2(8f, 150f), player.Center) < 2f, player.Center.ToString());
            // An exact float comparison: the shadow line's target must be exactly 214 here.
            Assert.Equal(214f, Get<float>(Find(host, "HKShadowLineEffect"), "border_dest"));
            Assert.Contains("[flag] set final_start", host.Lines);
            // Two more swings, half a second apart, are not yet the loader's last hit; the third
            // within 500 frames sets final_hit and radiance_dead, with no death along the way.
            host.Run("1 SwingButton\n30\n1 SwingButton\n30");
            Assert.DoesNotContain("[flag] set radiance_dead", host.Lines);
            host.Run("1 SwingButton\n500");
            Assert.Contains("[flag] set final_hit", host.Lines);
            Assert.Contains("[flag] set radiance_dead", host.Lines);
            Assert.Equal(0, host.Runner.Level.Session.Deaths);
        }

        /// <summary>
        /// The setting changes the phase order: with it on, the single phase-one hit leads straight
        /// to the final cutscene.
        /// </summary>
        [Fact]
        public void TheSkipPhase2SettingGoesFromPhaseOneStraightToTheFinalCutscene()
        {
            using var host = new Host().Start(Room(FinalFight, "", Wall));
            // Set through reflection on the runtime type of _Settings, so a public property of
            // that name with a bool setter must exist; otherwise GetProperty returns null and the
            // test throws.
            host.Runner.Module._Settings.GetType().GetProperty("Radiance_SkipPhase2").SetValue(host.Runner.Module._Settings, true);
            // One swing, the only phase-one hit, now starts the final cutscene, and
            // radiance_phase2 is never set.
            host.Run("2\n1 SwingButton\n5");
            Assert.Contains("[cutscene] start HKRadiance_FinalCutscene", host.Lines);
            Assert.DoesNotContain("[flag] set radiance_phase2", host.Lines);
        }

        /// <summary>
        /// The updater watches spikes_on with delay 1. The spikes span x 8 to 32 under the player
        /// at 16 and arm on radiance_spikes1.
        /// </summary>
        [Fact]
        public void SpikesArmWithTheUpdatersLayoutFlagsAndDisarmWhenItsFlagClears()
        {
            using var host = new Host().Start(Room("<entity name=\"BelveRel/HKRadianceSpikeUpdater\" id=\"1\" x=\"0\" y=\"0\" flag=\"spikes_on\" delay=\"1\"/>" +
                "<entity name=\"BelveRel/HKRadianceSpikesUp\" id=\"2\" x=\"8\" y=\"168\" width=\"24\" activateOnFlag=\"radiance_spikes1\" blinkCount=\"2\"/>"));
            // Without spikes_on, half a second passes with no layout flag set.
            host.Run("30");
            Assert.DoesNotContain(host.Lines, l => l.StartsWith("[flag] set radiance_spikes"));
            // Ten frames after spikes_on, exactly one of radiance_spikes2 and radiance_spikes3 is
            // set; Count takes session.GetFlag as a method group.
            host.Run("1 flag=spikes_on\n10");
            var session = host.Runner.Level.Session;
            Assert.Equal(1, new[] { "radiance_spikes2", "radiance_spikes3" }.Count(session.GetFlag));
            // spikes_on is cleared on the session directly rather than by script; within 10 frames
            // every radiance_spikes flag must be gone, with the player still alive.
            session.SetFlag("spikes_on", false);
            host.Run("10");
            Assert.DoesNotContain(session.Flags, f => f.StartsWith("radiance_spikes"));
            Assert.Equal(0, session.Deaths);
            // Set again, within 5 s the player, still at (16,168) inside the spikes' span, dies
            // there.
            host.Run("1 flag=spikes_on\n300");
            Assert.Contains("[death] Player (16,168) in a-00", host.Lines);
        }

        [Fact]
        public void TheShadowLineRisesFromItsTriggerAndKillsAtItsTopEdge()
        {
            using var host = new Host().Start(Room("<entity name=\"BelveRel/HKShadowLineEffect\" id=\"1\" x=\"0\" y=\"0\" distanceBottom=\"4\"/>",
                "<entity name=\"BelveRel/HKShadowLineMoveTrigger\" id=\"9\" x=\"100\" y=\"0\" width=\"16\" height=\"184\" dy=\"-20\" speed=\"60\"/>"));
            // A second standing still kills no one.
            host.Run("60");
            Assert.Equal(0, host.Runner.Level.Session.Deaths);
            // Walking right into the trigger removes it before the player dies, so the raised line
            // does the killing.
            host.Run("90 right");
            var l = host.Lines;
            Assert.True(l.IndexOf("[removed] HKShadowLineMoveTrigger (100,0)") < l.FindIndex(x => x.StartsWith("[death] Player")));
        }

        [Fact]
        public void TheShadowLineComesToRestOnItsTarget()
        {
            // 11 px up at 40 px/s: steps of 2/3 px don't land on it.
            using var host = new Host().Start(Room("<entity name=\"BelveRel/HKShadowLineEffect\" id=\"1\" x=\"0\" y=\"0\"/>",
                "<entity name=\"BelveRel/HKShadowLineMoveTrigger\" id=\"9\" x=\"8\" y=\"0\" width=\"16\" height=\"184\" dy=\"81\" speed=\"40\"/>"));
            host.Run("60");
            // An exact float comparison: after one second the border must be exactly at 173, so
            // the movement has to stop on the target rather than a fraction past or short of it.
            Assert.Equal(173f, Get<float>(Find(host, "HKShadowLineEffect"), "border_y"));
            Assert.Equal(0, host.Runner.Level.Session.Deaths);
        }

        /// <summary>
        /// The shadow player waits far below its place until the player comes near, and setting
        /// boom bursts particles once.
        /// </summary>
        [Fact]
        public void TheShadowPlayerRisesWhenThePlayerClimbsNearAndTheFlagBurstsParticles()
        {
            using var host = new Host().Start(Room("<entity name=\"BelveRel/HKShadowPlayer\" id=\"1\" x=\"200\" y=\"100\"/>" +
                "<entity name=\"BelveRel/HKParticleExplosionOnFlag\" id=\"2\" x=\"100\" y=\"60\" flagActivate=\"boom\" particles=\"10\" " +
                "speedMin=\"10\" speedMax=\"40\" distanceMin=\"0\" distanceMax=\"4\" ttlMin=\"0.2\" ttlMax=\"0.4\" scaleMin=\"0.5\" scaleMax=\"1\" opacityMin=\"0.5\" opacityMax=\"1\" sound=\"true\"/>"));
            // With no location given, the burst is at the nearest entity: the burst's own place.
            var shadow = Find(host, "HKShadowPlayer");
            // After a second with the player away, Y is 280, 180 below its placed 100.
            host.Run("60");
            Assert.Equal(280f, shadow.Y);
            // With the player moved to (200,110), 10 px below its place, it comes back to within 1
            // px of y 100 within a second.
            host.Run("1 at=200,110\n60");
            Assert.InRange(shadow.Y, 99f, 101f);
            // Setting boom adds exactly 10 particles within 3 frames, each logged within 5 px of
            // (100,60). Then the hit sound plays and the flag is cleared again.
            host.Run("1 flag=boom\n3");
            var burst = host.Lines.Where(x => x.StartsWith("[added] HKRadianceParticle")).ToList();
            Assert.Equal(10, burst.Count);
            Assert.All(burst, x => Assert.True(Vector2.Distance(Pos(x), new Vector2(100f, 60f)) <= 5f));
            Assert.Contains("[audio] event:/mitaro/radiance_hit", host.Lines);
            Assert.Contains("[flag] cleared boom", host.Lines);
        }
    }
}
