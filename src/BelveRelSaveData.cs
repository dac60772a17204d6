/*
 * Keeps per-save progress for the Celestris block game and the portal levels, plus one weapon
 * flag, with every collection and counter starting empty or zero for a new save. The row-clear
 * code adds to the line counters both here and in the session, so these values keep running totals
 * beyond a single session.
 */
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// Everest saves these public properties with the save file by name, so renaming one loses its
    /// stored value.
    /// </summary>
    class BelveRelSaveData : EverestModuleSaveData
    {
        public List<string> CelestrisCompletionFlags { get; set; } = new List<string>();
        public Dictionary<string, int> CelestrisLevelPoints { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> CelestrisLevelLines { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, float> CelestrisLevelTimes { get; set; } = new Dictionary<string, float>();
        public int CelestrisScoreRecord { get; set; } = 0;
        public int CelestrisMoonberryRecord { get; set; } = 0;
        public int CelestrisTotalPoints { get; set; } = 0;
        /// <summary>
        /// Counts rows, not clears: clearing 3 rows at once adds 3 here and 1 to
        /// CelestrisTotalLines3.
        /// </summary>
        public int CelestrisTotalLines { get; set; } = 0;
        /// <summary>
        /// Each CelestrisTotalLinesN counts clears of exactly N rows at once.
        /// </summary>
        public int CelestrisTotalLines1 { get; set; } = 0;
        public int CelestrisTotalLines2 { get; set; } = 0;
        public int CelestrisTotalLines3 { get; set; } = 0;
        public int CelestrisTotalLines4 { get; set; } = 0;
        public int CelestrisTotalLines5 { get; set; } = 0;
        /// <summary>
        /// Also counts clears of more than six rows, since the row-clear code caps the count at 6
        /// before choosing a counter.
        /// </summary>
        public int CelestrisTotalLines6 { get; set; } = 0;
        public int CelestrisTotalFiguresCreated { get; set; } = 0;
        public int CelestrisTotalBlocksDestroyedRefill { get; set; } = 0;
        public int CelestrisTotalBlocksDestroyedBaddy { get; set; } = 0;
        public int CelestrisTotalBulletsAvoided { get; set; } = 0;

        public List<string> PortalCompletedChallenges { get; set; } = new List<string>();
        public List<int> PortalCollectedBirdIndexes { get; set; } = new List<int>();
        public List<int> PortalAttachedCamerasID { get; set; } = new List<int>();
        public Dictionary<string, int> PortalsRoomsPortalCount { get; set; } = new Dictionary<string, int>();

        public bool WeaponLoaded { get; set; } = false;
    }
}
