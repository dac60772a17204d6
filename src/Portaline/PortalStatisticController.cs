/*
 * Builds per-area statistics by scanning every room of the current map: least-portals challenges
 * from start triggers, bird and camera counts, a table from camera ID to index, and enabled
 * challenge windows. The results live in static fields shared by all callers. They are filled by
 * LoadFromSession and rebuilt only when the area SID changes. Before the first load the lists are
 * null, which isLoaded and the challenge methods check. Completing a challenge writes to save
 * data, refreshes the statistics UI and shows a popup.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline;

class PortalStatisticController
{
    static List<StatisticLeastPortals>  list_leasts;
    static List<StatisticChallenge>     list_challenges;
    static Dictionary<int, int>         list_cameras;

    static string area_sid = "";

    static int count_cameras;
    static int count_birds;

    public static void LoadFromSession(Session session)
    {
        // If this is the same area as the last load, the cached lists are kept unchanged.
        if (area_sid == session.Area.SID)
            return;

        area_sid = session.Area.SID;

        // The camera and bird counts are reset here, so they do not carry over from a previously
        // loaded area.
        count_cameras = 0;
        count_birds = 0;
        list_leasts = new();
        list_challenges = new();
        list_cameras = new();

        foreach (var level in session.MapData.Levels)
        {
            foreach (var tri in level.Triggers)
                if(tri.Name == "Portal/ChallengeLeastPortalsStartTrigger")
                {
                    list_leasts.Add(new StatisticLeastPortals(session, level.Name, tri.Attr("roomID", ""), Dialog.Clean(tri.Attr("name", "")),
                        tri.Int("bronze", 0),
                        tri.Int("silver", 0),
                        tri.Int("golden", 0),
                        tri.Int("platinum", 0),
                        tri.Bool("havePlatinum", false),
                        tri.Bool("visibleBeforeHallOfFame", true)
                        ));
                }
                else if(tri.Name == "Portal/BirdCatchTrigger")
                {
                    int index = tri.Int("birdIndex", 0);
                    // The bird count is the highest birdIndex plus one, so indexes 0, 2 and 5 give
                    // 6.
                    if (index >= count_birds) count_birds = index + 1;
                }

            foreach (var cam in level.Entities.FindAll(t => t.Name == "Portal/Camera" && t.Bool("canDetached")))
            {
                // statisticIndex is stored 1-based and becomes 0-based here; the camera count is
                // the highest such index plus one. Only detachable cameras are listed.
                int index = cam.Int("statisticIndex") - 1;
                list_cameras[cam.ID] = index;
                if (index >= count_cameras) count_cameras = index+1;
            }

            foreach (var cha in level.Entities.FindAll(t => t.Name == "Portal/ChallengeWindow" && t.Bool("enabled")))
                list_challenges.Add(new(
                    cha.Attr("challengeID", ""),
                    Dialog.Get(cha.Attr("name", "")),
                    Dialog.Clean(cha.Attr("description", "")),
                    cha.Attr("goaltype"),
                    cha.Attr("condition"),
                    cha.Float("goal"),
                    cha.Attr("textureCompleted"),
                    cha.Attr("showOrder"),
                    cha.Bool("showDescriptionBeforeHallOfFame", false)
                    ));
        }

        // Sorts by showOrder as a number, so "2" sorts before "10"; one that is no number sorts first.
        list_challenges = list_challenges.OrderBy(t => int.TryParse(t.GetShowOrder, out int order) ? order : int.MinValue).ToList();
    }


    public static List<StatisticLeastPortals>   GetLeastPortalsAll() =>  list_leasts;
    public static List<StatisticChallenge> GetChallengesAll() =>  list_challenges;

    public static void ChallengesAddValue(Session session, string type, int add = 1)
    {
        if (list_challenges != null)
            foreach(var cha in list_challenges.FindAll(t => t.isStarted(session) && t.GetChallengeType == type))
                cha.AddValue(session, add);
    }

    public static void ChallengeComplete(string id)
    {
        // A challenge is recorded at most once, so repeat calls for the same ID do nothing and
        // show no second popup. The popup also needs the current scene to be a Level and the ID to
        // match a loaded challenge.
        if (list_challenges != null && !BelveRelModule.Instance.SaveData.PortalCompletedChallenges.Contains(id))
        {
            BelveRelModule.Instance.SaveData.PortalCompletedChallenges.Add(id);

            if (PortalStatisticUI.Instance != null)
                PortalStatisticUI.Instance.Recalculate();

            if (Engine.Scene is Level level && GetChallengeOnID(id) is StatisticChallenge cha)
                level.Add(new ChallengePopupUI(GFX.Game[cha.GetTexture], Color.White, Dialog.Get("BELVEREL_PORTAL_CHALLENGEPOPUP_TITLE_CHALLENGE"), cha.GetName, 60, "event:/new_content/game/10_farewell/pico8_flag"));
        }
    }

    public static StatisticLeastPortals GetLeastPortalsOnID(string id) =>  list_leasts.FirstOrDefault(t => t.GetID == id);
    public static StatisticChallenge GetChallengeOnID(string id) =>  list_challenges.FirstOrDefault(t => t.GetID == id);
    /// <summary>
    /// Returns -1 for any ID that was not a detachable camera in the loaded map.
    /// </summary>
    public static int GetCameraIndexOnID(int id) => list_cameras.ContainsKey(id) ? list_cameras[id] : -1;
    public static bool isLoaded() =>  list_challenges != null && list_leasts != null;
}
