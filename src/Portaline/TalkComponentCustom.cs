/*
 * Offers an interaction prompt while the player overlaps a fixed rectangle and calls a callback
 * when the talk button goes down. It creates its companion TalkComponentCustomUI entity on
 * EntityAwake and removes it whenever the component goes away. The UI reads text, pointer angle
 * and image paths back through the getters. Each frame, Update recomputes the overlap, passes
 * visibility changes to the UI unless the UI is fixed, and detects the press edge itself.
 */
using Celeste.Mod.BelveRel.Import;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    class TalkComponentCustom : Component
    {
        private TalkComponentCustomUI ui;
        private Player player;
        private Microsoft.Xna.Framework.Rectangle rect_collide;
        private System.Action<Player> onTalk;
        private Microsoft.Xna.Framework.Vector2 location;
        private bool is_visible;
        private bool is_visible_old;
        private string filepath1;
        private string filepath2;
        private string text;
        private string text_on_activate = "";
        private float angle_pointer;
        private bool is_key_button;
        private bool is_player_collide;
        private bool is_pointer_visible;
        private bool is_check_player_move;
        private bool is_pressed_previously;

        /// <summary>
        /// is_key_button makes the UI show the talk-button glyph instead of the text.
        /// </summary>
        public TalkComponentCustom(Microsoft.Xna.Framework.Rectangle rect_collide, Microsoft.Xna.Framework.Vector2 location, string filepath1, string filepath2, bool is_key_button, System.Action<Player> onTalk)
        : base(true, true)
        {
            this.location = location;
            this.rect_collide = rect_collide;
            this.onTalk = onTalk;
            this.filepath1 = filepath1;
            this.filepath2 = filepath2;
            this.is_key_button = is_key_button;
            is_check_player_move = false;
        }

        public override void EntityAwake()
        {
            base.EntityAwake();
            Level level = Entity.SceneAs<Level>();
            level.Add(ui = new TalkComponentCustomUI(this));
            player = level.Tracker.GetEntity<Player>();
            // A component that starts invisible hides its UI from the start.
            if (!Visible)
            {
                ui.Visible = false;
            }
        }

        public override void Removed(Entity entity)
        {
            ui.RemoveSelf();
            base.Removed(entity);
        }

        public override void Update()
        {
            base.Update();
            // The player is looked up only at awake; if none was found, the first update removes
            // the prompt and its UI.
            if(player == null)
            {
                ui.RemoveSelf();
                RemoveSelf();
                return;
            }

            // With is_check_player_move on, overlap counts only while Methods.PlayerCanMove allows
            // it.
            is_player_collide = (!is_check_player_move || Methods.PlayerCanMove(player)) && player.CollideRect(rect_collide);
            is_visible = is_player_collide;
            // Visibility is passed on only when it changes. While the UI is fixed, is_visible_old
            // is not updated, so the next difference is still detected after unfixing.
            if (!ui.isFixed && is_visible != is_visible_old)
            {
                ui.SetVisible(is_visible);
                if (is_visible)
                {
                    // Text saved with SetText(..., true) is reapplied each time the prompt
                    // appears, replacing any other text set in the meantime.
                    if(text_on_activate != "")
                    {
                        SetText(text_on_activate);
                    }
                }
                is_visible_old = is_visible;
            }

            // is_pressed_previously holds last frame's button state, so a held Talk calls onTalk
            // once. Entering the area with the button already held does not fire either, because
            // the state is tracked even while hidden.
            if (is_visible && Input.Talk.Check && !is_pressed_previously)
            {
                onTalk(player);
            }
            is_pressed_previously = Input.Talk.Check || Input.Talk.Pressed;
        }

        public TalkComponentCustomUI GetUI => ui;

        public void SetText(string text, bool is_on_activate = false)
        {
            this.text = text;
            if (is_on_activate)
            {
                text_on_activate = text;
            }
        }

        /// <summary>
        /// Setting an angle also turns the pointer on; only Remove turns it off.
        /// </summary>
        public void SetAnglePointer(float angle_pointer)
        {
            is_pointer_visible = true;
            this.angle_pointer = angle_pointer;
        }

        public void SetIsKeyButton(bool value)
        {
            is_key_button = value;
        }

        public void SetPlayerCheck(bool value)
        {
            is_check_player_move = value;
        }

        public void SetPosition(Microsoft.Xna.Framework.Vector2 pos)
        {
            // Moves the rectangle's corner to pos, truncated to int, and puts the prompt anchor 4
            // right and 8 up. For example, pos (10.7, 20) gives a rectangle at (10, 20) and an
            // anchor at (14.7, 12).
            rect_collide = new Microsoft.Xna.Framework.Rectangle((int)pos.X, (int)pos.Y, rect_collide.Width, rect_collide.Height);
            location = pos + new Microsoft.Xna.Framework.Vector2(4f, -8f);
        }

        public void Remove()
        {
            is_pointer_visible = false;
            ui.RemoveSelf();
            RemoveSelf();
        }

        public Microsoft.Xna.Framework.Vector2 GetLocation => location;
        public bool isPlayerCollide => is_player_collide;
        public string GetText => text;
        public float GetAnglePointer => angle_pointer;
        public bool isShowPointer => is_pointer_visible;
        public bool isKeyButton => is_key_button;
        public string GetFilepath1 => filepath1;
        public string GetFilepath2 => filepath2;
    }
}
