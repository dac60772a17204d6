/*
 * Runs story-room entities through the Host harness on plain rooms. It checks them mostly through
 * the ordered cutscene, textbox, flag, audio and signal lines, plus private fields, session values
 * and save data. Save data is seeded before Start where a test needs earlier progress, and flags
 * and menu settings change partway through a script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste;
using Monocle;
using Xunit;

namespace BelveRel.Tests
{
    /// <summary>Story rooms: cutscene trigger and cutscenes, control chooser, hints, talk prompts, birds, cameras, heart door, LED panel, small triggers.</summary>
    public class StoryTests
    {
        /// <summary>
        /// A self-closing entity tag. T makes a full-height trigger 8 px wide at x, and Cs makes a
        /// cutscene trigger of that shape.
        /// </summary>
        static string E(string name, int id, int x, int y, string attrs = "") => $"<entity name=\"{name}\" id=\"{id}\" x=\"{x}\" y=\"{y}\" {attrs}/>";
        static string T(string name, int id, int x, string attrs = "") => E(name, id, x, 0, "width=\"8\" height=\"184\" " + attrs);
        static string Cs(int id, int x, string name, string attrs = "") => T("BelveRel/CutsceneLoadTrigger", id, x, $"cutsceneName=\"{name}\" {attrs}");
        static List<Entity> All(Host h, string type) => h.Runner.Level.Entities.Where(e => e.GetType().Name == type).ToList();
        static Player P(Host h) => h.Runner.Level.Tracker.GetEntity<Player>();
        /// <summary>
        /// Climbs from the runtime type through each base type with DeclaredOnly, so private
        /// members declared on a base class are found too. At each level a field wins over a
        /// property, and a name found nowhere throws MissingMemberException.
        /// </summary>
        static object Get(object o, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = o.GetType(); t != null; t = t.BaseType)
                if (t.GetField(name, all) is FieldInfo f) return f.GetValue(o);
                else if (t.GetProperty(name, all) is PropertyInfo p) return p.GetValue(o);
            throw new MissingMemberException(name);
        }
        /// <summary>
        /// The cast is unchecked, so the caller must give the member's exact type, such as
        /// List&lt;int&gt;.
        /// </summary>
        static T2 Save<T2>(Host h, string name) => (T2)Get(h.Runner.Module._SaveData, name);
        /// <summary>
        /// The log line for a signal that reached no receiver.
        /// </summary>
        static string Signal(string name, string state = "on") => $"[log] Verbose PortalController: signal \"{name}\" ({state}) reached 0";

        [Fact]
        public void ACutsceneRunsFromTheTriggerThroughItsTextboxesToItsEndAndItsWalkGoesOnDuringTheFirstLine()
        {
            using (var host = new Host().Start(Host.Room("a-00", triggers: Cs(9, 40, "Fusion_C04"))))
            {
                // Walks into the trigger at x 40 and goes on for 60 frames. An X between 76 and 84
                // shows the scene's walk kept moving her while the first textbox was up.
                host.Run("40 right\n60");
                Assert.InRange(P(host).X, 76f, 84f);
                host.Run("1 confirm\n60\n1 confirm\n90\n1 confirm\n30");
                Assert.Equal(new[] { "[flag] set Fusion_C04", "[cutscene] start CS_Fusion_C04", "[textbox] CC_EVIDENCE02_FUSION_DIALOGUE_C04A",
                    "[textbox] CC_EVIDENCE02_FUSION_DIALOGUE_C04B", "[audio] event:/game/07_summit/checkpoint_confetti", "[textbox] CC_EVIDENCE02_FUSION_DIALOGUE_C04C",
                    "[cutscene] end CS_Fusion_C04" }, host.Lines.Where(l => l.StartsWith("[cutscene]") || l.StartsWith("[textbox]") || l.StartsWith("[flag]") || l.StartsWith("[audio] event:/game/07")));
                // The trigger is gone after its scene, and she is no longer locked.
                Assert.Empty(All(host, "CutsceneLoadTrigger"));
                Assert.False(P(host).StateMachine.Locked);
            }
            // Without the MultiplyPlayer it needs, the scene shows its own error line and ends.
            using (var host = new Host().Start(Host.Room("a-00", triggers: Cs(9, 40, "Fusion_C03"))))
            {
                // Five confirm-and-wait steps, one for each textbox, the error line included.
                host.Run("20 right\n60" + string.Concat(Enumerable.Repeat("\n1 confirm\n60", 5)));
                Assert.Equal(new[] { "C03A", "C03B", "C03C", "C03_ERROR00", "C03D" }.Select(k => "[textbox] CC_EVIDENCE02_FUSION_DIALOGUE_" + k), host.Lines.Where(l => l.StartsWith("[textbox]")));
                Assert.Contains("[cutscene] end CS_Fusion_C03", host.Lines);
            }
        }

        [Fact]
        public void SeenOrSkippedCutscenesRunOnlyTheirBeginAndEndAndUnmetTriggersStay()
        {
            // A13 at x 40, an unknown name at 60, B03 waiting on flag f at 80, and X05 part 2 at
            // 100.
            using (var host = new Host().Start(Host.Room("a-00", E("Portal/MovingPlatform", 5, 200, 100, "width=\"32\" height=\"8\""), Cs(1, 40, "Portal_A13_Start") + Cs(2, 60, "Nope") +
                Cs(3, 80, "Fusion_B03", "flagOnly=\"f\"") + Cs(4, 100, "Portal_X05_Moon_Part2"))))
            {
                // A13's flag is set before the walk, so it only sends R13_start. It alone of the
                // four triggers goes, leaving 3.
                host.Run("1 flag=Portal_A13_Start\n100 right\n10");
                Assert.DoesNotContain(host.Lines, l => l.StartsWith("[cutscene]") || l.StartsWith("[textbox]"));
                Assert.Contains(Signal("R13_start"), host.Lines);
                Assert.Equal(3, All(host, "CutsceneLoadTrigger").Count);
                // A later arrival at x-05's end, the scene seen, still clears the moving platforms; a seen B03 sets both its flags.
                host.Run("1 flag=Portal_X05_Moon_Part1\n1 flag=Portal_X05_Moon_Part2\n1 at=100,160\n2\n1 flag=Fusion_B03\n1 flag=f\n1 at=80,160\n2");
                Assert.Empty(All(host, "MovingPlatform"));
                Assert.True(host.Runner.Level.Session.GetFlag("b03_maddyskin") && host.Runner.Level.Session.GetFlag("b03_baddyprotect"));
            }
            using (var host = new Host().Start(Host.Room("a-00", E("BelveRel/MultiplyPlayer", 1, 200, 140, "positionList=\"0,0;60,0\""),
                Cs(2, 40, "Fusion_A01") + Cs(3, 100, "Fusion_C03"))))
            {
                // Turns SkipCutscenes on in the menu, then puts her in each trigger for two
                // frames.
                host.Run("1 menu=SkipCutscenes,ON\n1 at=40,160\n2\n1 at=100,160\n2");
                Assert.DoesNotContain(host.Lines, l => l.StartsWith("[cutscene]") || l.StartsWith("[textbox]"));
                // Skipped scenes still set their flags, in the order of their triggers.
                Assert.Equal(new[] { "a01_flaglight", "c03_nobaddy" }, host.Runner.Level.Session.Flags.Where(f => f.StartsWith("a01") || f.StartsWith("c03")));
                Assert.Contains(Signal("a01_pellets"), host.Lines);
                // Her centre ends at the MultiplyPlayer's x of 200.
                Assert.Equal(200f, P(host).CenterX);
            }
            // Skipped before the companion turret is taken away, the final scene still removes it.
            using (var host = new Host().Start(Host.Room("a-00", E("Portal/TurretCompanion", 1, 200, 160), E("Portal/TurretCompanionFinalTrigger", 9, 180, 120, "width=\"48\" height=\"48\""))))
            {
                // Pressing pause five frames into the scene skips it, and the end line records the
                // skip.
                host.Run("5\n1 pause\n10");
                Assert.Contains("[cutscene] end CS_A15_TurretCompanionFinal (skipped)", host.Lines);
                Assert.Empty(All(host, "TurretCompanion"));
            }
        }

        [Fact]
        public void TheFirstShotHintStartsTheControlChooserOnceAndTheChoiceRebuildsTheAim()
        {
            // Eight help messages at x 20, 60 and so on up to 300; the first two have an empty
            // type.
            string hints = string.Concat(new[] { "", "", "OrangePortal", "HowToRotate", "ThrowLemons", "ThrowLemonsCelestris", "SwitchCharacter", "NailUse" }
                .Select((t, i) => E("Portal/HelpMessage", i + 1, 20 + 40 * i, 100, $"messageType=\"{t}\"")));
            using var host = new Host().Start(Host.Room("a-00", hints, T("Portal/WeaponSetTrigger", 9, 0, "leftClick=\"PortalBlue\"")) +
                Host.Room("a-01", E("Portal/HelpMessage", 20, 100, 100), x: 320));
            host.Run("5");
            Assert.False((bool)Get(All(host, "HelpMessage")[0], "is_visible"));
            // The down and talk inputs during the chooser end with Mouse chosen. Every hint then
            // shows, one mouse aim exists, and the session records the chooser.
            host.Run("60\n5 down\n20\n1 talk\n10");
            Assert.True(All(host, "HelpMessage").All(m => (bool)Get(m, "is_visible")));
            Assert.Single(All(host, "PortalMouseAimEntity"));
            Assert.Equal("Mouse", Get(host.Runner.Module._Settings, "PortalControls").ToString());
            Assert.True((bool)Get(host.Runner.Module._Session, "wasHelpChooseControls"));
            // 330 frames right take her into a-01, whose help message must not start the chooser
            // again.
            host.Run("330 right\n10");
            Assert.Equal("a-01", host.Runner.Level.Session.Level);
            Assert.Single(host.Lines, "[cutscene] start CS_A00_ChooseControls");
        }

        [Fact]
        public void TalkPromptsShowTheirTextAndTheTimerPromptCountsDown()
        {
            using var host = new Host().Start(Host.Room("a-00", E("Portal/PushButton", 1, 40, 152, "talkType=\"yes\" signalSend=\"y\"") +
                E("Portal/PushButton", 2, 80, 152, "talkType=\"#xNO\" signalSend=\"n\"") + E("Portal/PushButtonTimer", 3, 120, 152, "signalSend=\"t\" period=\"1\"")));
            host.Run("1 at=40,160\n5\n1 talk\n5\n1 at=80,160\n5\n1 talk\n5\n1 at=120,160\n5\n1 talk\n30");
            // talkType yes shows YES and #xNO shows NO. The timer with its one-second period shows
            // 0.5, 30 frames after the press.
            Assert.Equal(new[] { "YES", "NO", "0.5" }, All(host, "PushButton").Concat(All(host, "PushButtonTimer")).Select(b => Get(Get(b, "talk_component"), "text")));
            host.Run("40");
            // 40 more frames let the timer run out, so its off signal follows the three on
            // signals.
            Assert.Equal(new[] { Signal("y"), Signal("n"), Signal("t"), Signal("t", "off") }, host.Lines.Where(l => l.StartsWith("[log] Verbose PortalController: signal")));
        }

        [Fact]
        public void CatchingABirdSetsItsFlagSavesItsIndexAndFlipsItsSigns()
        {
            using var host = new Host();
            // Bird 3 is seeded as collected before Start, so it must stay first in the saved list.
            Save<List<int>>(host, "PortalCollectedBirdIndexes").Add(3);
            string box = "width=\"8\" height=\"32\" birdIndex=";
            host.Start(Host.Room("a-00", E("Portal/BirdSign", 1, 30, 120, "birdIndex=\"1\"") + E("Portal/BirdSign", 2, 40, 120, "birdIndex=\"2\"") +
                E("Portal/BirdSignFinal", 3, 50, 120, "birdIndex=\"1\""), E("Portal/BirdCatchTrigger", 10, 60, 140, box + "\"1\"") +
                E("Portal/BirdCawTrigger", 11, 100, 140, box + "\"2\"") + E("Portal/BirdCawTrigger", 12, 110, 140, box + "\"3\"") +
                E("Portal/BirdCatchTrigger", 13, 150, 140, box + "\"4\" flagOnly=\"b4\""))).Run("120 right\n10");
            // The flag carries the bird index as four digits.
            Assert.Contains("[flag] set belverelCatchBird0001", host.Lines);
            Assert.Contains("[audio] event:/game/general/bird_startle", host.Lines);
            Assert.Equal(new[] { 3, 1 }, Save<List<int>>(host, "PortalCollectedBirdIndexes"));
            // Sign 1 shows its bird caught and sign 2 does not; the final sign, also index 1, is
            // activated.
            Assert.Equal(new[] { true, false }, All(host, "BirdSign").Select(s => (bool)Get(s, "is_bird_catched")));
            Assert.True((bool)Get(All(host, "BirdSignFinal")[0], "is_activated"));
            // There are two caw triggers but only one squawk is heard.
            Assert.Single(host.Lines, "[audio] event:/game/general/bird_squawk");
            // Walked through before its flag, a catch trigger still catches once the flag is set.
            Assert.DoesNotContain("[flag] set belverelCatchBird0004", host.Lines);
            // Puts her back at x 130, before the trigger at 150, and walks her into it again.
            host.Run("1 flag=b4\n1 at=130,160\n30 right");
            Assert.Contains("[flag] set belverelCatchBird0004", host.Lines);
        }

        [Fact]
        public void AWallCameraKnockedOffByANearbyPortalIsCountedAndBecomesHoldable()
        {
            // Camera 1 sits beside the left-facing generator at (96,120) and camera 2 is 60 px
            // higher. The window counts cameras in counter cams.
            using var host = new Host().Start(Host.Room("a-00", E("Portal/Camera", 1, 100, 120, "statisticIndex=\"3\"") + E("Portal/Camera", 2, 100, 60) +
                E("Portal/PortalGenerator", 3, 96, 120, "direction=\"Left\" signalsGet=\"pg\"") +
                E("Portal/ChallengeWindow", 4, 200, 140, "challengeID=\"cams\" enabled=\"true\" goaltype=\"CountCameras\""), T("Portal/SignalSendTrigger", 9, 40, "signalSend=\"pg\"")));
            // Starts the challenge by its flag, then walks into the signal trigger at x 40, which
            // opens the generator's portal.
            host.Run("1 flag=PORTAL_START_CHALLENGE_cams\n40 right\n10");
            var cams = All(host, "Camera");
            // The camera beside the portal ends Normal and holdable; the higher one stays
            // Attached.
            Assert.Equal(new[] { "Normal", "Attached" }, cams.Select(c => Get(c, "state").ToString()));
            Assert.NotNull(cams[0].Get<Holdable>());
            Assert.Contains("[flag] set belverelAttachCamera0002", host.Lines);
            // The knocked camera adds 1 to the challenge counter, and its entity id 1 is saved.
            Assert.Equal(1, host.Runner.Level.Session.GetCounter("cams"));
            Assert.Equal(new[] { 1 }, Save<List<int>>(host, "PortalAttachedCamerasID"));
        }

        [Fact]
        public void TheHeartDoorLightsOneMarkerPerCollectedItemAndOpensAtRequires()
        {
            // A door at x 200 that needs 2 items. Markers reads each marker sprite's current
            // animation.
            string door = Host.Room("a-00", E("Portal/CustomHeartDoor", 3, 200, 120, "width=\"24\" height=\"48\" requires=\"2\" direction=\"LeftToRight\""));
            IEnumerable<string> Markers(Host h) => ((Array)Get(All(h, "CustomHeartDoor")[0], "mass_sprites")).Cast<object>().Select(s => ((Sprite)Get(s, "sprite")).CurrentAnimationID);
            using (var host = new Host())
            {
                Save<List<int>>(host, "PortalCollectedBirdIndexes").Add(1);
                // With one bird saved, walking up lights one marker of the two and the door stays
                // shut.
                host.Start(door).Run("150 right\n30");
                Assert.Equal(new[] { "open", "closed" }, Markers(host));
                // Walking away turns the lit marker off again.
                host.Run("60 left\n30");
                Assert.Equal(new[] { "closed", "closed" }, Markers(host));
                Assert.DoesNotContain(host.Lines, l => l.Contains("HeartDoorOpened"));
            }
            using (var host = new Host())
            {
                Save<List<int>>(host, "PortalCollectedBirdIndexes").AddRange(new[] { 1, 2 });
                host.Start(door).Run("150 right\n200");
                // Two saved items give two fill sounds. The door then opens, sets its flag with
                // its id 3, and its top solid is 8 px high.
                Assert.Equal(2, host.Lines.Count(l => l == "[audio] event:/game/09_core/frontdoor_heartfill"));
                Assert.Contains("[flag] set BelveRel_CustomHeartDoorOpened_3", host.Lines);
                Assert.Equal(8f, ((Solid)Get(All(host, "CustomHeartDoor")[0], "solidTop")).Height);
            }
            // A door left at the default requirement of none opens for the first collected item, with no marker to light.
            using (var host = new Host())
            {
                Save<List<int>>(host, "PortalCollectedBirdIndexes").Add(1);
                host.Start(door.Replace(" requires=\"2\"", "")).Run("150 right\n60");
                Assert.Contains("[flag] set BelveRel_CustomHeartDoorOpened_3", host.Lines);
            }
        }

        [Fact]
        public void TheLedPanelTypesItsTextFromAAndTheLangtonPanelShowsTheAntOnSignal()
        {
            // The Langton panel has 4 columns and waits for signal go, which the trigger at x 100
            // sends. The ant runs at (200,20).
            using var host = new Host().Start(Host.Room("a-00", E("BelveRel/PortalMatrixPanel", 1, 20, 20, "width=\"50\" height=\"30\" text=\"AB{n}C\"") +
                E("BelveRel/PortalMatrixPanelLangton", 2, 100, 20, "width=\"50\" height=\"30\" cols=\"4\" text=\"ANT\" spinType=\"Immediately\" signalsGet=\"go\"") +
                E("BelveRel/LangtonAnt", 3, 200, 20, "width=\"32\" height=\"32\""), T("Portal/SignalSendTrigger", 9, 100, "signalSend=\"go\"")));
            host.Run("60");
            // Within 60 frames the text panel plays six typing sounds and finishes.
            Assert.Equal(6, host.Lines.Count(l => l.StartsWith("[audio] event:/mitaro/keyboardType")));
            Assert.True((bool)Get(All(host, "PortalMatrixPanel")[0], "is_finished"));
            host.Run("120 right\n30");
            var langton = All(host, "PortalMatrixPanelLangton")[0];
            Assert.True((bool)Get(langton, "is_finished"));
            // Row 1 must hold the ant's step count, padded with zeros to the panel's 4 columns.
            Assert.Equal(((int)Get(All(host, "LangtonAnt")[0], "GetCountSteps")).ToString().PadLeft(4, '0'), ((string[])Get(langton, "mass_rows"))[1]);
        }

        [Fact]
        public void TheSmallTriggersDoTheirOneThing()
        {
            // Triggers sit at x 60 (music), 80 (sound), 90 (counter) and 100 (completion flag);
            // the berry trigger spans 120 to 152. Room a-01 lies to the right.
            using var host = new Host().Start(Host.Room("a-00", E("Portal/Cube", 4, 250, 160) + E("BelveRel/HideNPConFlag", 5, 250, 150, "flag=\"hide\"") +
                E("BelveRel/ConfettiExplodeOnFlag", 6, 150, 100, "flag=\"party\" delay=\"0.1\"") + E("BelveRel/ClearKeyInfoOnDeath", 7, 10, 10) + E("strawberry", 8, 136, 110),
                T("BelveRel/MusicFlagTrigger", 10, 60, "music=\"event:/music/test\" resetOnLeave=\"true\"") + T("BelveRel/SoundTrigger", 11, 80, "sound=\"event:/test/sound\"") +
                T("BelveRel/SetCounterTrigger", 12, 90, "counter=\"c1\" value=\"7\"") + T("BelveRel/CelestrisCompletionFlagTrigger", 13, 100, "flag=\"done1\"") +
                E("Portal/StrawberryCollectTrigger", 14, 120, 0, "width=\"32\" height=\"184\" checkOnGround=\"false\"")) + Host.Room("a-01", x: 320));
            // The music playing before the walk; the music trigger, with resetOnLeave, must
            // restore it once she leaves.
            string music = Audio.CurrentMusic;
            // Put into the berry in mid-air: she has not landed, so it is the trigger that collects it.
            host.Run("1 flag=hide\n100 right\n1 at=136,120\n3");
            Assert.Contains("[audio] event:/game/general/strawberry_get", host.Lines);
            Assert.False(P(host).OnGround());
            Assert.Empty(All(host, "StrawberryCollectTrigger"));
            host.Run("1 flag=party\n10");
            Assert.Equal(music, Audio.CurrentMusic);
            Assert.False(All(host, "Cube")[0].Visible);
            Assert.Equal(7, host.Runner.Level.Session.GetCounter("c1"));
            Assert.Equal(new[] { "done1" }, Save<List<string>>(host, "CelestrisCompletionFlags"));
            // The confetti renderer sits 12 px above the entity's y of 100.
            foreach (string line in new[] { "[audio] event:/music/test", "[audio] event:/test/sound", "[added] ConfettiRenderer (150,88)" })
                Assert.Contains(line, host.Lines);
            // Cleared and set again, the flag re-arms the confetti, which waits its delay again.
            host.Runner.Level.Session.SetFlag("party", false);
            // One frame with the flag off, then set again. Three frames later there is still no
            // second confetti, as the delay is running.
            host.Run("1\n1 flag=party\n3");
            Assert.Single(host.Lines, "[added] ConfettiRenderer (150,88)");
            host.Run("5");
            // Five more frames get past the delay, and a second renderer is added.
            Assert.Equal(2, host.Lines.Count(l => l == "[added] ConfettiRenderer (150,88)"));
            // A key is added by hand so the room change can be seen to clear it.
            host.Runner.Level.Session.Keys.Add(new EntityID("a-00", 99));
            host.Run("200 right\n10");
            // 200 frames right take her into a-01, where both keys and DoNotLoad must be empty.
            Assert.Equal("a-01", host.Runner.Level.Session.Level);
            Assert.Empty(host.Runner.Level.Session.Keys);
            Assert.Empty(host.Runner.Level.Session.DoNotLoad);
        }
    }
}
