/*
 * Holds per-playthrough state that Everest keeps with the session: Badeline power counters,
 * Celestris current and total counters, the mouse action choices, and portal and portal-travel
 * counters. Everything except the two mouse actions has an explicit starting value.
 */
using Celeste.Mod.BelveRel.Portaline;

namespace Celeste.Mod.BelveRel
{
    class BelveRelSession : EverestModuleSession
    {
        public  int BadelinePowerShoot { get; set; } = 0;
        public int BadelinePowerAim { get; set; } = 0;

        public int CelestrisCurrentPoints { get; set; } = 0;
        public int CelestrisCurrentLines { get; set; } = 0;
        public int CelestrisCurrentScore { get; set; } = 0;
        public int CelestrisCountLevelLoads { get; set; } = 0;
        public int CelestrisTotalPoints { get; set; } = 0;
        public int CelestrisTotalLines { get; set; } = 0;
        public int CelestrisTotalFiguresCreated { get; set; } = 0;
        public int CelestrisTotalBlocksDestroyedRefill { get; set; } = 0;
        public int CelestrisTotalBlocksDestroyedBaddy { get; set; } = 0;
        public int CelestrisTotalBulletsAvoided { get; set; } = 0;
        public int CelestrisTotalLines1 { get; set; } = 0;
        public int CelestrisTotalLines2 { get; set; } = 0;
        public int CelestrisTotalLines3 { get; set; } = 0;
        public int CelestrisTotalLines4 { get; set; } = 0;
        public int CelestrisTotalLines5 { get; set; } = 0;
        public int CelestrisTotalLines6 { get; set; } = 0;


        /// <summary>
        /// Defaults to true, unlike the other boolean here.
        /// </summary>
        public bool mouseActionDisableGrabbing { get; set; } = true;
        /// <summary>
        /// Neither mouse action has an initializer, so both start at default(MouseAction).
        /// </summary>
        public MouseAction mouseActionL { get; set; }
        public MouseAction mouseActionR { get; set; }

        public bool wasHelpChooseControls { get; set; } = false;

        /// <summary>
        /// Room ID and state start as strings rather than null.
        /// </summary>
        public string PortalsCurrentRoomID { get; set; } = "";
        public string PortalsCurrentRoomState { get; set; } = "";
        public int PortalsCountRoom { get; set; } = 0;
        public int PortalsCountTotal { get; set; } = 0;
        public int PortalsCountRoomSaved { get; set; } = 0;
        public int PortalsCountTotalSaved { get; set; } = 0;
        public int MoveThroughPortalsCurrent { get; set; } = 0;
        public int MoveThroughPortalsTotal { get; set; } = 0;
    }
}
