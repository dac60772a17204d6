// Stand-in for the game's SaveData: the save file's assists, cheat mode, areas and strawberry totals.
using System.Collections.Generic;

namespace Celeste
{
    public class SaveData
    {
        public static SaveData Instance = new SaveData();

        public Assists Assists;
        public bool CheatMode;
        public int TotalStrawberries;
        public List<AreaStats> Areas = new List<AreaStats>();
        public HashSet<EntityID> Strawberries = new HashSet<EntityID>();

        public int TotalStrawberries_Safe { get => TotalStrawberries; set => TotalStrawberries = value; }

        /// <summary>The areas, grown so that the current level's area can be read.</summary>
        public List<AreaStats> Areas_Safe
        {
            get
            {
                int need = ((Monocle.Engine.Scene as Level)?.Session.Area.ID ?? 0) + 1;
                while (Areas.Count < need) Areas.Add(new AreaStats(Areas.Count));
                return Areas;
            }
        }

        public bool CheckStrawberry(EntityID strawberry) => Strawberries.Contains(strawberry);
    }

    public struct Assists
    {
        public bool Invincible;
        public bool MirrorMode;
    }

    public class AreaStats
    {
        public int ID;
        public AreaModeStats[] Modes = { new AreaModeStats(), new AreaModeStats(), new AreaModeStats() };
        public AreaStats(int id) { ID = id; }
    }

    public class AreaModeStats
    {
        public bool Completed;
    }
}
