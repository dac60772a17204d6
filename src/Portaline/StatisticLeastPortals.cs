using Microsoft.Xna.Framework;
using Monocle;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// The least-portals medal of one room, read from its Portal/ChallengeLeastPortalsStartTrigger.
    /// The tiers are portal counts, fewer is better: a best result at or under a tier's count wins
    /// that trophy and every easier one, so a golden result holds bronze, silver and golden.
    /// Platinum exists only in rooms that have it. The best result is the save data's
    /// PortalsRoomsPortalCount entry for the room ID.
    /// </summary>
    class StatisticLeastPortals
    {
        private static readonly string[] TIERS = { "Bronze", "Silver", "Golden", "Platinum" };

        private string level_name;
        private string id;
        private string name;
        private int bronze, silver, golden, platinum;
        private bool is_platinum;
        private bool is_visible_before_hall_of_fame;

        public StatisticLeastPortals(Session session, string level_name, string id, string name, int bronze, int silver, int golden, int platinum,
            bool is_platinum, bool is_visible_before_hall_of_fame)
        {
            this.level_name = level_name;
            this.id = id;
            this.name = name;
            this.bronze = bronze;
            this.silver = silver;
            this.golden = golden;
            this.platinum = platinum;
            this.is_platinum = is_platinum;
            this.is_visible_before_hall_of_fame = is_visible_before_hall_of_fame;
        }

        /// <summary>
        /// The portal count a tier asks for; an unknown tier gives 0.
        /// </summary>
        public int GetCountPortals(string tier)
        {
            switch (tier)
            {
                case "Bronze": return bronze;
                case "Silver": return silver;
                case "Golden": return golden;
                case "Platinum": return platinum;
                default: return 0;
            }
        }

        /// <summary>
        /// With a tier name: 1 if that trophy is won, else 0. Without one: how many trophies are
        /// won, 0 (none) to 4 (platinum), which also indexes the goblet textures.
        /// </summary>
        public int GetCountTrophies(string tier = "")
        {
            if (tier == "")
                return TIERS.Sum(t => GetCountTrophies(t));
            int value = GetCurrentValue;
            if (value < 0 || tier == "Platinum" && !is_platinum)
                return 0;
            return value <= GetCountPortals(tier) ? 1 : 0;
        }

        /// <summary>
        /// The best result of the room, or -1 before it was first finished.
        /// </summary>
        public int GetCurrentValue => BelveRelModule.Instance.SaveData.PortalsRoomsPortalCount.TryGetValue(id, out int value) ? value : -1;

        /// <summary>
        /// One row of the trophies page at height y: the name, the count of each tier under the
        /// page's trophy columns (won ones white, others grey) and the best result under "YOU".
        /// The columns match PortalStatisticUI: platinum shows only after the hall of fame.
        /// </summary>
        public void RenderTrophyUI(float y, bool is_highlighted)
        {
            bool is_hall = PortalController.isHallOfFameVisited();
            float x = is_hall ? 848 - 133 : 860, dx = is_hall ? 266 : 300;
            ActiveFont.DrawOutline(name, new Vector2(120f, y), new Vector2(0f, 0.5f), new Vector2(0.8f), is_highlighted ? Color.Gold : Color.White, 2f, Color.Black);
            foreach (string tier in is_hall ? new[] { "Platinum", "Golden", "Silver", "Bronze" } : new[] { "Golden", "Silver", "Bronze" })
            {
                string text = tier == "Platinum" && !is_platinum ? "-" : GetCountPortals(tier).ToString();
                ActiveFont.DrawOutline(text, new Vector2(x, y), new Vector2(0.5f), Vector2.One,
                    GetCountTrophies(tier) > 0 ? Color.White : Color.Gray, 2f, Color.Black);
                x += dx;
            }
            int value = GetCurrentValue;
            ActiveFont.DrawOutline(value < 0 ? "-" : value.ToString(), new Vector2(x, y), new Vector2(0.5f), Vector2.One, Color.White, 2f, Color.Black);
        }

        /// <summary>
        /// The room's best trophy as a 24 px icon on the summary page; a grey square when none.
        /// </summary>
        public void RenderTrophyPage1UI(int x, int y)
        {
            int count = GetCountTrophies();
            if (count == 0)
            {
                Draw.Rect(x - 4, y - 4, 8, 8, Color.Gray);
                return;
            }
            MTexture texture = GFX.Gui["Evidence02/portal/trophy" + TIERS[count - 1]];
            texture.DrawCentered(new Vector2(x, y), Color.White, 24f / texture.Width);
        }

        /// <summary>
        /// Contents of the goblet window centred at (x, y), in HUD pixels: the name, each tier's
        /// trophy with its portal count, and the room record.
        /// </summary>
        public void RenderGobletUI(float x, float y)
        {
            ActiveFont.Draw(name, new Vector2(x, y - 80f), new Vector2(0.5f), new Vector2(0.8f), Color.Black);
            string[] tiers = is_platinum ? new[] { "Platinum", "Golden", "Silver", "Bronze" } : new[] { "Golden", "Silver", "Bronze" };
            float tx = x - 120f * (tiers.Length - 1) / 2f;
            foreach (string tier in tiers)
            {
                MTexture texture = GFX.Gui["Evidence02/portal/trophy" + tier];
                texture.DrawCentered(new Vector2(tx, y - 10f), Color.White * (GetCountTrophies(tier) > 0 ? 1f : 0.35f), 64f / texture.Width);
                ActiveFont.Draw(GetCountPortals(tier).ToString(), new Vector2(tx, y + 40f), new Vector2(0.5f), new Vector2(0.6f), Color.Black);
                tx += 120f;
            }
            int value = GetCurrentValue;
            ActiveFont.Draw($"{Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P0_PORTALS_ROOMREC")}: " +
                (value < 0 ? Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P0_PORTALS_RECEMPTY") : value.ToString()),
                new Vector2(x, y + 85f), new Vector2(0.5f), new Vector2(0.6f), Color.Black);
        }

        public string GetID => id;
        public string GetLevelName => level_name;
        public string GetName => name;
        public bool isPlatinum => is_platinum;
        /// <summary>
        /// Rooms marked visibleBeforeHallOfFame = false show only after the hall of fame.
        /// </summary>
        public bool isVisible => is_visible_before_hall_of_fame || PortalController.isHallOfFameVisited();
    }
}
