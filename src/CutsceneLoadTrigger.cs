/*
 * A map trigger that, on entry or optionally while the player stays inside, starts one cutscene
 * chosen by the cutsceneName string. CheckEnter first checks an optional session flag, then uses a
 * switch to build the matching cutscene. Some cases add game-state conditions and may yield no
 * cutscene. If a cutscene is built, it either runs normally or, when it was already seen under
 * oneUse or the mod's SkipCutscenes setting is on, is skipped by calling OnBegin and OnEnd
 * directly. The trigger removes itself only after a cutscene has been started or skipped, so
 * triggers whose conditions failed stay active and can retry.
 */
using Celeste.Mod.BelveRel.Celestris;
using Celeste.Mod.BelveRel.Portaline;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/CutsceneLoadTrigger")]
    public class CutsceneLoadTrigger : Trigger
    {
        /// <summary>
        /// flagOnly names a session flag that must be set before anything runs; an empty value
        /// disables that gate.
        /// </summary>
        private string cutsceneName, flagOnly;
        private bool oneUse;
        /// <summary>
        /// When true, OnStay retries CheckEnter about once per second, so conditions that become
        /// true while the player stands inside can still fire the cutscene.
        /// </summary>
        private bool checkOnStay;
        /// <summary>
        /// Accumulates time spent inside between OnStay retries; it is not reset when the player
        /// leaves, so partial time carries over to the next stay.
        /// </summary>
        private float timer_check;
        public CutsceneLoadTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            cutsceneName = data.Attr("cutsceneName");
            flagOnly = data.Attr("flagOnly");
            oneUse = data.Bool("oneUse", true);
            checkOnStay = data.Bool("checkOnStay", false);
        }
        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            CheckEnter(player);
        }
        public override void OnStay(Player player)
        {
            base.OnStay(player);
            if (checkOnStay)
            {
                // The timer grows by frame time and resets at one second. For example, at 60 fps
                // the retry happens roughly every 60 frames spent inside.
                timer_check += Engine.DeltaTime;
                if (timer_check >= 1f)
                {
                    timer_check = 0f;
                    CheckEnter(player);
                }
            }
        }
        /// <summary>
        /// Shared by OnEnter and the periodic OnStay retry, so every path applies the same flag
        /// gate, the same cutscene lookup and the same once-only removal.
        /// </summary>
        private void CheckEnter(Player player)
        {
            Level level = player.Scene as Level;
            if (flagOnly != "" && !level.Session.GetFlag(flagOnly))
            {
                return;
            }
            CutsceneEntity cutscene;
            // Each case builds one cutscene instance for the player. An unknown name returns at
            // once and leaves the trigger in place without doing anything.
            switch (cutsceneName)
            {
                case "CS_Celestris_Intro1":
                    {
                        cutscene = new CS_Celestris_Intro1_Part1(player);
                        break;
                    }
                case "CS_Celestris_Intro1_Part2":
                    {
                        // Part 2 of the intro plays only if a figure generator exists, exactly
                        // three figures have been created and the game state is Normal.
                        CelestrisFigureGenerator generator = level.Entities.FindFirst<CelestrisFigureGenerator>();
                        if (generator != null && generator.GetCountCreatedFigures == 3 && GameController.GetGameState() == GameStateEnum.Normal)
                        {
                            // The current figure must also be absent or already fixed, so the
                            // cutscene does not start while a piece is still falling. If any check
                            // fails, cutscene becomes null and the trigger stays for a later
                            // retry.
                            if (generator.GetCurrentFigure == null || generator.GetCurrentFigure.isFixed)
                            {
                                cutscene = new CS_Celestris_Intro1_Part2(player);
                                break;
                            }
                        }
                        cutscene = null;
                        break;
                    }
                case "CS_Celestris_A05":
                    {
                        cutscene = new CS_Celestris_A05(player);
                        break;
                    }
                case "CS_Celestris_A08":
                    {
                        cutscene = new CS_Celestris_A08(player);
                        break;
                    }
                case "CS_Celestris_A09":
                    {
                        cutscene = new CS_Celestris_A09(player);
                        break;
                    }
                case "CS_Celestris_A11":
                    {
                        cutscene = new CS_Celestris_A11(player);
                        break;
                    }
                case "CS_Celestris_A12":
                    {
                        cutscene = new CS_Celestris_A12(player);
                        break;
                    }
                case "CS_Celestris_A17":
                    {
                        cutscene = new CS_Celestris_A17(player);
                        break;
                    }
                case "CS_Celestris_B00":
                    {
                        cutscene = new CS_Celestris_B00(player);
                        break;
                    }
                case "CS_Celestris_C02_R1":
                    {
                        cutscene = new CS_Celestris_C02_R1(player);
                        break;
                    }
                case "CS_Celestris_C02_R2":
                    {
                        cutscene = new CS_Celestris_C02_R2(player);
                        break;
                    }
                case "CS_Celestris_C02_R3":
                    {
                        cutscene = new CS_Celestris_C02_R3(player);
                        break;
                    }
                 case "CS_Celestris_C02_R4":
                    {
                        cutscene = new CS_Celestris_C02_R4(player);
                        break;
                    }
                case "CS_Celestris_C02_R5":
                    {
                        cutscene = new CS_Celestris_C02_R5(player);
                        break;
                    }
                case "CS_Celestris_C02_Amogus":
                    {
                        cutscene = new CS_Celestris_C02_Amogus(player);
                        break;
                    }
                case "CS_Celestris_C04":
                    {
                        cutscene = new CS_Celestris_C04(player);
                        break;
                    }
                case "CS_Celestris_D20":
                    {
                        cutscene = new CS_Celestris_D20(player);
                        break;
                    }
                case "CS_Celestris_D22":
                    {
                        cutscene = new CS_Celestris_D22(player);
                        break;
                    }
                case "CS_Celestris_D23":
                    {
                        cutscene = new CS_Celestris_D23(player);
                        break;
                    }
                case "CS_Celestris_D98":
                    {
                        cutscene = new CS_Celestris_D98(player);
                        break;
                    }
                case "CS_Celestris_D99":
                    {
                        cutscene = new CS_Celestris_D99(player);
                        break;
                    }
                case "CS_Celestris_FinalBattle":
                    {
                        // mode 2 always picks phase 2, and mode 0 picks phase 2 only when the
                        // CS_Celestris_FlagPhase2 session flag is set; any other value picks phase
                        // 1. mode is set to 0 here, so the flag decides.
                        int mode = 0;
                        if(mode == 2 || (mode == 0 && level.Session.GetFlag("CS_Celestris_FlagPhase2")))
                        {
                            cutscene = new CS_Celestris_FinalBattlePhase2(player);
                        }
                        else
                        {
                            cutscene = new CS_Celestris_FinalBattlePhase1(player);
                        }
                        break;
                    }
                case "CS_Celestris_SuicideRoom_Start":
                    {
                        cutscene = new CS_Celestris_SuicideRoom_Start(player);
                        break;
                    }

                case "Portal_A03_Bird":
                    {
                        cutscene = new CS_A03_Bird(player);
                        break;
                    }
                case "Portal_A13_Start":
                    {
                        cutscene = new CS_A13_Start(player);
                        break;
                    }
                case "Portal_A13_Turret":
                    {
                        cutscene = new CS_A13_Turret(player);
                        break;
                    }
                case "Portal_A16_FunnyCutscene":
                    {
                        cutscene = new CS_A16_FunnyCutscene(player);
                        break;
                    }
                case "Portal_D02_SurfaceLift":
                    {
                        cutscene = new CS_D02_SurfaceLift(player);
                        break;
                    }
                case "Portal_D02_Ending":
                    {
                        cutscene = new CS_D02_Ending(player);
                        break;
                    }
                case "Portal_X00_Moon_Part1":
                    {
                        cutscene = new CS_X00_MoonberryStart_Part1(player);
                        break;
                    }
                case "Portal_X00_Moon_Part2":
                    {
                        cutscene = new CS_X00_MoonberryStart_Part2(player);
                        break;
                    }
                case "Portal_X05_Moon_Part1":
                    {
                        cutscene = new CS_X05_MoonberryEnd_Part1(player);
                        break;
                    }
                case "Portal_X05_Moon_Part2":
                    {
                        // This depends on the flag of the same name that a oneUse trigger for
                        // "Portal_X05_Moon_Part1" sets when it plays. Until then the result is
                        // null and the trigger stays.
                        cutscene = level.Session.GetFlag("Portal_X05_Moon_Part1") ? new CS_X05_MoonberryEnd_Part2(player) : null;
                        break;
                    }
                case "Fusion_A01":
                    {
                        cutscene = new CS_Fusion_A01(player);
                        break;
                    }
                case "Fusion_B00":
                    {
                        cutscene = new CS_Fusion_B00(player);
                        break;
                    }
                case "Fusion_B03":
                    {
                        cutscene = new CS_Fusion_B03(player);
                        break;
                    }
                case "Fusion_C01":
                    {
                        cutscene = new CS_Fusion_C01(player);
                        break;
                    }
                case "Fusion_C03":
                    {
                        cutscene = new CS_Fusion_C03(player);
                        break;
                    }
                case "Fusion_C03B":
                    {
                        cutscene = new CS_Fusion_C03B(player);
                        break;
                    }
                case "Fusion_C04":
                    {
                        cutscene = new CS_Fusion_C04(player);
                        break;
                    }
                default:
                    {
                        return;
                    }
            }
            // A null cutscene means its conditions were not met; returning here skips the
            // RemoveSelf below, so the trigger can fire again on a later entry or stay check.
            if (cutscene == null)
                return;
            // A cutscene whose flag is already set (with oneUse) or any cutscene when skipping is
            // enabled is never added to the level. Its OnBegin and OnEnd run back to back with
            // WasSkipped set in between, so only the end state is applied.
            if ((oneUse && level.Session.GetFlag(cutsceneName)) || (BelveRelModule.Settings.SkipCutscenes))
            {
                cutscene.OnBegin(level);
                cutscene.WasSkipped = true;
                cutscene.OnEnd(level);
            }
            else
            {
                // The flag named after the cutscene is set only under oneUse, so cutscenes without
                // oneUse play in full on every activation.
                level.Add(cutscene);
                if (oneUse)
                    level.Session.SetFlag(cutsceneName);
            }
            // Reached after either the play or the skip path, so within one load of the room the
            // trigger starts at most one cutscene.
            RemoveSelf();
        }
    }
}
