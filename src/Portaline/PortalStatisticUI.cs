/*
 * A heads-up overlay tracks two collectible sets (61 camera slots and 11 bird slots) and shows
 * portal-count statistics, trophies and challenges across four pages. Added builds the slot states
 * from session flags first and fills the remaining empty slots from save data, then Recalculate
 * caches the totals that Render prints. DetachCamera, CatchBird and ShowBirdInfo start timers, and
 * on page 0 Update turns them into fade-in, hold and fade-out alphas. The page-change key cycles
 * pages 0 to 3, and GotoPage locks the player and the portal aim on every page but 0 and releases
 * them on return.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline;

internal class PortalStatisticUI : Entity
{
    private Level level;
    private Player player;
    /// <summary>
    /// One entry per camera slot; None means not collected, Session means collected in this
    /// session, SaveData means collected earlier and known only from save data.
    /// </summary>
    private StatisticState[] mass_cameras;
    private StatisticState[] mass_birds;

    private int collected_cameras;
    private int collected_birds;
    private int collected_trophies;
    private int completed_challenges;
    /// <summary>
    /// Index of the most recently detached camera, drawn in a highlight colour; -1 matches no slot.
    /// </summary>
    private int current_camera;
    public static PortalStatisticUI Instance;

    private int cnt_bronze = 0;
    private int cnt_silver = 0;
    private int cnt_golden = 0;
    private int cnt_platinum = 0;
    private bool is_show_loyalty = false;
    
    private int page = 0;
    /// <summary>
    /// Scroll position on pages 2 and 3, kept between 0 and page2_max_rows by the up and down
    /// inputs.
    /// </summary>
    private int page2_row = 0;
    private int page2_max_rows = 0;
    private float alpha_cam = 0f;
    private float alpha_bird = 0f;
    private float timer_cam_alpha = 0f;
    private float timer_bird_alpha = 0f;
    /// <summary>
    /// Eased vertical scroll offset in pixels; its target is -ROW_DY times page2_row.
    /// </summary>
    private float page2_dy = 0f;

    private const int CAMERA_HEIGHT = 24;
    private const int CAMERA_BORDER = 3;
    private const int CAMERA_DX = 10;
    private const int ROW_DY = 160;
    private const int STAT_DY = 60;

    public PortalStatisticUI() 
    {
        Instance = this;
        // PauseUpdate keeps Update running while the level is paused, so the overlay can fall back
        // to page 0 there.
        Tag = Tags.HUD | Tags.PauseUpdate;
        current_camera = -1;
        mass_cameras = new StatisticState[61];
        for (int i = 0; i < mass_cameras.Length; i++)
        {
            mass_cameras[i] = StatisticState.None;
        }
        mass_birds = new StatisticState[11];
        for (int i = 0; i < mass_birds.Length; i++)
        {
            mass_birds[i] = StatisticState.None;
        }
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        level = scene as Level;
        player = level.Tracker.GetEntity<Player>();

        // Trophy and challenge data are loaded before Recalculate, which reads them at the end of
        // this method.
        PortalStatisticController.LoadFromSession(level.Session);
        var isLoayltyRoom = PortalStatisticController.GetLeastPortalsAll().FirstOrDefault(t => t.GetLevelName == level.Session.Level);

        for (int i = 0; i < mass_birds.Length; i++)
        {
            // Flags use four-digit indexes, so bird 7 reads the flag ending in 0007.
            if (level.Session.GetFlag("belverelCatchBird" + i.ToString("0000")))
            {
                mass_birds[i] = StatisticState.Session;
            }
        }
        foreach (int i in BelveRelModule.Instance.SaveData
                    .PortalCollectedBirdIndexes)
        {
            // Session state wins; save data only fills slots that are still None.
            if (mass_birds[i] == StatisticState.None)
            {
                mass_birds[i] = StatisticState.SaveData;
            }
        }

        for (int i = 0; i < mass_cameras.Length; i++)
        {
            // Every camera slot is overwritten here, so any state the constructor set is replaced.
            mass_cameras[i] = level.Session.GetFlag("belverelAttachCamera" + i
                    .ToString("0000")) ? StatisticState.Session : StatisticState.None;
        }
        foreach (int id in BelveRelModule.Instance.SaveData.PortalAttachedCamerasID)
        {
            // Save data stores camera IDs, not slots; an ID that maps outside 0..60 is ignored.
            int i = PortalStatisticController.GetCameraIndexOnID(id);
            if (i >= 0 && i < mass_cameras.Length)
            {
                if (mass_cameras[i] == StatisticState.None)
                {
                    mass_cameras[i] = StatisticState.SaveData;
                }
            }
        }
        Recalculate();
    }

    public void Recalculate()
    {
        // Any state other than None counts as collected, whether from the session or from save
        // data.
        collected_cameras = mass_cameras.Count(t => t != StatisticState.None);
        collected_birds = mass_birds.Count(t => t != StatisticState.None);
        var lcs = PortalStatisticController.GetLeastPortalsAll();
        // If no trophy list is available, the previous trophy counts stay as they were.
        if (lcs != null)
        {
            cnt_bronze = lcs.Sum(t => t.GetCountTrophies("Bronze"));
            cnt_silver = lcs.Sum(t => t.GetCountTrophies("Silver"));
            cnt_golden = lcs.Sum(t => t.GetCountTrophies("Golden"));
            cnt_platinum = lcs.Sum(t => t.GetCountTrophies("Platinum"));
            collected_trophies = cnt_bronze + cnt_silver + cnt_golden + cnt_platinum;
        }
        if (PortalStatisticController.GetChallengesAll() != null)
        {
            completed_challenges = PortalStatisticController
                .GetChallengesAll().Count(t => t.isCompleted == true);
        }
    }

    /// <summary>
    /// Marks a camera slot for this session, highlights it and shows the camera bar for 4 seconds
    /// after its fade-in.
    /// </summary>
    public void DetachCamera(int index)
    {
        if (index < mass_cameras.Length)
        {
            current_camera = index;
            timer_cam_alpha = 4f;
            // Only the upper bound of index is checked before the slot is written.
            mass_cameras[index] = StatisticState.Session;
            collected_cameras = mass_cameras.Count(t => t != StatisticState.None);
        }
    }

    /// <summary>
    /// Marks a bird slot for this session and shows the bird row for 12 seconds after its fade-in.
    /// </summary>
    public void CatchBird(int index)
    {
        if (index < mass_birds.Length)
        {
            mass_birds[index] = StatisticState.Session;
            collected_birds = mass_birds.Count(t => t != StatisticState.None);
            timer_bird_alpha = 12f;
        }
    }

    /// <summary>
    /// Re-shows the bird row without changing any slot; the fade-in starts from the current alpha.
    /// </summary>
    public void ShowBirdInfo(float ttl = 12f)
    {
        timer_bird_alpha = ttl;
    }

    public override void Update()
    {
        base.Update();
        
        // While paused, in a cutscene, or without a living player, any open page is closed and no
        // input or fade runs.
        if (level.Paused || level.InCutscene || player == null || player.Dead)
        {
            if (page != 0)
            {
                // A cutscene that took the player with Methods.PlayerLock (which also sets
                // ForceCameraUpdate) keeps her; otherwise the page's own lock is released.
                GotoPage(0, player == null || !player.ForceCameraUpdate);
            }
            return;
        }

        if (page == 0)
        {
            // Each panel has three phases in order: alpha rises to 1 over 0.4 s, the timer counts
            // down, then alpha falls over 2 s. With CatchBird's 12 s the bird row is visible for
            // about 14.4 s, because the timer only starts counting once alpha reaches 1.
            if (timer_bird_alpha > 0f && alpha_bird < 1f)
            {
                alpha_bird += Engine.DeltaTime / 0.4f;
            }
            else if (timer_bird_alpha > 0f)
            {
                timer_bird_alpha -= Engine.DeltaTime;
            }
            else if (alpha_bird > 0f)
            {
                alpha_bird -= Engine.DeltaTime / 2f;
            }
            if (timer_cam_alpha > 0f && alpha_cam < 1f)
            {
                alpha_cam += Engine.DeltaTime / 0.4f;
            }
            else if (timer_cam_alpha > 0f)
            {
                timer_cam_alpha -= Engine.DeltaTime;
            }
            else if (alpha_cam > 0f)
            {
                alpha_cam -= Engine.DeltaTime / 2f;
            }
        }

        if (page == 2 || page == 3)
        {
            if (Input.MenuUp.Pressed && page2_row > 0)
            {
                page2_row -= 1;
            }
            else if (Input.MenuDown.Pressed && page2_row < page2_max_rows)
            {
                page2_row += 1;
            }
            // Exponential easing: at 60 fps amount is about 0.117, so each frame closes roughly
            // 12% of the gap; moving to row 2 pulls page2_dy toward -320.
            float amount = 7f * Engine.DeltaTime;
            page2_dy = (1f - amount) * page2_dy + amount * (-ROW_DY * page2_row); 
        }

        // Pages change only while the player stands on safe ground, which keeps the lock in
        // GotoPage from catching her mid-air.
        if (BelveRelModule.Settings.StatisticPageChange.Pressed
            && player.OnSafeGround)
        {
            page += 1;
            if (page >= 4)
            {
                page = 0;
            }
            GotoPage(page);
        }
    }

    /// <summary>
    /// Switching pages resets both fades and the scroll, so every page opens at its top with no
    /// panel fading in.
    /// </summary>
    private void GotoPage(int page, bool is_forced = false)
    {
        this.page = page;
        alpha_cam = 0f;
        alpha_bird = 0f;
        timer_cam_alpha = 0f;
        timer_bird_alpha = 0f;
        page2_row = 0;
        page2_dy = 0f;
        // Page 2 allows 16 scroll rows and every other page 9.
        page2_max_rows = page == 2 ? 16 : 9;

        // Because | binds tighter than &&, this reads as (not in a cutscene, or forced) and a
        // living player.
        if (!level.InCutscene | is_forced
        && player != null && !player.Dead)
        {
            var aim = level.Entities.FindFirst<PortalAimEntity>();
            if (page != 0 && player.StateMachine.State != 11)
            {
                // State is set before Locked is raised, since Monocle's StateMachine ignores State
                // assignments while it is locked.
                player.StateMachine.State = 11;
                player.StateMachine.Locked = true;
                if (aim != null)
                {
                    aim.Lock(true);
                }
            }
            else if (page == 0 && player.StateMachine.State == 11)
            {
                // The lock is lowered first for the same reason, so the switch to state 0 takes
                // effect.
                player.StateMachine.Locked = false;
                player.StateMachine.State = 0;
                if (aim != null)
                {
                    aim.Lock(false);
                }
            }
        }
    }

    public override void Render()
    {
        base.Render();
        if (page != 0)
        {
            // Dims the whole 1920x1080 HUD behind pages 1 to 3.
            Draw.Rect(new Rectangle(0, 0, 1922, 1082), Color.Black * 0.88f);
        }

        switch (page)
        {
            case 0:
                // On page 0 each panel is drawn only while its fade is active; the statistic block
                // follows the ShowPortalsStatistic setting.
                if (alpha_cam > 0f)
                {
                    ShowCameras(1120, 192, alpha_cam);
                }
                if (alpha_bird > 0f)
                {
                    ShowBirds(1120, 360, alpha_bird);
                }
                if (BelveRelModule.Settings.ShowPortalsStatistic)
                {
                    ShowStandartStatistic(72, 72, true);
                }
                break;
            case 1:
                ShowCameras(1120, 192, 1f);
                ShowBirds(1120, 360, 1f);
                ShowStandartStatistic(72, 72, false);
                break;
            case 2:
                // With the Hall of Fame visited, a platinum column is added and the step shrinks.
                // Traced: columns start at 848-133=715 and sit at 715, 981, 1247, 1513 with YOU at
                // 1779; otherwise at 860, 1160, 1460 with YOU at 1760.
                int trophyX = PortalController.isHallOfFameVisited() ? 848 : 860;
                int trophyDX = PortalController.isHallOfFameVisited() ? 266 : 300;
                // The first data row sits at screen centre plus the scroll offset, and each
                // visible entry is drawn ROW_DY lower.
                float rowY = 540f + page2_dy;
                DrawDefaultOutlineText(Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P2_TITLE"),
                    new Vector2(960f, rowY - 360f), Color.White, 0.5f, 0.5f, 1.44f);
                if (PortalController.isHallOfFameVisited())
                {
                    trophyX -= trophyDX / 2;
                    GFX.Gui["Evidence02/portal/trophyPlatinum"].DrawCentered(new Vector2(trophyX, rowY - 160f), Color.White);
                    trophyX += trophyDX;
                }
                GFX.Gui["Evidence02/portal/trophyGolden"].DrawCentered(new Vector2(trophyX, rowY - 160f), Color.White);
                trophyX += trophyDX;
                GFX.Gui["Evidence02/portal/trophySilver"].DrawCentered(new Vector2(trophyX, rowY - 160f), Color.White);
                trophyX += trophyDX;
                GFX.Gui["Evidence02/portal/trophyBronze"].DrawCentered(new Vector2(trophyX, rowY - 160f), Color.White);
                trophyX += trophyDX;
                DrawDefaultOutlineText("YOU", new Vector2(trophyX, rowY - 160f), Color.White, 0.5f, 0.5f, 1f);
                if (PortalStatisticController.GetLeastPortalsAll() != null)
                {
                    foreach (StatisticLeastPortals lp in PortalStatisticController.GetLeastPortalsAll().FindAll(t => t.isVisible == true))
                    {
                        lp.RenderTrophyUI(rowY, false);
                        rowY += ROW_DY;
                    }
                }
                break;
            case 3:
                // Challenge rows follow the same scroll and step as page 2, starting higher at
                // 380.
                float challengeY = 380f + page2_dy;
                DrawDefaultOutlineText(Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P3_TITLE"),
                    new Vector2(960f, challengeY - 200f), Color.White, 0.5f, 0.5f, 1.44f);
                if (PortalStatisticController.GetLeastPortalsAll() != null)
                {
                    foreach (StatisticChallenge ch in PortalStatisticController.GetChallengesAll())
                    {
                        ch.RenderTrophyUI(challengeY);
                        challengeY += ROW_DY;
                    }
                }
                break;
        }

        float alpha = 1f;
        // The hint at the bottom shows the bound page-change button and the label of the current
        // page.
        Input.GuiButton(BelveRelModule.Settings.StatisticPageChange.Button, Input.PrefixMode.Latest, "controls/keyboard/oemquestion")
            .DrawCentered(new Vector2(1520f, 1040f), Color.White * alpha, 0.6f);
        DrawDefaultOutlineText(Dialog.Clean("CC_EVIDENCE02_PORTAL_STATISTIC_PAGE" + page.ToString()),
            new Vector2(1568f, 1040f), Color.White * alpha, 0f, 0.5f, 0.6f);
    }

    /// <summary>
    /// Justify values of 0 anchor text at its top-left; 0.5 centres it on that axis.
    /// </summary>
    private void DrawDefaultOutlineText(string text, Vector2 position, 
        Color color, float justify_x = 0, float justify_y = 0, float scale = 0.72f)
    {
        ActiveFont.DrawOutline(text, position, new Vector2(justify_x, justify_y), 
            new Vector2(scale), color, 2f, Color.Black * color.A);
    }

    /// <summary>
    /// Draws lines STAT_DY apart through line++, so rows close up when a group is skipped.
    /// is_portals_only selects the compact page 0 form; otherwise medal thresholds, trophy icons
    /// and completed challenges follow below.
    /// </summary>
    private void ShowStandartStatistic(int x = 72, int y = 72, bool is_portals_only = false)
    {
        string room = BelveRelModule.Instance.Session.PortalsCurrentRoomID;
        int line = 0;
        string text = room != "" ? 
            PortalStatisticController.GetLeastPortalsOnID(room).GetName
            : Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P0_ROOMNAME_EMPTY");
        string state = BelveRelModule.Instance.Session.PortalsCurrentRoomState;
        // The suffix is " (finished)" for finished, nothing for started, and " (not started yet)"
        // for any other state; an empty name gets no suffix.
        DrawDefaultOutlineText(text + (text == "" ? "" : 
            state == "finished" ? $" (finished)" : state == "started" ? "" : " (not started yet)"), 
            new Vector2(x, y + STAT_DY * (line++)), Color.White);

        // In the compact form with no current room, the room and record lines are dropped and only
        // the total remains.
        if (room != "" || !is_portals_only)
        {
            string text2 = room != "" ? 
                BelveRelModule.Instance.Session.PortalsCountRoom.ToString() :
                Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P0_PORTALS_EMPTY");
            // The saved count in parentheses appears only in the compact form, when it is above 0
            // and the room is not finished.
            string text2b = is_portals_only && BelveRelModule.Instance.Session.PortalsCountRoomSaved > 0
                    && state != "finished" ? $" ({BelveRelModule.Instance.Session.PortalsCountRoomSaved})" : "";
            int v;
            // The room's best count comes from save data; with no room or no stored entry, a
            // placeholder is shown.
            string text3 = room != "" && BelveRelModule.Instance.SaveData
                    .PortalsRoomsPortalCount.TryGetValue(room, out v) ? 
                v.ToString() : 
                Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P0_PORTALS_RECEMPTY");
            DrawDefaultOutlineText($"{Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P0_PORTALS_ROOM")}: {text2}{text2b}", 
                new Vector2(x, y + STAT_DY * (line++)), Color.White);
            DrawDefaultOutlineText($"{Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P0_PORTALS_ROOMREC")}: {text3}", 
                new Vector2(x, y + STAT_DY * (line++)), Color.White);
        }
        DrawDefaultOutlineText($"{Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P0_PORTALS_TOTAL")}: {BelveRelModule.Instance.Session.PortalsCountTotal}", 
            new Vector2(x, y + STAT_DY * (line++)), Color.White);


        if (!is_portals_only)
        {
            // From the defaults the threshold row starts at (100, 372).
            x += 28;
            y += 300;
            var lp = PortalStatisticController.GetLeastPortalsOnID(room);
            if (lp != null)
            {
                int value = lp.GetCurrentValue, platinum = lp.GetCountPortals("Platinum")
                    , golden = lp.GetCountPortals("Golden"), silver = lp.GetCountPortals("Silver")
                       , bronze = lp.GetCountPortals("Bronze");

                var tex = GFX.Gui["Evidence02/portal/portal"];
                // The platinum threshold shows only for rooms that have one and once the Hall of
                // Fame is visited; it pushes the other three 150 pixels right.
                if (lp.isPlatinum && PortalController.isHallOfFameVisited())
                {
                    tex.DrawCentered(new Vector2(x, y), Color.RoyalBlue);
                    DrawDefaultOutlineText(platinum.ToString(), new Vector2(x + 50, y),
                        Color.White, 0.5f, 0.5f);
                    x += 150;
                }
                tex.DrawCentered(new Vector2(x, y), Color.Gold);
                DrawDefaultOutlineText(golden.ToString(), new Vector2(x + 50, y),
                    Color.White, 0.5f, 0.5f);
                tex.DrawCentered(new Vector2(x + 150, y), Color.Silver);
                DrawDefaultOutlineText(silver.ToString(), new Vector2(x + 200, y),
                    Color.White, 0.5f, 0.5f);
                tex.DrawCentered(new Vector2(x + 300, y), Color.OrangeRed);
                DrawDefaultOutlineText(bronze.ToString(), new Vector2(x + 350, y),
                    Color.White, 0.5f, 0.5f);
            }

            var lps = PortalStatisticController.GetLeastPortalsAll().FindAll(t => t.isVisible == true);
            int posX = 40;
            int posY = 840;
            for (int i = 0; i < lps.Count; i++)
            {
                // Trophy icons for visible rooms run 28 pixels apart, from x 300 at the defaults.
                lps[i].RenderTrophyPage1UI(posX + 260 + 28 * i, posY);
            }
            DrawDefaultOutlineText($"{Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P0_TROPHIES")}: {collected_trophies}",
                    new Vector2(posX, posY - 10), Color.White);
            posY += 140;

            DrawDefaultOutlineText($"{Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P0_CHALLENGES")}: {completed_challenges}",
                    new Vector2(posX, posY - 23), Color.White);
            var chas = PortalStatisticController.GetChallengesAll().FindAll(t => t.isCompleted == true);
            foreach (StatisticChallenge t in chas)
            {
                var mTexture = GFX.Game[t.GetTexture];
                // Each completed challenge texture is scaled to 40 pixels wide and placed 54
                // pixels after the previous one.
                mTexture.DrawCentered(new Vector2(posX + 340, posY), 
                    Color.White, 40f/ mTexture.Width);
                posX += 54;
            }
        }
    }

    /// <summary>
    /// Draws a 610x24 bar of 61 cells, each 10 pixels wide, inside a 3-pixel black frame of 616x30;
    /// the white base shows through uncollected cells.
    /// </summary>
    private void ShowCameras(int x = 1120, int y = 192, float alpha = 1f)
    {
        DrawDefaultOutlineText(Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P1_CAMERAS"),
                new Vector2(x, y - 36), Color.White * alpha, 0f, 0.5f);
        DrawDefaultOutlineText($"{collected_cameras}/{mass_cameras.Length}",
                new Vector2(x - 117, y + 12), Color.White * alpha, 0f, 0.5f);
        Draw.Rect(new Rectangle(x - CAMERA_BORDER, y - CAMERA_BORDER, CAMERA_DX * mass_cameras.Length + CAMERA_BORDER * 2, CAMERA_HEIGHT + CAMERA_BORDER * 2), Color.Black * alpha);
        Draw.Rect(new Rectangle(x, y, CAMERA_DX * mass_cameras.Length, CAMERA_HEIGHT), Color.White * alpha);
        for (int i = 0; i < mass_cameras.Length; i++)
        {
            if (mass_cameras[i] != StatisticState.None)
            {
                // The latest detached camera is orange-red, other session cameras royal blue, and
                // save-data cameras light blue.
                Draw.Rect(new Rectangle(x + CAMERA_DX * i, y, CAMERA_DX, CAMERA_HEIGHT), 
                    ((i == current_camera) ? Color.OrangeRed : (mass_cameras[i] == StatisticState.Session ? Color.RoyalBlue : Color.LightBlue)) * alpha);
            }
        }
    }

    private void ShowBirds(int x = 1120, int y = 360, float alpha = 1f)
    {
        DrawDefaultOutlineText(Dialog.Get("CC_EVIDENCE02_PORTAL_STATISTIC_P1_BIRDS"),
                new Vector2(x, y - 36), Color.White * alpha, 0f, 0.5f);
        DrawDefaultOutlineText($"{collected_birds}/{mass_birds.Length}",
                new Vector2(x - 117, y + 30), Color.White * alpha, 0f, 0.5f);
        for (int i = 0; i < mass_birds.Length; i++)
        {
            // The texture name ends in the state's enum name, so each of the three states picks
            // its own bird icon; icons are drawn at half scale, 64 pixels apart.
            GFX.Gui["Evidence02/portal/bird" + mass_birds[i].ToString()]
                .Draw(new Vector2(x + 64 * i - CAMERA_DX, y - 12), new Vector2(0.5f), Color.White * alpha);
        }
    }
}
