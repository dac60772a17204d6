/*
 * Sends the player to another room while a configured button is held, and can draw an EXIT label
 * with that button's icon on the HUD. The game state is paused before the ChangeLevelCutscene is
 * added, and at most one cutscene is started.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
    [CustomEntity("BelveRel/TeleportQuick")]
    class TeleportQuick : Entity
    {
		private VirtualButton button;
		private Vector2 point_respawn;
		private string room_id;
		private bool is_teleported;
		private bool is_show_text;
		
		public TeleportQuick(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
			Tag = (int)Tags.HUD;
			room_id = data.Attr("roomID", "");
			point_respawn = new Vector2(data.Float("respawnX"), data.Float("respawnY"));
			is_show_text = data.Bool("showText");

			// Any value other than MenuConfirm, including an empty one, falls back to Talk.
			switch (data.Attr("button", ""))
			{
				case "Talk": button = Input.Talk; break;
				case "MenuConfirm": button = Input.MenuConfirm; break;
				default: button = Input.Talk; break;
			}
        }

		public override void Awake(Scene scene)
		{
			base.Awake(scene);
		}

		public override void Update()
		{
			base.Update();
            // Check stays true for every frame the button is held, and is_teleported limits the
            // effect to a single cutscene.
            if (!is_teleported && button.Check)
            {
				Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
				if(player != null && !player.Dead)
                {
					GameController.SetGameState(GameStateEnum.Paused);
					is_teleported = true;
					SceneAs<Level>().Add(new ChangeLevelCutscene(player, room_id, point_respawn, true, false, ""));
				}
			}
		}
        public override void Render()
        {
            base.Render();
            if(is_show_text)
            {
				Vector2 camPos = (Scene as Level).Camera.Position;
				Vector2 center = camPos + new Vector2(320, 180) / 2f;
				// Converts world to 1920x1080 HUD coordinates: offset from the camera, pushed 4%
				// further from the view center, then scaled by 6. At the view center this gives
				// (960, 540); at the camera's top-left it gives (-38.4, -21.6).
				Vector2 screen_pos = ((Position - camPos + (Position - center) * 0.04f) * 6);
				// In mirror mode the label's X is mirrored to follow the flipped screen.
				if (SaveData.Instance != null && SaveData.Instance.Assists.MirrorMode) screen_pos.X = 1920 - screen_pos.X;
				ActiveFont.DrawOutline("EXIT", screen_pos + new Vector2(0, -30), new Vector2(0.5f), Vector2.One, Color.White, 2f, Color.Black);
				Input.GuiButton(button, Input.PrefixMode.Attached, "controls/keyboard/oemquestion").DrawCentered(screen_pos + new Vector2(0, 40), Color.White, 0.6f);
			}
        }
    }
}
