/*
 * Runs a draining points economy for a Celestris game. Once active, and while the game is in its
 * normal state, it adds a one-time starting balance, then takes points away on a fixed timer and
 * ends the game when the balance falls to zero or below. It also tracks an action cost that grows
 * on each AddCost call, plus a displayed counter that climbs toward that cost one unit at a time
 * with a sound and a shaking label. Static hooks on strawberry and key collection subtract the
 * goal amount when the finish event matches and this entity is in the level.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Celestris;

[CustomEntity("BelveRel/CelestrisInflationEntity")]
internal class CelestrisInflationEntity : Entity
{
    public CelestrisInflationEntity(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        action = data.Attr("action","OnDashRefill");
        game_start_points = data.Int("gameStartPoints",200);
        action_cost = data.Int("actionCostStart",100);
        action_cost_add = data.Int("actionCostAdd",25);
        action_cost_visual = action_cost;
        is_show_labels = data.Bool("showLabels",true);
        flag_activate = data.Attr("flagActivate","");
        // With no activation flag the entity starts active; otherwise Update waits for that
        // session flag.
        is_active = flag_activate == "";
        is_add_start_points = true;

        int points_decrease_per_second = data.Int("pointsDecreasePerSecond", 10);

        // Points drop in whole chunks of about 7% of the rate per second, at least 1, with the
        // period scaled to match. For 10 per second: 0.7 truncates to 0, so 1 point every 0.1s.
        // For 100 per second: 7 points every 0.07s.
        decrease_points = Math.Max(1, (int)(0.07f*points_decrease_per_second));
        decrease_period = 1f*decrease_points/points_decrease_per_second;
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        // The red flash follows the player and stays off until Update sees the balance cross 100.
        scene.Add(entity_flash = new FishHeavenPlayerFlash(scene.Tracker.GetEntity<Player>(), Color.Red, 0.07f));

        // Only the label tagged "InflationCost" is shaken; its resting position is saved so the
        // shake can be undone.
        entity_label = scene.Entities.FindAll<CelestrisParamLabel>().Find(t => t.GetTag == "InflationCost");
        if (entity_label != null) {
            pos_label = entity_label.Position;
        }

        // The static guard hooks the collection methods once per process, not once per entity
        // instance.
        if (!is_loaded) {
            On.Celeste.Strawberry.OnCollect += onStrawberryCollect;
            On.Celeste.Key.OnPlayer += onKeyCollect;
            is_loaded = true;
        }
    }

    public override void Update()
    {
        base.Update();
        if (!is_active && SceneAs<Level>().Session.GetFlag(flag_activate)) {
            is_active = true;
        }
        if (is_active && GameController.GetGameState() == GameStateEnum.Normal) {
            // The starting balance is added once, on the first normal-state frame after
            // activation, unless DeactivateStartPoints cleared the flag first.
            if (is_add_start_points) {
                GameController.AddPoints(game_start_points);
                is_add_start_points = false;
            }
            if (BelveRelModule.Instance.Session.CelestrisCurrentPoints > 0) {
                decrease_timer += Engine.DeltaTime;
                if (decrease_timer >= decrease_period) {
                    decrease_timer = 0;
                    GameController.AddPoints(-decrease_points);
                    // Passing true brings a negative balance back to exactly zero before the game
                    // over.
                    CheckGameover(true);
                }
            }

            is_player_flashing = BelveRelModule.Instance.Session.CelestrisCurrentPoints < 100;
            // Activate is called only when the state changes, not on every frame.
            if (is_player_flashing != is_player_flashing_old) {
                entity_flash.Activate(is_player_flashing);
            }
            is_player_flashing_old = is_player_flashing;

            // The displayed cost climbs by one every 0.03s until it equals the real cost. After
            // AddCost, the first step waits out the 0.3s delay.
            if (action_cost_visual < action_cost) {
                if (action_visual_delay > 0) {
                    action_visual_delay -= Engine.DeltaTime;
                    return;
                }
                Audio.Play("event:/ui/postgame/death_count");
                action_cost_visual += 1;
                action_visual_delay = 0.03f;

                if (entity_label != null) {
                    // Next(-2,2) yields -2 to 1, so the label jitters up to two pixels up and one
                    // pixel down.
                    entity_label.Position = pos_label + new Vector2(0, Calc.Random.Next(-2,2));
                    if (action_cost_visual == action_cost) {
                        entity_label.Position = pos_label;
                    }
                }
            }
        }
    }

    public void AddCost() {
        action_cost += action_cost_add;
        // Example: a cost of 100 with an add of 25 becomes 125. The display then pauses for 0.3s
        // and ticks 25 times.
        action_visual_delay = 0.3f;
    }

    public void DeactivateStartPoints() {
        is_add_start_points = false;
    }

    public void CheckGameover(bool null_points)
    {
        if (BelveRelModule.Instance.Session.CelestrisCurrentPoints <= 0) {
            if (null_points) {
                // Example: a balance of -3 gets +3 added, leaving 0.
                GameController.AddPoints(-BelveRelModule.Instance.Session.CelestrisCurrentPoints);
            }

            if (CelestrisGridEntity.Instance != null) {
                CelestrisGridEntity.Instance.SetGameoverAction(GameoverAction.InflationDebt);
            }
            GameController.Gameover();
        }
    }

    public string GetAction => action;
    public int GetActionCost => action_cost;
    public int GetActionCostVisual => action_cost_visual;
    public int GetStartPoints => game_start_points;

    public bool isShowLabels => is_show_labels;

    static void onStrawberryCollect(On.Celeste.Strawberry.orig_OnCollect orig, Strawberry self)
    {
        orig(self);
        if (self.SceneAs<Level>().Entities.FindFirst<CelestrisInflationEntity>() != null && GameController.GoalType() == GoalEnum.Points) {
            if (GameController.GetFinishEvent() == FinishEventEnum.RevealBerry || GameController.GetFinishEvent() == FinishEventEnum.CollectBerry) {
                // The goal amount is paid out of the balance when the berry is collected or
                // revealed.
                GameController.AddPoints(-(int)GameController.GetGoalFinish());
            }
        }
    }

    static void onKeyCollect(On.Celeste.Key.orig_OnPlayer orig, Key self, Player player)
    {
        orig(self, player);
        if (self.SceneAs<Level>().Entities.FindFirst<CelestrisInflationEntity>() != null && GameController.GoalType() == GoalEnum.Points) {
            if (GameController.GetFinishEvent() == FinishEventEnum.RevealKey || GameController.GetFinishEvent() == FinishEventEnum.CollectKey) {
                GameController.AddPoints(-(int)GameController.GetGoalFinish());
                // The key path also records a completion flag in the save data.
                BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Add("GrannyInflation");
            }
        }
    }

    FishHeavenPlayerFlash entity_flash;
    CelestrisParamLabel entity_label;
    Vector2 pos_label;

    string action;
    string flag_activate;
    int game_start_points;
    int action_cost;
    int action_cost_add;
    int action_cost_visual;
    int decrease_points;
    float decrease_timer;
    float decrease_period;
    float action_visual_delay;
    bool is_active;
    bool is_show_labels;
    bool is_add_start_points;
    bool is_player_flashing;
    bool is_player_flashing_old;
    /// <summary>
    /// Shared by all instances, so the hooks stay registered after an entity is removed.
    /// </summary>
    static bool is_loaded = false;
}
