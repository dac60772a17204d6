/*
 * Builds a talkable teleporter whose sprites depend on whether a linked strawberry is saved as
 * collected. It can also build an info window whose text placeholders are filled from dialog
 * entries and level records. Added resolves a status-key placeholder and creates the talk
 * component, which pauses the game and starts a ChangeLevelCutscene once. Awake adds the window to
 * the level and keeps the teleporter behind the player. Update shows the window only while the
 * player stands in the talk rectangle. Activate and OnBerryCollect change that state later.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Portaline;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Linq;

namespace Celeste.Mod.BelveRel.Celestris
{
	[CustomEntity("BelveRel/TeleportTalker")]
	class TeleportTalker : Entity
	{
		public TeleportTalker(EntityData data, Vector2 offset) : base(data.Position + offset)
		{
			sprite_up_normal = data.Attr("spriteUpNormal", "");
			// The collected sprite defaults to the normal one, so without a collected variant the
			// look never changes.
			sprite_up_collect = data.Attr("spriteUpCollected", sprite_up_normal);
			sprite_down_normal = data.Attr("spriteDownNormal", "");
			sprite_down_collect = data.Attr("spriteDownCollected", sprite_down_normal);
			color_sphere = data.Attr("sphere", "");
			color_up = Methods.GetColorFromString(data.Attr("colorUp", "White"));
			color_down = Methods.GetColorFromString(data.Attr("colorDown", "White"));
			is_left = data.Bool("left");
			is_active = true;

            // At this point is_collected is still false, so the normal sprites are built first.
            // They are rebuilt once the saved collected state is known, and when OnBerryCollect runs.
            InitializeSprites();

            // Without berryRoom, the berry is looked up in the destination room.
            berry_room_id = data.Attr("berryRoom", data.Attr("roomID", ""));
			room_id = data.Attr("roomID", "");
			point_respawn = new Vector2(data.Float("respawnX"), data.Float("respawnY"));
			berry_id = data.Int("berryID", 0);
			is_show_window = data.Bool("showWindow");

            // A berryID of 0 or less, or an empty room, leaves is_collected false.
            if (berry_room_id != "" && berry_id > 0)
            {
                is_collected = SaveData.Instance.CheckStrawberry(new EntityID(berry_room_id, berry_id));
                if (is_collected)
                {
                    InitializeSprites();
                }
            }
            if (data.Bool("gradient"))
			{
				Add(new TalkerGradientComponent());
			}
			if (is_show_window)
            {
				string status_name = Dialog.Get(is_collected ? "CC_EVIDENCE02_CELESTRIS_BERRY_STATUS_COLLECTED" : "CC_EVIDENCE02_CELESTRIS_BERRY_STATUS_UNCOLLECTED");
                // The "{n}" marker becomes a newline. For #NAME the room ID is uppercased with
                // dashes removed, so room "a-01" reads key CC_EVIDENCE02_CELESTRIS_ROOM_A01, whose
                // own "{n}" markers become spaces.
                string text = Dialog.Get(data.Attr("windowText", "")).Replace("{n}", Environment.NewLine)
														 .Replace("#STATUS", status_name)
														 .Replace("#RECORD_END", Environment.NewLine + "Points: " + GameController.GetLevelRecordPoints(room_id) + Environment.NewLine + "Lines: " + GameController.GetLevelRecordLines(room_id))
														 .Replace("#RECORD_POINTS", "Points: " + GameController.GetLevelRecordPoints(room_id))
														 .Replace("#RECORD_LINES", "Lines: " + GameController.GetLevelRecordLines(room_id))
														 .Replace("#RECORD_TIME", "Record: " + GameController.GetLevelRecordTime(room_id).ToString("0.0") + " seconds")
														 .Replace("#POINTS", GameController.GetLevelRecordPoints(room_id).ToString())
														 .Replace("#LINES", GameController.GetLevelRecordLines(room_id).ToString())
														 .Replace("#TIME", GameController.GetLevelRecordTime(room_id).ToString("0.0"))
														 .Replace("#NAME", Dialog.Get("CC_EVIDENCE02_CELESTRIS_ROOM_" + room_id.ToUpper().Replace("-", "")).Replace("{n}", " "));
				int window_width = data.Int("windowWidth", 0);
				int window_height = data.Int("windowHeight", 0);
				Vector2 window_move = Vector2.Zero;
				// For width 200, Left gives (-290, -200) and Right gives (90, -200). Top centers
				// horizontally with integer halving. Any other value leaves the offset at zero.
				switch(data.Attr("windowLocation", "Left"))
                {
					case "Left": window_move = new Vector2(-window_width - 90, -200); break;
					case "Right": window_move = new Vector2(90, -200); break;
					case "Top": window_move = new Vector2(-window_width / 2, -240 - window_height); break;
                }
				// The window is only built here. Awake adds it to the level.
				window_component = new TextWindowUI(Center, window_move, window_width, window_height, Methods.GetColorFromString(data.Attr("windowBackColor", "Black")), Methods.GetColorFromString(data.Attr("windowColor", "White")), text);
			}
		}

		public override void Added(Scene scene)
		{
			base.Added(scene);
			if (is_show_window && window_component != null && window_component.GetText.Contains("{STATUS_KEY"))
            {
				string text = window_component.GetText;
				// The placeholder has the form {STATUS_KEY:index,flag}. Its contents are split
				// into a key index and a completion flag name.
				string data = text.Between("{STATUS_KEY:", "}");
				string keyIndex = data.BeforeOrFull(",");
				string keyFinished = data.After(",");

				int key_index = 0;
				bool is_key_finished = keyFinished != "" && BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Contains(keyFinished);
				// A collected key wins over a finished flag. If neither applies, the placeholder
				// is replaced with an empty string.
				string status_key = (int.TryParse(keyIndex, out key_index) && Methods.isKeyCollected(scene as Level, key_index)) ? " (collected)" : is_key_finished ? " (finished)" : "";
				window_component.GetText = text.Replace("{STATUS_KEY:" + data + "}", status_key);
			}
			// A 12 by 32 box starting 6 pixels left of Left and 16 above Top. It serves both the
			// talk component and the window trigger in Update.
			rect = new Rectangle((int)Left - 6, (int)Top - 16, 12, 32);
			Add(talk_component = new TalkComponentCustom(rect, new Vector2((int)Left, (int)Top - 12), "Evidence02/objects_portal/talk_component/highlightIdle", "Evidence02/objects_portal/talk_component/highlightIdleBlack", false, delegate (Player player)
			{
				// is_teleported makes repeated talks start only one cutscene.
				if (!is_teleported && player != null &&!player.Dead)
				{
					is_teleported = true;
					Level level = player.SceneAs<Level>();
					GameController.SetGameState(GameStateEnum.Paused);
					level.Add(new ChangeLevelCutscene(player, room_id, point_respawn, true, false, ""));
				}
			}));
			// The label reads PLAY when an info window exists, otherwise EXIT.
			talk_component.SetText(is_show_window ? "PLAY" : "EXIT", true);
			talk_component.SetPlayerCheck(true);
		}

		public override void Awake(Scene scene)
		{
			base.Awake(scene);
			player = (scene as Level).Tracker.GetEntity<Player>();
			// In Monocle a larger Depth draws further back, so this keeps the teleporter at least
			// one layer behind the player. With player depth 0 it becomes at least 1.
			if (player != null && Depth < player.Depth + 1)
			{
				Depth = player.Depth + 1;
			}
			if (window_component != null)
			{
				(scene as Level).Add(window_component);
			}
		}

		public override void Update()
		{
			base.Update();
			// The window follows the player's overlap with rect each frame. Nothing changes while
			// inactive or while the player is dead.
			if(is_active && window_component != null && player != null && !player.Dead)
			{
				window_component.SetActive(Methods.PlayerCanMove(player) && player.CollideRect(rect));
			}
		}
        /// <summary>
        /// Reactivating does not reopen the window; Update does that on the next frame if the
        /// player still overlaps rect.
        /// </summary>
        public void Activate(bool value)
        {
			is_active = value;
			talk_component.Active = value;
            if (!is_active)
            {
                // A teleporter built without showWindow has no window to close.
                window_component?.SetActive(false);
            }
        }
		private void InitializeSprites()
		{
            // Old sprites are removed so a rebuild never stacks duplicates.
            if (sprite_up != null)
            {
                Remove(sprite_up);
            }
            if (sprite_down != null)
            {
                Remove(sprite_down);
            }
            if (sprite_sphere != null)
            {
                Remove(sprite_sphere);
            }
			if (color_sphere != "")
			{
                // The sphere is added first, so it renders beneath the two sprites.
                Add(sprite_sphere = GFX.SpriteBank.Create("BelveRel_TeleportSphere" + color_sphere));
			}
            Add(sprite_up = GFX.SpriteBank.Create(is_collected ? sprite_up_collect : sprite_up_normal));
            Add(sprite_down = GFX.SpriteBank.Create(is_collected ? sprite_down_collect : sprite_down_normal));
			sprite_up.Color = color_up;
			sprite_down.Color = color_down;
			// The sprites are freshly created, so the flip is applied exactly once per rebuild.
			if (is_left)
			{
				sprite_up.Scale.X *= -1;
				sprite_down.Scale.X *= -1;
				if (sprite_sphere != null)
				{
					sprite_sphere.Scale.X *= -1;
                }
			}
		}

		public override void DebugRender(Monocle.Camera camera)
		{
			base.DebugRender(camera);
            // Shows the rounded center coordinates above the teleporter in debug view.
            Methods.DrawText(Position + new Microsoft.Xna.Framework.Vector2(-16, -32), $"{(int)Center.X},{(int)Center.Y}", Microsoft.Xna.Framework.Color.White);
        }

		public void OnBerryCollect(EntityID id)
		{
            // The berry's room and ID number are compared together, as in the constructor.
            if (!is_collected && berry_id == id.ID && berry_room_id == id.Level)
            {
                // The flag is set before rebuilding so InitializeSprites picks the collected
                // sprite IDs.
                is_collected = true;
                InitializeSprites();
            }
        }
		public string GetRoomID => room_id;


		Player player;
		TextWindowUI window_component;
		Portaline.TalkComponentCustom talk_component;
		Rectangle rect;

		Vector2 point_respawn;
		string room_id;
		string berry_room_id;
		int berry_id;
		/// <summary>
		/// Read from save data in the constructor or set by OnBerryCollect. It selects the sprites
		/// and the window's status text.
		/// </summary>
		bool is_collected;
        bool is_teleported;
		bool is_show_window;
		/// <summary>
		/// Gates the window update. Activate sets it together with the talk component's Active
		/// flag.
		/// </summary>
		bool is_active;

		Sprite sprite_up, sprite_down, sprite_sphere;
		Color color_up, color_down;
		string sprite_up_collect, sprite_up_normal, sprite_down_collect, sprite_down_normal, color_sphere;
		bool is_left;
	}
}
