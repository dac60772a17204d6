/*
 * Runs the rules of one Celestris round as static state. It reads the goal type, finish event,
 * goal amount and time limit from entity data, counts time and progress, and triggers the finish
 * or game-over handling. Initialize must come before Load, because Initialize clears the inflation
 * entity that Load looks up. Update advances the clock each frame, while AddPoints, AddLine and
 * the goal setters feed progress into SetGoalCurrent, which calls Finish once the goal is met.
 * Finish releases rewards, clears hazards and starts the matching cutscene, and the per-level
 * bests and the score record are kept in the module's save data.
 */
using Monocle;
using System;
using Microsoft.Xna.Framework;
using MonoMod.Utils;

namespace Celeste.Mod.BelveRel.Celestris;

internal class GameController {
    private static FinishEventEnum event_finish;
    private static GameStateEnum state;
    private static GoalEnum goal_type;
    private static CelestrisDifficultyIncreaseEntity entity_difficulty;
    private static CelestrisInflationEntity entity_inflation;
    private static string event_finish_cutscene;
    /// <summary>
    /// goal_current counts progress toward goal_finish, and time_current holds the seconds spent
    /// while the state is Normal.
    /// </summary>
    private static float goal_current  = 0;
    private static float goal_finish   = 0;
    private static float time_current  = 0;
    private static float time_limit    = 0;
    private static int count_refills   = 0;
    private static int count_bonuses   = 0;
    private static bool is_add_points_to_score;
    private static bool is_save_record_for_level;
    /// <summary>
    /// This is set for an Endless round on a field one cell wide; points still count for the round
    /// then, but not toward the lifetime totals.
    /// </summary>
    private static bool dont_add_points_to_total_statistic;
    private static bool is_show_shadows;
    private static bool is_time_limit   = false;
    /// <summary>
    /// This latches after a successful Finish so that later goal updates cannot run the finish
    /// sequence twice; only Initialize and SetGoalType clear it.
    /// </summary>
    private static bool is_goal_finished = false;
    

    public static void Initialize(EntityData data) {
        state                    = GameStateEnum.Normal;
        goal_current             = 0;
        goal_finish              = 0;
        time_current             = 0;
        count_refills            = 0;
        count_bonuses            = 0;
        entity_inflation         = null;
        is_goal_finished         = false;
        is_show_shadows          = data.Bool("showShadows", true);
        is_add_points_to_score   = data.Bool("addPointsToScore", false);
        is_save_record_for_level = data.Bool("saveLevelRecord", false);
        // DestroyLines is the fallback, so an empty or unknown gameType plays as a line-clearing
        // goal.
        goal_type                = GoalEnum.DestroyLines;
        switch(data.Attr("gameType", "")) {
            case "DestroyLines":       goal_type = GoalEnum.DestroyLines;        break;
            case "DestroyFigures":
            case "KillAliens":         goal_type = GoalEnum.DestroyBlocks; break;
            case "DestroyBlocks":      goal_type = GoalEnum.DestroyBlocksRequired;     break;
            case "FillBlocks":         goal_type = GoalEnum.FillBlocks;          break;
            case "AlienBreakBox":      goal_type = GoalEnum.FinalBattlePhase2;     break;
            case "Time":               goal_type = GoalEnum.Time;                break;
            case "FinalBattle":        goal_type = GoalEnum.FinalBattlePhase1;     break;
            case "Points":             goal_type = GoalEnum.Points;              break;
            case "DoorOpen":           goal_type = GoalEnum.DoorOpen;            break;
            case "DestroyTurrets":     goal_type = GoalEnum.AlienTurrets;        break;
            case "Endless":            goal_type = GoalEnum.Endless;             break;
            case "Pellets":            goal_type = GoalEnum.PortalPellets;       break;
            case "HelpyBasket":        goal_type = GoalEnum.HelpyBasket;         break;
            case "DestroyLines2":      goal_type = GoalEnum.DestroyLines2;       break;
            case "DestroyLines3":      goal_type = GoalEnum.DestroyLines3;       break;
            case "DestroyLines4":      goal_type = GoalEnum.DestroyLines4;       break;
            case "DestroyLines5":      goal_type = GoalEnum.DestroyLines5;       break;
            case "DestroyLines6":      goal_type = GoalEnum.DestroyLines6;       break;
            case "DestroyLinesRequired":
                goal_type = GoalEnum.DestroyLinesRequired;
                break;
            case "Nothing":            goal_type = GoalEnum.Nothing;             break;
        }
        // If the grid singleton is not set yet, this flag stays false.
        dont_add_points_to_total_statistic = goal_type == GoalEnum.Endless && CelestrisGridEntity.Instance != null && CelestrisGridEntity.Instance.GetFieldWidth == 1;

        event_finish = FinishEventEnum.GoToNextLevel;
        event_finish_cutscene = "";
        var goal_event = data.Attr("goalEvent", "");
        // A goalEvent such as SpecialCutscene_A12 selects the cutscene path, with A12 as the
        // cutscene name. Other values go to the switch, and an unknown value keeps GoToNextLevel.
        if(goal_event.StartsWith("SpecialCutscene_")) {
            event_finish = FinishEventEnum.SpecialCutscene;
            event_finish_cutscene = goal_event.After("SpecialCutscene_");
        }
        else
            switch(data.Attr("goalEvent", "")) {
                case "Collect berry":     event_finish = FinishEventEnum.CollectBerry;     break;
                case "Reveal berry":      event_finish = FinishEventEnum.RevealBerry;      break;
                case "Collect key":       event_finish = FinishEventEnum.CollectKey;       break;
                case "Reveal key":        event_finish = FinishEventEnum.RevealKey;        break;
                case "SendPortalSignal":  event_finish = FinishEventEnum.SendPortalSignal;     break;
                case "BatteryDoorOpen":   event_finish = FinishEventEnum.BatteryDoorOpen;     break;
                case "Nothing":           event_finish = FinishEventEnum.Nothing;          break;
            }

        goal_finish = data.Float("goal", 0);

        time_limit = data.Float("timeLimit", 0);
        // A timeLimit of 0 or below means the round has no limit.
        is_time_limit = time_limit > 0;
    }

    public static void Load(Level level) {
        entity_difficulty = level.Entities.FindFirst<CelestrisDifficultyIncreaseEntity>();
        entity_inflation = level.Entities.FindFirst<CelestrisInflationEntity>();
    }

    public static void Update(Level level) {
        // The clock runs only while the state is Normal.
        if(state == GameStateEnum.Normal) {
            time_current += Engine.DeltaTime;
            // Gameover clears is_time_limit, so this fires once instead of every frame.
            if(is_time_limit && time_current >= time_limit) Gameover();
        }
        // Capping at goal_finish keeps the shown remainder at 0 and lets SetGoalCurrent reach
        // Finish. With a goal of 60, at 60.02 s goal_current becomes 60 and the round finishes.
        if(goal_type == GoalEnum.Time && state == GameStateEnum.Normal)
            SetGoalCurrent(Math.Min(time_current, goal_finish));

        // Saves the survived time every frame; SaveCurrentRecord keeps the larger of the stored
        // time and the current time.
        if(goal_type == GoalEnum.Endless && is_save_record_for_level)
            SaveCurrentRecord(level, "time");
    }

    public static float GetGoalCurrent() { return goal_current; }
    public static float GetGoalFinish() { return goal_finish; }

    public static void AddGoalCurrent(float value, bool is_check_finish = true) { SetGoalCurrent(goal_current + value, is_check_finish); }

    /// <summary>
    /// Finish runs only when checking is on and the goal is reached. If Finish returns early
    /// because no player is tracked, is_goal_finished stays false, so a later update tries again.
    /// </summary>
    public static void SetGoalCurrent(float value, bool is_check_finish = true) {
        goal_current = value;
        if(is_check_finish && goal_current >= goal_finish && !is_goal_finished) Finish();
    }

    public static void Finish() {
        // A round that has already ended by a win, a game over or an earlier finish is left alone.
        if(state == GameStateEnum.Win || state == GameStateEnum.Gameover || is_goal_finished) return;
        var grid   = CelestrisGridEntity.Instance;
        var level  = grid.SceneAs<Level>();
        var player = level.Tracker.GetEntity<Player>();

        // Returning before any flag is set keeps the round unfinished while no player is tracked.
        if(player == null) return;
        is_goal_finished   = true;
        grid.isFinished    = true;
        // Switching the limit off stops Update from calling Gameover after the goal is met.
        is_time_limit      = false;
        if(is_save_record_for_level) SaveCurrentRecord(level);

        // Refill statistic
        foreach(var addCond in level.Entities.FindAll<CelestrisAdditionalCondition>())
            addCond.GetEvent("UsedRefills", count_refills);

        // Final
        switch(event_finish) {
            case FinishEventEnum.Nothing:
                break;
            // Gathers every strawberry in the level at the player's centre and makes each one
            // visible and collidable.
            case FinishEventEnum.CollectBerry:
                Audio.Play("event:/new_content/game/10_farewell/strawberry_gold_detach");
                foreach(var item in level.Entities.FindAll<Strawberry>()) {
                    item.Position = player.Center;
                    item.Visible = true;
                    item.Collidable = true;
                }
                break;
            // Leaves the strawberries in place but makes them collidable, and sets the colour of
            // their sprite field, reached by name through DynData, to white.
            case FinishEventEnum.RevealBerry:
                Audio.Play("event:/new_content/game/10_farewell/strawberry_gold_detach");
                foreach(var item in level.Entities.FindAll<Strawberry>()) {
                    item.Collidable = true;
                    DynData<Strawberry> data = new(item);
                    data.Get<Monocle.Sprite>("sprite").Color = Color.White;
                }
                break;
            case FinishEventEnum.CollectKey:
                foreach(var item in level.Entities.FindAll<Key>()) {
                    item.Position = player.Center;
                    item.Visible = true;
                    item.Collidable = true;
                }
                break;
            case FinishEventEnum.RevealKey:
                foreach(var item in level.Entities.FindAll<Key>()) {
                    item.Collidable = true;
                    DynData<Key> data = new(item);
                    data.Get<Monocle.Sprite>("sprite").Color = Color.White;
                }
                break;
            case FinishEventEnum.SendPortalSignal:
                Portaline.PortalController.SendSignal(level, grid.GetNextLevelID, true);
                break;
        }
        // Only GoToNextLevel and SpecialCutscene go past this point. The other events, including
        // BatteryDoorOpen, which has no case above, end here without setting Win.
        if(event_finish != FinishEventEnum.GoToNextLevel && event_finish != FinishEventEnum.SpecialCutscene) return;
        // The FinalBattle and BlessedBurritoDay cutscenes leave the state and every entity in
        // place. All other paths mark the win and remove falling figures, unfixed block figures,
        // seekers and their spawn points, BadelineOldsite, the final boss with its beams and
        // shots, spikes, and the boss shots that can hurt the player.
        if(event_finish != FinishEventEnum.SpecialCutscene || (event_finish_cutscene != "FinalBattle" && event_finish_cutscene != "BlessedBurritoDay")) {
            state = GameStateEnum.Win;

            foreach(var item in level.Entities.FindAll<TetrisFigure>()) item.RemoveSelf();
            foreach(var item in level.Entities.FindAll<TetrisBlockFigure>().FindAll(t => !t.isFixed)) item.RemoveSelf();
            foreach(var item in level.Entities.FindAll<SeekerSpawnPoint>()) item.RemoveSelf();
            foreach(var item in level.Entities.FindAll<Seeker>()) item.RemoveSelf();
            foreach(var item in level.Entities.FindAll<BadelineOldsite>()) item.RemoveSelf();

            foreach(var item in level.Entities.FindAll<FinalBoss>()) item.RemoveSelf();
            foreach(var item in level.Entities.FindAll<FinalBossBeam>()) item.RemoveSelf();
            foreach(var item in level.Entities.FindAll<FinalBossShot>()) item.RemoveSelf();

            foreach(var item in level.Entities.FindAll<Spikes>()) item.RemoveSelf();

            foreach(var item in level.Entities.FindAll<BossShot>().FindAll(t => t.isCanDamagePlayer)) item.RemoveSelf();
        }
        // A cutscene name that is not matched in this chain, such as BlessedBurritoDay, adds no
        // cutscene.
        if(event_finish == FinishEventEnum.GoToNextLevel)
            level.Add(new ChangeLevelCutscene(player, grid.GetNextLevelID, Vector2.Zero, false, true));
        else if(event_finish_cutscene == "Intro01")
            level.Add(new ChangeLevelCutscene(player, grid.GetNextLevelID, Vector2.Zero, false, true, "CC_EVIDENCE02_CELESTRIS_DIALOGUE_INTRO_PART3A"));
        else if(event_finish_cutscene == "Intro02")
            level.Add(new ChangeLevelCutscene(player, grid.GetNextLevelID, Vector2.Zero, false, true, "CC_EVIDENCE02_CELESTRIS_DIALOGUE_INTRO2_10"));
        else if(event_finish_cutscene == "A12")
            level.Add(new CS_Celestris_A12_Finish(player, grid.GetNextLevelID, Vector2.Zero));
        else if(event_finish_cutscene == "D98")
            level.Add(new CS_Celestris_D98_Finish(player));
        else if(event_finish_cutscene == "FinalBattle") {
            // While the phase-2 session flag is unset, the battle moves on to phase 2. After that,
            // the ending depends on whether the MultiplyPlayer's teleport count is above zero.
            var multiplyPlayer = level.Entities.FindFirst<MultiplyPlayer>();
            if(!level.Session.GetFlag("CS_Celestris_FlagPhase2")) level.Add(new CS_Celestris_FinalBattlePhase2(player));
            else if(multiplyPlayer != null && multiplyPlayer.GetCountTeleports > 0) // End happy
                level.Add(new CS_Celestris_FinalBattleFinish(player));
            else // End sad
                level.Add(new CS_Celestris_FinalBattleFinishB(player));
        }
        else if(event_finish_cutscene == "MoonberryBattle")
            level.Add(new CS_Celestris_D99_Finish(player));
        else if(event_finish_cutscene == "SuicideBattle") level.Add(new CS_Celestris_SuicideRoom_Finish(player));
    }

    /// <summary>
    /// Starts the grid's game-over coroutine only for a living player, and always clears the time
    /// limit so Update stops calling this method; the state itself is not changed here.
    /// </summary>
    public static void Gameover() { 
        var grid = CelestrisGridEntity.Instance;
        var player = Engine.Scene.Tracker.GetEntity<Player>();

        if(grid != null && player != null && !player.Dead)
            grid.Add(new Coroutine(grid.CoroutineGameover(player.Center)));

        is_time_limit = false;
    }

    public static FinishEventEnum GetFinishEvent() { return event_finish; }
    public static string          GetFinishCutscene() { return event_finish_cutscene; }

    public static GameStateEnum GetGameState() { return state; }

    /// <summary>
    /// Win and Gameover are final for this setter; only Initialize and SetGoalType put the state
    /// back to Normal.
    /// </summary>
    public static void SetGameState(GameStateEnum value) {
        if(state == GameStateEnum.Win || state == GameStateEnum.Gameover) return;
        state = value;
    }

    /// <summary>
    /// Switches to a new goal in the middle of a level. Progress, the finish latch, the state and
    /// the time limit are reset, but time_current and the refill and bonus counters keep their
    /// values.
    /// </summary>
    public static void SetGoalType(GoalEnum value, float goal) {
        goal_type   = value;
        state       = GameStateEnum.Normal;
        goal_current = 0;
        goal_finish = goal;
        is_goal_finished = false;
        is_time_limit = false;
    }

    public static GoalEnum GoalType() { return goal_type; }

    /// <summary>
    /// For Time the remainder is shown, so a goal of 60 with 12.5 s elapsed shows 47.5 seconds.
    /// Nothing shows empty text, and every other goal shows progress such as 3 / 10.
    /// </summary>
    public static string GetGoalInfo() {
        switch(goal_type) {
            case GoalEnum.Time:
                return (goal_finish - goal_current).ToStringAlternative("0.00") + "s";
            case GoalEnum.Nothing:
                return "";
        }
        return goal_current + " / " + goal_finish;
    }

    public static string GetGoalInfoPercent() { 
        // The int cast truncates, so 3 of 8 gives 37.5 and shows 37%.
        return (int)(100 * goal_current / goal_finish) + "%"; 
    }

    /// <summary>
    /// Block collisions are skipped for the FinalBattlePhase1, DestroyBlocks and Time goals.
    /// </summary>
    public static bool isCheckBlockCollisions() { return goal_type != GoalEnum.FinalBattlePhase1 && goal_type != GoalEnum.DestroyBlocks && goal_type != GoalEnum.Time; }


    /// <summary>
    /// When the given action matches the inflation entity's action, its current cost is taken off
    /// the points, then AddCost and a game-over check run on that entity.
    /// </summary>
    public static void CheckInflationEntity(string action) {
        if(entity_inflation != null && entity_inflation.GetAction == action) {
            AddPoints(-entity_inflation.GetActionCost);
            entity_inflation.AddCost();
            entity_inflation.CheckGameover(true);
        }
    }

    public static void AddCountUsedRefills() { count_refills ++; }
    public static int GetCountUsedRefills() { return count_refills; }
    
    public static void AddCountCollectedBonuses() { count_bonuses ++; }
    public static int GetCountCollectedBonuses() { return count_bonuses; }

    public static void SetShowShadows(bool value) { is_show_shadows = value; }

    public static void AddPoints(int count) {
        // Expects the current scene to be a Level; points are ignored while no living player is
        // tracked.
        var level = Engine.Scene as Level;
        var player = level.Tracker.GetEntity<Player>();
        if(player == null || player.Dead) return;
        BelveRelModule.Instance.Session.CelestrisCurrentPoints += count;
        
        if(is_save_record_for_level) SaveCurrentRecord(level, "points");
        // Only gains reach the lifetime totals in both save data and session. Losses change the
        // current points and score but never lower a total.
        if(count > 0 && !dont_add_points_to_total_statistic) {
            BelveRelModule.Instance.SaveData.CelestrisTotalPoints += count;
            BelveRelModule.Instance.Session.CelestrisTotalPoints += count;
        }

        // A label appears only for changes of 10 or more in either direction: red for losses, lawn
        // green from 1000, yellow above 10 and white for exactly 10. The text is centred
        // horizontally on the inflation entity.
        if(entity_inflation != null && entity_inflation.isShowLabels && Math.Abs(count) >= 10) {
            var color = count < 0 ? Color.Red : count >= 1000 ? Color.LawnGreen : count > 10 ? Color.Yellow : Color.White;
            var str   = (count > 0 ?  "+" : "") + count;
            level.Add(new FloatyWordsEntity(entity_inflation.Center + 
                new Vector2(-Methods.GetTextLength(str) / 2, 0), 
                str, 
                color
            ));
        }

        // The score takes losses too, and a new best is saved as soon as the score passes the
        // stored record.
        if(is_add_points_to_score) {
            BelveRelModule.Instance.Session.CelestrisCurrentScore += count;
            if(BelveRelModule.Instance.SaveData.CelestrisScoreRecord < BelveRelModule.Instance.Session.CelestrisCurrentScore)
                SaveCurrentRecord(level, "score");
        }

        // The Points goal mirrors the session's point total rather than adding count, so a total
        // of 950 against a goal of 1000 keeps the round running.
        if(goal_type == GoalEnum.Points)
            SetGoalCurrent(BelveRelModule.Instance.Session.CelestrisCurrentPoints);
    }

    /// <summary>
    /// Every cleared line raises the session count. Only DestroyLines counts each line toward the
    /// goal, and DestroyLinesRequired counts just the lines flagged with is_need_to_destroy.
    /// </summary>
    public static void AddLine(bool is_need_to_destroy = false) {
        BelveRelModule.Instance.Session.CelestrisCurrentLines ++;

        var level = Engine.Scene as Level;
        if(goal_type == GoalEnum.Endless && is_save_record_for_level) SaveCurrentRecord(level, "lines");

        if(entity_difficulty != null) {
            // The difficulty entity maps the new line total to a fall delay; a result of 0 or
            // below leaves the generators' period unchanged.
            float new_period = entity_difficulty.GetNewDelay(BelveRelModule.Instance.Session.CelestrisCurrentLines);
            if(new_period > 0) {
                foreach(var item in level.Entities.FindAll<CelestrisFigureGenerator>())
                item.SetPeriodFall(new_period);
            }
        }

        if(goal_type == GoalEnum.DestroyLines)
            AddGoalCurrent(1);

        if(goal_type == GoalEnum.DestroyLinesRequired && is_need_to_destroy)
            AddGoalCurrent(1);
    }

    /// <summary>
    /// An empty type saves all four records. Each record keeps the larger value, so a best is never
    /// lowered, and for time the longer run wins. Per-level records are keyed by the session's
    /// level name.
    /// </summary>
    public static void SaveCurrentRecord(Level level, string type = "") {
        var current_level = level.Session.Level;

        if(type == "" || type == "lines") {
            int count = BelveRelModule.Instance.Session.CelestrisCurrentLines;
            if(!BelveRelModule.Instance.SaveData.CelestrisLevelLines.ContainsKey(current_level) || 
                BelveRelModule.Instance.SaveData.CelestrisLevelLines[current_level] < count)
                    BelveRelModule.Instance.SaveData.CelestrisLevelLines[current_level] = count;
        }
        if(type == "" || type == "points") {
            int count = BelveRelModule.Instance.Session.CelestrisCurrentPoints;
            if(!BelveRelModule.Instance.SaveData.CelestrisLevelPoints.ContainsKey(current_level) ||
                BelveRelModule.Instance.SaveData.CelestrisLevelPoints[current_level] < count)
                    BelveRelModule.Instance.SaveData.CelestrisLevelPoints[current_level] = count;
        }
        if(type == "" || type == "time") {
            float time = time_current;
            if(!BelveRelModule.Instance.SaveData.CelestrisLevelTimes.ContainsKey(current_level) ||
                BelveRelModule.Instance.SaveData.CelestrisLevelTimes[current_level] < time)
                    BelveRelModule.Instance.SaveData.CelestrisLevelTimes[current_level] = time;
        }
        // The score record is a single value for the whole save, not one per level.
        if(type == "" || type == "score") {
            int count = BelveRelModule.Instance.Session.CelestrisCurrentScore;
            if(BelveRelModule.Instance.SaveData.CelestrisScoreRecord < count)
                    BelveRelModule.Instance.SaveData.CelestrisScoreRecord = count;
        }
    }

    /// <summary>
    /// Each of these lookups returns 0 for a level with no stored record.
    /// </summary>
    public static int GetLevelRecordPoints(string level_id) {
        if(!BelveRelModule.Instance.SaveData.CelestrisLevelPoints.ContainsKey(level_id)) return 0;
        return BelveRelModule.Instance.SaveData.CelestrisLevelPoints[level_id];
    }
    public static int GetLevelRecordLines(string level_id) {
        if(!BelveRelModule.Instance.SaveData.CelestrisLevelLines.ContainsKey(level_id)) return 0;
        return BelveRelModule.Instance.SaveData.CelestrisLevelLines[level_id];
    }
    public static float GetLevelRecordTime(string level_id) {
        if(!BelveRelModule.Instance.SaveData.CelestrisLevelTimes.ContainsKey(level_id)) return 0;
        return BelveRelModule.Instance.SaveData.CelestrisLevelTimes[level_id];
    }

    public static float GetTime() { return time_current; }
    public static string GetTimeAsString() { return time_current.ToStringAlternative("0.00") + "s"; }
    /// <summary>
    /// Once the limit has passed, the text stays at 0.00s. With a limit of 30 and 12.25 s elapsed
    /// it shows a remainder of 17.75 seconds, even after Finish or Gameover has switched the limit
    /// off.
    /// </summary>
    public static string GetTimeLimit() { 
        if(time_limit > 0 && time_limit < time_current) return "0.00s";
        if(time_limit > 0) return (time_limit - time_current).ToStringAlternative("0.00") + "s";
        if(!is_time_limit) return "No time limit?";
        return "Time out!"; 
    }

    /// <summary>
    /// Takes back one frame of elapsed time whatever the state is. The Time goal is updated without
    /// the finish check, so this call cannot end the round.
    /// </summary>
    public static void CancelOneFrame() { 
        time_current -= Engine.DeltaTime; 
        if(goal_type == GoalEnum.Time)
            SetGoalCurrent(time_current, false);
    }

    public static bool isShowShadows() { return is_show_shadows; }
    public static bool isAddPointsToScore() { return is_add_points_to_score; }
    public static bool isSaveRecordForLevel() { return is_save_record_for_level; }
}
