/*
 * Places an entity that shows a portal challenge's icon and, while the player stands near it,
 * types out the challenge's name and description one character per frame through a separate UI
 * entity. Completion is read from the mod's save data when the entity is built. That flag picks
 * the completed or locked texture and decides whether the text is masked with question marks. The
 * challenge text is looked up by ID in PortalStatisticController after it loads the session's
 * statistics in Added, and an unknown ID removes the entity. StatisticChallenge holds one
 * challenge's definition and tracks its progress through a session flag and a session counter
 * keyed by the challenge ID.
 */
using Celeste.Mod.Entities;
using Monocle;
using System;
using Celeste.Mod.BelveRel.Portaline;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel;

[CustomEntity("Portal/ChallengeWindow")]
class ChallengeWindow : Entity
{
    private Player player;
    private ChallengeWindowUI ui;
    private Rectangle rect;

    private string id;
    private string name;
    private string description;
    private bool is_completed;
    private bool is_show_name;
    private bool is_show_desc;
    private MTexture texture;

    private int index_name; //Индекс печати (вводимой) имени
    private int index_desc; //Индекс печати описания

    public ChallengeWindow(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        id = data.Attr("challengeID");
        // Completion is read only here, so a challenge finished while this room is loaded keeps
        // its locked texture and masked text until the entity is created again.
        is_completed = BelveRelModule.Instance.SaveData.PortalCompletedChallenges.Contains(id);
        texture = GFX.Game[data.Attr(is_completed ? "textureCompleted" : "textureLocked")];
        is_show_name = data.Bool("showNameBeforeCompletion");
        // Before completion the description is shown unless the map turns it off, while the name
        // is hidden by default.
        is_show_desc = data.Bool("showDescriptionBeforeCompletion", true);
    }

    //Заменяет любой символ, кроме пробела, на знак вопроса
    private string HideInfo(string str)
    {
        // Example: "Go up" becomes "?? ??", so the masked text keeps its word lengths and spaces.
        char[] chars = new char[str.Length];
        for (int q = 0; q < chars.Length; q++)
        {
            chars[q] = str[q] == ' ' ? ' ' : '?';
        }

        return new string(chars);
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);

        Level level = scene as Level;

        //Грузим и спавним игрового юишника
        scene.Add(ui = new ChallengeWindowUI());
        // Trigger area of 48 by 64 pixels, reaching 24 pixels left of and 16 pixels above the
        // entity's top-left corner; Update tests the player against it.
        rect = new Rectangle((int)Left - 24, (int)Top - 16, 48, 64);

        //Грузим статистику для этой области
        PortalStatisticController.LoadFromSession(level.Session);
        // An unknown ID removes the entity and returns before name and description are set.
        StatisticChallenge challenge = PortalStatisticController.GetChallengeOnID(id);
        if (challenge == null)
        { this.RemoveSelf(); return; }

        // The one-row form turns each {n} marker into a space, so the name fits the single line
        // the UI draws.
        name = challenge.GetNameOneRow;
        description = challenge.GetDescription;

        // Masking applies only to uncompleted challenges; once a challenge is completed, both
        // texts show in full whatever the flags say.
        if (!is_completed && !is_show_name)
        {
            name = HideInfo(name);
        }
        if (!is_completed && !is_show_desc)
        {
            description = HideInfo(description);
        }
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        player = (scene as Level).Tracker.GetEntity<Player>();
        // Depth is raised to at least one more than the player's, which in Monocle draws the
        // window behind the player.
        if (player != null && Depth < player.Depth + 1)
        { Depth = player.Depth + 1; }
    }

    public override void Update()
    {
        base.Update();
        if (player != null && !player.Dead)
        { 
            if (player.CollideRect(rect))
            {
                // Typewriter effect: one character per frame, the name first and then the
                // description. Both counters stop at their string lengths, so the Substring calls
                // below stay in range.
                if (index_name < name.Length)
                { index_name++; }
                else if (index_desc < description.Length)
                { index_desc++; }
            }
            else
            {
                // Leaving the area resets both counters, so the text types out again on the next
                // visit.
                index_name = 0;
                index_desc = 0;
            }

            ui.SetName(Center + new Vector2(0, -16 - 3 - texture.Height / 2), name.Substring(0, index_name), Center + new Vector2(0, -7 - texture.Height / 2), description.Substring(0, index_desc));
        }
    }

    public override void Render()
    {
        base.Render();
        texture.DrawCentered(Center);
    }
}

/// <summary>
/// One challenge definition. Its goal is checked against a session counter named by the ID, and
/// Start and Finish set and clear the PORTAL_START_CHALLENGE_ flag for that ID.
/// </summary>
class StatisticChallenge
{
    private string id;
    private string name;
    private string description;
    private string goaltype; //Тип глобальной статистики
    private string condition; //Условие
    private string texture_completed; //Текстура если це выполнено
    private string show_order; //Порядковый номер челленджа, если отсутствует челлендж не отображается
    private float goal; //Цель - число
    private bool is_show_description_before_hall_of_fame;

    public StatisticChallenge(string id, string name, string description, string goaltype, string condition, float goal, 
        string texture_completed, string show_order, bool is_show_description_before_hall_of_fame)
    {
        this.id = id;
        this.name = name;
        this.description = description;
        this.goaltype = goaltype;
        this.condition = condition;
        this.goal = goal;
        this.texture_completed = texture_completed;
        this.show_order = show_order;
        this.is_show_description_before_hall_of_fame = is_show_description_before_hall_of_fame;
    }

    public void Start(Session session)
    {
        session.SetFlag("PORTAL_START_CHALLENGE_" + id, true);
        // Starting resets the counter, so progress from an earlier attempt in the same session is
        // discarded.
        session.SetCounter(id, 0);
    }

    public void AddValue(Session session, int add = 1)
    {
        session.SetCounter(id, session.GetCounter(id) + add);
    }

    public bool IsCompleted(Session session)
    {
        // CountPortals challenges read the module-wide portal total instead of their own counter.
        // Example: goal 3 with EqualOrLess is met at a count of 2 and fails at 4.
        int count = goaltype == "CountPortals" ? BelveRelModule.Instance.Session.PortalsCountTotal : session.GetCounter(id);

        switch (condition)
        {
            // An unknown condition string never counts as done, while Nothing always does.
            default: return false;
            case "Equal": return count == goal;
            case "EqualOrLess": return count <= goal;
            case "EqualOrMore": return count >= goal;
            case "Less": return count < goal;
            case "More": return count > goal;
            case "Nothing": return true;
        }
    }

    public void Finish(Session session)
    {
        session.SetFlag("PORTAL_START_CHALLENGE_" + id, false);
    }

    public bool isStarted(Session session)
    {
        return session.GetFlag("PORTAL_START_CHALLENGE_" + id);
    }

    public string DebugInfo(Session session)
    {
        if (!isStarted(session)) 
        { return ""; }

        // The ID is shortened by dropping the CC_PORTAL_CHALLENGE_ prefix, and the line ends with
        // "--> DONE!" once the goal is met.
        return $"(id={id.Replace("CC_PORTAL_CHALLENGE_", "")}) {goaltype} {condition} {goal} --> {session.GetCounter(id)}{(IsCompleted(session) ? " --> DONE!" : "")}";
    }

    public void RenderTrophyUI(float y)
    {
        // The trophy view uses the saved completion state, not the session's current progress.
        bool is_completed = this.isCompleted;
        if (is_completed)
        {
            ActiveFont.DrawOutline(name.Replace("{n}", " "), new Vector2(250, y - 18), new Vector2(0, 0.5f), Vector2.One, Color.White, 3f, Color.Black);
            // The description is drawn at 0.6 scale, 36 pixels below the row centre, while the
            // name sits 18 pixels above it.
            ActiveFont.DrawOutline(description.Replace("\n", " "), new Vector2(250, y + 36), new Vector2(0, 0.5f), new Vector2(0.6f, 0.6f), Color.White, 3f, Color.Black);
        }
        else
        {
            ActiveFont.DrawOutline(is_show_description_before_hall_of_fame ? description.Replace("\n", " ") : "???", 
                new Vector2(250, y), new Vector2(0, 0.5f), Vector2.One, Color.White * 0.6f, 3f, Color.Black);

        }
        MTexture texture = GFX.Game[is_completed ? texture_completed : "decals/CC/Evidence02/challengeEmpty"];
        // The icon is scaled to 120 pixels wide whatever its source width.
        texture.DrawCentered(new Vector2(140, y), Color.White, 120f / texture.Width);
    }

    public string GetID => id;
    public string GetChallengeType => goaltype;
    public string GetTexture => texture_completed;
    /// <summary>
    /// GetName turns {n} into line breaks for multi-line display, whereas GetNameOneRow turns it
    /// into spaces.
    /// </summary>
    public string GetName => name.Replace("{n}", Environment.NewLine);
    public string GetNameOneRow => name.Replace("{n}", " ");
    public float GetGoal => goal;
    public string GetDescription => description;
    public string GetShowOrder => show_order;
    public bool isCompleted => BelveRelModule.Instance.SaveData.PortalCompletedChallenges.Contains(id);
}
