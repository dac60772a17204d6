/*
 * Draws one line of HUD text made of a label, a separator and a value. The label is fixed once,
 * and the value is re-read every frame according to a tag. Map entities configure it through
 * EntityData, while code such as the next-pieces preview builds it directly with a ready label.
 * Added stores the level and, unless the separator is Empty, fills a blank label from the tag's
 * dialog key. Awake finds the entity that three tags read from, Update refreshes the value from
 * game, session or save data, and Render maps the world position to HUD pixels with a parallax
 * shift.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod;
using FMOD.Studio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using static On.Celeste.Level;
using MonoMod.Utils;
using static On.Celeste.Mountain;
using Celeste.Mod.UI;
using System.Runtime.CompilerServices;
using System.CodeDom;
using Kelper;

namespace Celeste.Mod.BelveRel.Celestris
{
    [CustomEntity("BelveRel/CelestrisParamLabel")]
    public class CelestrisParamLabel : Entity
    {
        private Level level;
        private Entity entity_parent;
        private Player player;
        private Color color;
        private string text, label, separator, tag, room_name;
        /// <summary>
        /// koef_floating scales how far the label is pushed away from the screen centre when drawn,
        /// and size already carries a 1.25 factor.
        /// </summary>
        private float alpha, size, koef_floating;

        public CelestrisParamLabel(EntityData data, Vector2 offset) : base(data.Position + offset) {
            // Tags.HUD puts the entity in the HUD render pass, which is why Render works in
            // 1920x1080 pixel coordinates.
            Tag = Tags.HUD;
            this.tag = data.Attr("tag", string.Empty);
            color = data.Attr("color", "White").GetColorFromString();
            size = 1.25f * data.Float("size", defaultValue: 1);
            label = "";
            koef_floating = data.Float("koefFloating", defaultValue: 0.2f);
            room_name = data.Attr("roomName", "");

            string tempKeylabel = data.Attr("label", "");
            // A blank label key leaves label empty, so Added later fills it from the tag.
            if (tempKeylabel != "")
                label = Dialog.Clean(tempKeylabel);

            // Named choices map to fixed strings, and any other value is used literally as the
            // separator. "Empty" maps to the "#EMPTY" marker, which Added turns into an empty
            // separator.
            separator = data.Attr("separator", "New Line") switch {
                "New Line" => "\n",
                "Space" => " ",
                "Colon" => ": ",
                "Dash" => " - ",
                "Empty" => "#EMPTY",
                _ => data.Attr("separator", ""),
            };
            // Empty also blanks any configured label. Added then returns before RecalculateLabel,
            // so only the value is drawn; without the marker, the blank label would be refilled
            // from the tag.
            if (data.Attr("separator", "New Line") == "Empty")
                label = "";
            text = "";
            alpha = data.Float("alpha", defaultValue: 1f);
        }

        /// <summary>
        /// This code-side constructor uses white, full opacity and a newline separator. Passing an
        /// empty label lets Added fill it from the tag.
        /// </summary>
        public CelestrisParamLabel(Vector2 position, string tag, string label, float size, float koef_floating) : base(position) {
            Tag = Tags.HUD;
            this.tag = tag;
            color = Color.White;
            this.size = 1.25f * size;
            this.koef_floating = koef_floating;
            this.label = label;
            separator = "\n";
            text = "";
            alpha = 1f;
        }

        public override void Added(Scene scene) {
            base.Added(scene);
            // Awake, Update and Render all rely on level being set here.
            level = scene as Level;
            if (separator == "#EMPTY") {
                label = ""; separator = "";
                return;
            }

            // A label given by map data or by the caller is kept as is, and RecalculateLabel runs
            // only when it is blank.
            if (label == "")
                RecalculateLabel();
        }

        public override void Awake(Scene scene) {
            base.Awake(scene);
            player = level.Tracker.GetEntity<Player>();
            // Only these three tags read from another entity: the first one of that type in the
            // level. If none exists, entity_parent stays null and Update leaves the text
            // unchanged.
            switch (tag) {
                case "Speed": entity_parent = level.Entities.FindFirst<CelestrisFigureGenerator>(); break;
                case "InflationCost": entity_parent = level.Entities.FindFirst<CelestrisInflationEntity>(); break;
                case "BadelinePower":  entity_parent = level.Entities.FindFirst<BaddySuperpowersEntity>(); break;
            }
        }

        /// <summary>
        /// Maps the tag to a dialog key and stores its cleaned text. Several tags share one key;
        /// for example, Points, Score and LevelPoints all show the points label.
        /// </summary>
        public void RecalculateLabel() {
            switch (tag) {
                case "Points":
                case "Score":
                case "LevelPoints": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_LABEL_POINTS"); break;

                case "Lines": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_LABEL_LINES"); break;
                
                case "Time":
                case "TimeLimit": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_LABEL_TIME"); break;
                
                case "Next": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_LABEL_NEXTFIGURES"); break;

                case "GoalPercent":
                case "Goal": 
                case "GoalOnly":
                    // The key ends with the current goal type's enum name in upper case, so each
                    // goal type needs its own dialog entry.
                    label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_GOAL_" + GameController.GoalType().ToString().ToUpper()); break;

                case "Speed": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_LABEL_SPEED"); break; 
                
                case "InflationCost": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_LABEL_INFLATION"); break;

                case "BadelinePower": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_LABEL_BADDYPOWER"); break;

                case "UsedRefills": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_LABEL_USEDREFILLS"); break;

                case "CollectedBonuses": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_LABEL_COLLECTEDBONUSES"); break;

                case "Statistic_TotalPoints": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALPOINTS"); break;

                case "Statistic_TotalLines": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES"); break;

                case "Statistic_TotalFigures": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALFIGURES"); break;

                case "Statistic_TotalDestroyedRefill": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALBLOCKSDESTRREFILLS"); break;

                case "Statistic_TotalDestroyedBaddy": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALBLOCKSDESTRBADDY"); break;

                case "Statistic_TotalBulletsAvoided": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALBULLETSAVOIDED"); break;

                case "Statistic_TotalLines1": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES1"); break;

                case "Statistic_TotalLines2": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES2"); break;

                case "Statistic_TotalLines3": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES3"); break;

                case "Statistic_TotalLines4": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES4"); break;

                case "Statistic_TotalLines5": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES5"); break;

                case "Statistic_TotalLines6": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES6"); break;
                
                case "Statistic_CurrentPoints": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_CURRENTPOINTS"); break;

                case "Statistic_CurrentLines": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_CURRENTLINES"); break;

                // These Current statistics for figures, destroyed blocks and bullets use the same
                // dialog keys as their Total counterparts.
                case "Statistic_CurrentFigures": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALFIGURES"); break;

                case "Statistic_CurrentDestroyedRefill": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALBLOCKSDESTRREFILLS"); break;

                case "Statistic_CurrentDestroyedBaddy": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALBLOCKSDESTRBADDY"); break;

                case "Statistic_CurrentBulletsAvoided": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALBULLETSAVOIDED"); break;

                case "Statistic_CurrentLines1": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES1"); break;

                case "Statistic_CurrentLines2": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES2"); break;

                case "Statistic_CurrentLines3": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES3"); break;

                case "Statistic_CurrentLines4": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES4"); break;

                case "Statistic_CurrentLines5": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES5"); break;

                case "Statistic_CurrentLines6": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_STAT_TOTALLINES6"); break;

                case "Statistic_RoomPoints":
                    // Builds a per-room key from the room name with dashes removed and
                    // upper-cased, so room "a-01" gives ..._ROOM_A01. The ..._HALL_A01 key is used
                    // instead when the dialog has it.
                    string res = "CC_EVIDENCE02_CELESTRIS_ROOM_" + room_name.Replace("-", "").ToUpper();
                    if (Dialog.Has(res.Replace("ROOM", "HALL")))
                        res = res.Replace("ROOM", "HALL");
                    // The raw dialog text is used, with {n} markers turned into spaces and
                    // question marks removed.
                    label = Dialog.Get(res).Replace("{n}", " ").Replace("?", "");
                    break;

                case "Debug_ShowCompletionFlags":
                    label = "";
                    // Each flag gets a line break before it. The label therefore begins with a
                    // break when any flag exists and stays empty when none do.
                    foreach (string flag in BelveRelModule.Instance.SaveData.CelestrisCompletionFlags)
                        label += Environment.NewLine + flag;
                    break;

                case "ScoreRecord":
                case "LinesRecord":
                case "PointsRecord":
                case "TimeRecord": label = Dialog.Clean("CC_EVIDENCE02_CELESTRIS_LABEL_RECORD"); break;
                    
                case "Label": 
                // Both parts are cleared, so only the text field is drawn.
                case "Text": label = ""; separator = ""; break;

                // An unknown tag shows "???" so a mistyped tag is visible in game.
                default: label = "???"; break;
            }
        }

        /// <summary>
        /// Recomputes the value every frame. Tags with no case here, such as Next, keep their
        /// current text, which starts empty, so only the label and separator show.
        /// </summary>
        public override void Update() {            
            switch (tag)
            {                
                case "Goal": text = GameController.GetGoalInfo(); break;

                case "Time": text = GameController.GetTimeAsString(); break;
                
                case "GoalPercent": text = GameController.GetGoalInfoPercent(); break;

                // Record lookups are keyed by the current room name, level.Session.Level, not by
                // the configured room_name.
                case "LinesRecord": text = GameController.GetLevelRecordLines(level.Session.Level).ToString(); break;

                case "ScoreRecord": text = BelveRelModule.Instance.SaveData.CelestrisScoreRecord.ToString(); break;

                case "UsedRefills": text = GameController.GetCountUsedRefills().ToString(); break;

                case "Lines": text = BelveRelModule.Instance.Session.CelestrisCurrentLines.ToString(); break;

                case "Score": text = BelveRelModule.Instance.Session.CelestrisCurrentScore.ToString(); break;

                case "Speed": 
                    // A missing source entity leaves the previous text in place instead of
                    // clearing it.
                    if (entity_parent == null)
                        break;
                    text = (entity_parent as CelestrisFigureGenerator).GetCurrentSpeed();
                    break;

                case "InflationCost":
                    if (entity_parent == null)
                        break;
                    text = (entity_parent as CelestrisInflationEntity).GetActionCostVisual.ToString();
                    break;

                case "BadelinePower":
                    if (entity_parent == null)
                        break;
                    // The power counter is shown with two decimal places.
                    text = (entity_parent as BaddySuperpowersEntity).GetPowerCounter.ToString("0.00");
                    break;

                case "Statistic_TotalPoints": text = BelveRelModule.Instance.SaveData.CelestrisTotalPoints.ToString(); break;

                case "Statistic_TotalLines1": text = BelveRelModule.Instance.SaveData.CelestrisTotalLines1.ToString();  break;

                case "Statistic_TotalLines2": text = BelveRelModule.Instance.SaveData.CelestrisTotalLines2.ToString(); break;

                case "Statistic_TotalLines3": text = BelveRelModule.Instance.SaveData.CelestrisTotalLines3.ToString(); break;

                case "Statistic_TotalLines4": text = BelveRelModule.Instance.SaveData.CelestrisTotalLines4.ToString(); break;

                case "Statistic_TotalLines5": text = BelveRelModule.Instance.SaveData.CelestrisTotalLines5.ToString(); break;

                case "Statistic_TotalLines6": text = BelveRelModule.Instance.SaveData.CelestrisTotalLines6.ToString(); break;

                case "Statistic_TotalLines": text = BelveRelModule.Instance.SaveData.CelestrisTotalLines.ToString(); break;
                
                case "Statistic_RoomPoints": 
                    // Reads the points stored for the configured room_name, and shows "-" when
                    // that room has no entry.
                    text = BelveRelModule.Instance.SaveData.CelestrisLevelPoints.ContainsKey(room_name) ? BelveRelModule.Instance.SaveData.CelestrisLevelPoints[room_name].ToString() : "-";
                    break;

                case "Statistic_TotalFigures": text = BelveRelModule.Instance.SaveData.CelestrisTotalFiguresCreated.ToString(); break;
                
                case "Statistic_TotalDestroyedBaddy": text = BelveRelModule.Instance.SaveData.CelestrisTotalBlocksDestroyedBaddy.ToString(); break;

                case "Statistic_TotalBulletsAvoided": text = BelveRelModule.Instance.SaveData.CelestrisTotalBulletsAvoided.ToString(); break;

                case "Statistic_CurrentPoints": text = BelveRelModule.Instance.Session.CelestrisTotalPoints.ToString(); break;

                case "Statistic_CurrentLines1": text = BelveRelModule.Instance.Session.CelestrisTotalLines1.ToString(); break;

                case "Statistic_CurrentLines2": text = BelveRelModule.Instance.Session.CelestrisTotalLines2.ToString(); break;

                case "Statistic_CurrentLines3": text = BelveRelModule.Instance.Session.CelestrisTotalLines3.ToString(); break;

                case "Statistic_CurrentLines4": text = BelveRelModule.Instance.Session.CelestrisTotalLines4.ToString(); break;

                case "Statistic_CurrentLines5": text = BelveRelModule.Instance.Session.CelestrisTotalLines5.ToString(); break;

                case "Statistic_CurrentLines6": text = BelveRelModule.Instance.Session.CelestrisTotalLines6.ToString(); break;

                case "Statistic_CurrentLines": text = BelveRelModule.Instance.Session.CelestrisTotalLines.ToString(); break;
                
                case "Statistic_CurrentDestroyedBaddy": text = BelveRelModule.Instance.Session.CelestrisTotalBlocksDestroyedBaddy.ToString(); break;

                case "Statistic_CurrentBulletsAvoided": text = BelveRelModule.Instance.Session.CelestrisTotalBulletsAvoided.ToString(); break;

                case "GoalOnly": text = GameController.GetGoalFinish().ToString(); break;

                case "Points": text = BelveRelModule.Instance.Session.CelestrisCurrentPoints.ToString(); break;

                case "PointsRecord": text = GameController.GetLevelRecordPoints(level.Session.Level).ToString(); break;                

                case "TimeRecord": text = GameController.GetLevelRecordTime(level.Session.Level).ToStringAlternative("0.0"); break;

                case "TimeLimit": text = GameController.GetTimeLimit(); break;

                case "CollectedBonuses": text = GameController.GetCountCollectedBonuses().ToString(); break;
                
                case "Statistic_TotalDestroyedRefill": text = BelveRelModule.Instance.SaveData.CelestrisTotalBlocksDestroyedRefill.ToString(); break;

                case "Statistic_CurrentFigures": text = BelveRelModule.Instance.Session.CelestrisTotalFiguresCreated.ToString(); break;

                case "Statistic_CurrentDestroyedRefill": text = BelveRelModule.Instance.Session.CelestrisTotalBlocksDestroyedRefill.ToString(); break;
            }
            base.Update();
        }

        public override void Render() {
            Vector2 camera = this.level.Camera.Position;
            Vector2 coef_camera = camera + new Vector2(160, 90);
            // Converts world to HUD coordinates: the offset from the camera is scaled by 6, which
            // maps the 320x180 view onto 1920x1080. The offset from the view centre, times
            // koef_floating, is added first and pushes labels outward. With k = 0.2 and a label at
            // (260,90) from the camera, this gives (260,90) + (100,0)*0.2 = (280,90), drawn at
            // (1680,540).
            Vector2 rel_pos = ((Position - camera) + (Position - coef_camera) * koef_floating) * 6;

            // In mirror mode the X coordinate is reflected across the 1920-pixel HUD width, while
            // the text itself is not mirrored.
            if (SaveData.Instance != null && SaveData.Instance.Assists.MirrorMode)            
                rel_pos.X = 1920 - rel_pos.X;
            
            // The text is centred on the point, and the 2-pixel black outline fades with the same
            // alpha as the text.
            ActiveFont.DrawOutline(label+separator+text, rel_pos, new Vector2(0.5f, 0.5f), Vector2.One * size, color * alpha, 2f, Color.Black * alpha);
        }

        public string GetTag => tag;
    }
}
