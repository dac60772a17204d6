// Stand-in for the game's Level: one map, the current room's solids, entities and triggers, the player
// (held in by room sides with no room beyond), room changes, deaths and respawns, and cutscenes.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Host;

namespace Celeste
{
    public partial class Level : Scene
    {
        public Session Session;
        public Camera Camera = new Camera(320, 180);
        public bool InCutscene;
        public bool SkippingCutscene;
        public bool Frozen;
        public bool PauseLock;
        public bool CanRetry = true;
        public bool TimerStopped;
        public bool Transitioning;
        public Vector2 LevelOffset => new Vector2(Bounds.Left, Bounds.Top);
        public Rectangle Bounds => Session.LevelData?.Bounds ?? Rectangle.Empty;
        public Vector2 DefaultSpawnPoint => GetSpawnPoint(new Vector2(Bounds.Left, Bounds.Bottom));
        public SolidTiles SolidTiles;
        public CutsceneEntity ActiveCutscene { get; internal set; }
        private Player.IntroTypes lastIntro;

        public Level(Session session)
        {
            Session = session;
        }

        public Player Player => Tracker.GetEntity<Player>();

        public void LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader = false) => On.Celeste.Level.LoadLevel_Invoke(this, playerIntro, isFromLoader);

        internal void orig_LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader)
        {
            LevelData data = Session.LevelData;
            ShowRoom();
            lastIntro = playerIntro;
            Camera.Position = new Vector2(data.Bounds.Left, data.Bounds.Top);
            // A respawn point already set in this room (by a death, a teleport or the mod) is kept.
            if (Session.RespawnPoint == null || !IsInBounds(Session.RespawnPoint.Value, 1))
                Session.RespawnPoint = GetSpawnPoint(data.Spawns.Count > 0 ? data.Spawns[0] : new Vector2(data.Bounds.Left, data.Bounds.Bottom));
            Add(SolidTiles = new SolidTiles(data));
            Player player = Tracker.GetEntity<Player>() ?? Entities.ToAdd.OfType<Player>().FirstOrDefault();
            if (player == null)
            {
                Add(player = new Player(Session.RespawnPoint.Value, PlayerSpriteMode.Madeline));
                player.IntroType = playerIntro;
            }
            foreach (EntityData e in data.Entities) if (e.Name != "player") EntityLoaders.Load(this, data, e);
            foreach (EntityData e in data.Triggers) EntityLoaders.Load(this, data, e);
            Entities.UpdateLists();
        }

        private string shownRoom;
        /// <summary>Prints the room once each time it changes (also when the mod sets Session.Level and loads).</summary>
        private void ShowRoom() { if (Session.Level != shownRoom) HostLog.Print("room", shownRoom = Session.Level); }

        /// <summary>Removes the room's entities, keeping the player and persistent or global ones.</summary>
        public void UnloadLevel()
        {
            foreach (Entity e in Entities.ToArray())
                if (!(e is Player) && !e.TagCheck(Tags.Persistent) && !e.TagCheck(Tags.Global) && e != HelperEntity) Remove(e);
            Entities.UpdateLists();
        }

        public Vector2 GetSpawnPoint(Vector2 from)
        {
            var spawns = Session.LevelData.Spawns;
            return spawns.Count == 0 ? from : spawns.OrderBy(s => Vector2.DistanceSquared(s, from)).First();
        }

        public bool IsInBounds(Entity entity) => entity.Right > Bounds.Left && entity.Left < Bounds.Right && entity.Bottom > Bounds.Top && entity.Top < Bounds.Bottom;
        public bool IsInBounds(Vector2 position) => Bounds.Contains((int)position.X, (int)position.Y);
        public bool IsInBounds(Vector2 position, float pad) =>
            position.X >= Bounds.Left - pad && position.X < Bounds.Right + pad && position.Y >= Bounds.Top - pad && position.Y < Bounds.Bottom + pad;
        public bool InsideCamera(Vector2 position, float expand = 0f) =>
            position.X >= Camera.Left - expand && position.X < Camera.Right + expand && position.Y >= Camera.Top - expand && position.Y < Camera.Bottom + expand;

        /// <summary>Changes the room: unloads this one and loads the next with the player in it.</summary>
        public void TeleportTo(Player player, string nextLevel, Player.IntroTypes introType, Vector2? nearestSpawn = null)
        {
            UnloadLevel();
            Session.Level = nextLevel;
            Session.RespawnPoint = GetSpawnPoint(nearestSpawn ?? new Vector2(Bounds.Left, Bounds.Bottom));
            if (player != null) player.Position = Session.RespawnPoint.Value;
            ShowRoom();
            LoadLevel(introType);
        }

        /// <summary>After a death: the room is loaded again with a new player at the respawn point.</summary>
        public void Reload()
        {
            foreach (Entity e in Entities.ToArray()) if (e is Player || e is PlayerDeadBody) Remove(e);
            UnloadLevel();
            Entities.UpdateLists();
            Session.Deaths++;
            HostLog.Print("respawn", Session.Level + " " + HostLog.Pos(Session.RespawnPoint ?? Vector2.Zero));
            LoadLevel(Player.IntroTypes.Respawn);
        }

        public override void Begin()
        {
            base.Begin();
            ShowRoom();
            AddLevelParts();
            LoadLevel(Player.IntroTypes.WakeUp, true);
        }

        public override void End() => On.Celeste.Level.End_Invoke(this);
        internal void orig_End() => base.End();

        public override void Update()
        {
            base.Update();
            Player player = Tracker.GetEntity<Player>();
            // A room side with no room beyond it holds the player in.
            if (player != null && !player.Dead && !Transitioning)
            {
                if (player.Left < Bounds.Left && Session.MapData.GetAt(new Vector2(Bounds.Left - 1, player.CenterY)) == null) { player.Left = Bounds.Left; player.Speed.X = 0; }
                if (player.Right > Bounds.Right && Session.MapData.GetAt(new Vector2(Bounds.Right, player.CenterY)) == null) { player.Right = Bounds.Right; player.Speed.X = 0; }
            }
            if (player != null && !player.Dead && !Transitioning && !Session.LevelData.Bounds.Contains((int)player.Center.X, (int)player.Center.Y))
            {
                LevelData next = Session.MapData.GetAt(player.Center);
                if (next != null && next != Session.LevelData)
                {
                    UnloadLevel();
                    Session.Level = next.Name;
                    Session.RespawnPoint = GetSpawnPoint(player.Position);
                    ShowRoom();
                    LoadLevel(Player.IntroTypes.Transition);
                }
                // Falling out of the bottom of a room with no room below is a death.
                else if (next == null && player.Top > Bounds.Bottom) player.Die(Vector2.Zero);
            }
            // The camera eases after the player only while the player is in control or ForceCameraUpdate is set, so
            // cutscenes that move it and the mod's camera easing keep their effect.
            if (player != null && (player.InControl || player.ForceCameraUpdate)) Camera.Position += (CameraFollow(player) - Camera.Position) * 0.2f;
            UpdateCutsceneSkip();
            ApplyTimeRate();
        }

        public void StartCutscene(Action<Level> onSkip, bool fadeInOnSkip = true, bool endingChapterAfterCutscene = false, bool resetZoomOnSkip = true)
        {
            InCutscene = true;
            skipCutscene = onSkip;
        }

        public void EndCutscene()
        {
            InCutscene = false;
            skipCutscene = null;
        }
    }

    public class SolidTiles : Solid
    {
        public Grid Grid;

        public SolidTiles(LevelData data) : base(new Vector2(data.Bounds.Left, data.Bounds.Top), 0, 0, true)
        {
            string[] rows = (data.Solids ?? "").Replace("\r", "").Split('\n').Select(r => r.Trim()).Where(r => r.Length > 0).ToArray();
            int w = Math.Max(1, data.Bounds.Width / 8), h = Math.Max(1, data.Bounds.Height / 8);
            Grid = new Grid(w, h, 8, 8);
            for (int y = 0; y < Math.Min(h, rows.Length); y++)
                for (int x = 0; x < Math.Min(w, rows[y].Length); x++)
                    Grid[x, y] = rows[y][x] != '0' && rows[y][x] != '.';
            Collider = Grid;
        }
    }
}
