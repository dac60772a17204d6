/*
 * Hides a strawberry or key in the room until a goal is reached, then reveals it in place or moves
 * it onto the player. Awake finds the target, drops the condition if the target is already
 * collected, and otherwise moves the target 1000 pixels up and makes it invisible and
 * non-collidable. Goals are polled in Update every 0.1 seconds or pushed in through GetEvent.
 * Activate records an optional save-data flag, plays a sound, undoes the hiding and removes this
 * entity, so it fires at most once.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Linq;

namespace Celeste.Mod.BelveRel.Celestris;

[CustomEntity("BelveRel/CelestrisAdditionalCondition")]
internal class CelestrisAdditionalCondition : Entity
{
    private Entity entity_child;

    private FinishEventEnum action;
    private string goal_type;

    private string sound;
    private string flag_savedata;
    private string flag_session;

    private int entity_id;
    private int goal;

    private bool is_activated;
    private bool is_check_savedata_on_start;

    public CelestrisAdditionalCondition(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        // An unrecognised action string stays Nothing: no target is searched for and activation
        // only sets flags and plays the sound.
        action = FinishEventEnum.Nothing;
        switch (data.Attr("action", "RevealBerry"))
        {
            // These names map to the collect action, which places the item at the player's center
            // instead of its own spot.
            case "RevealBerryOnPlayer":
            case "CollectBerry":
            case "Collect berry":
                action = FinishEventEnum.CollectBerry;
                break;
            case "Reveal berry":
            case "RevealBerry":
                action = FinishEventEnum.RevealBerry;
                break;
            case "Collect key":
                action = FinishEventEnum.CollectKey;
                break;
            case "Reveal key":
                action = FinishEventEnum.RevealKey;
                break;
        }

        entity_id = data.Int("entityID", 0);
        flag_savedata = data.Attr("savedataFlag", "");
        flag_session = data.Attr("sessionFlag", "");
        is_check_savedata_on_start = data.Bool("checkSavedataOnStart", false);

        goal_type = data.Attr("goalType", "default");
        goal = data.Int("goal", 0);

        sound = data.Attr("sound", "event:/new_content/game/10_farewell/strawberry_gold_detach");
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        entity_child = GetEntityChild();
        if (entity_child != null)
        {
            // With no entityID configured, the first matching item is taken and its ID is adopted,
            // so the collected check below still works.
            if (entity_id == 0)
                entity_id = (entity_child as Strawberry)?.ID.ID ?? (entity_child as Key)?.ID.ID ?? 0;

            if (entity_id > 0)
            {
                Level level = (scene as Level);
                // The item is already collected. It is removed unless it is among the player's
                // followers, which keeps a carried item from being deleted, and the condition goes
                // away with it.
                if (level.isKeyCollected(entity_id))
                {
                    if (entity_child != null)
                    {
                        Player player = level.Tracker.GetEntity<Player>();
                        bool is_player_leader = false;
                        if (player != null)
                        {
                            foreach (Follower follower in player.Leader.Followers)
                            {
                                if (follower.Entity == entity_child)
                                {
                                    is_player_leader = true;
                                }
                            }
                        }

                        if (!is_player_leader)
                            entity_child.RemoveSelf();
                    }
                    RemoveSelf();
                    return;
                }
            }

            // Hidden by a 1000-pixel upward shift. Activate undoes it with +1000 for reveal
            // actions, while collect actions set the position to the player instead.
            entity_child.Position -= new Vector2(0, 1000);
            entity_child.Visible = false;
            entity_child.Collidable = false;
        }

        // This goal is checked only once, here, with a hidden activation that plays no sound. If
        // the flag is missing, the entity is still removed and its item stays hidden.
        if (goal_type == "CheckSavedataFlag")
        {
            if (flag_savedata != "" && BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Contains(flag_savedata))
                Activate(true);
            RemoveSelf();
            return;
        }

        // Lets another goal type complete at once when its save-data flag was earned earlier.
        if (is_check_savedata_on_start && flag_savedata != "" && BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Contains(flag_savedata))
        {
            Activate(true);
            RemoveSelf();
        }
    }

    private Entity GetEntityChild()
    {
        Level level = SceneAs<Level>();

        switch (action)
        {
            case FinishEventEnum.CollectBerry:
            case FinishEventEnum.RevealBerry:
                // An entityID of 0 matches any item, so FirstOrDefault returns the first one
                // found.
                return level.Entities.FindAll<Strawberry>().FirstOrDefault(t => entity_id == 0 || t.ID.ID == entity_id);
            case FinishEventEnum.CollectKey:
            case FinishEventEnum.RevealKey:
                return level.Entities.FindAll<Key>().FirstOrDefault(t => entity_id == 0 || t.ID.ID == entity_id);
            default:
                return null;
        }
    }

    public override void Update()
    {
        base.Update();

        // The is_activated check stops repeats between Activate and the removal taking effect.
        // Each comparison is >=, so a goal of 0 fires on the first poll.
        if (!is_activated && Scene.OnInterval(0.1f)) 
        switch (goal_type)
        {
            case "Goal":
            case "default":
                if (GameController.GetGoalCurrent() >= goal)
                    Activate();
                break;
            case "Lines":
                if (BelveRelModule.Instance.Session.CelestrisCurrentLines >= goal)
                    Activate();
                break;
            case "Points":
                if (BelveRelModule.Instance.Session.CelestrisCurrentPoints >= goal)
                    Activate();
                break;
            case "Score":
                if (BelveRelModule.Instance.Session.CelestrisCurrentScore >= goal)
                    Activate();
                break;
            case "Time":
                if (GameController.GetTime() >= goal)
                    Activate();
                break;
            case "CheckSessionFlag":
                if (SceneAs<Level>().Session.GetFlag(flag_session))
                    Activate();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Handles goals that are reported from outside rather than polled. The event name must equal
    /// goalType, and only Multiline and UsedRefills do anything.
    /// </summary>
    public void GetEvent(string ev, int val)
    {
        if (!is_activated && ev == goal_type)
        {
            switch (ev)
            {
                case "Multiline":
                    if (val >= goal)
                        Activate();
                    break;
                case "UsedRefills":
                    // UsedRefills is an upper bound: with goal 2, values 0, 1 or 2 activate and 3
                    // does not.
                    if (val <= goal)
                        Activate();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// The hidden parameter only suppresses the sound; flags and the reveal still happen.
    /// </summary>
    public void Activate(bool hidden = false)
    {
        is_activated = true;

        // The Contains check keeps the save-data list free of duplicate entries.
        if (flag_savedata != "" && !BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Contains(flag_savedata))
            BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Add(flag_savedata);

        if (sound != "" && !hidden)
            Audio.Play(sound);

        switch (action)
        {
            case FinishEventEnum.RevealBerry:
            case FinishEventEnum.RevealKey:
            case FinishEventEnum.CollectBerry:
            case FinishEventEnum.CollectKey:
                if (entity_child != null)
                {
                    if (action == FinishEventEnum.CollectBerry || action == FinishEventEnum.CollectKey)
                    {
                        Player player = Scene.Tracker.GetEntity<Player>();
                        if (player != null)
                            entity_child.Center = player.Center;
                    }
                    else
                        entity_child.Position += new Vector2(0, 1000);

                    entity_child.Visible = true;
                    entity_child.Collidable = true;
                }
                break;
            default:
                break;
        }

        RemoveSelf();
    }
}
