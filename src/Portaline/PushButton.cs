/*
 * Makes a button the player presses with the Talk input. The TalkComponentCustom built in Added
 * shows a prompt above the button and calls GetPressAction, which toggles the signal through
 * Activate and Deactivate with a click sound and a one-pixel sprite shift. The talkType attribute
 * picks the prompt's icons and text, and oneUse removes the prompt after the first press.
 * Subclasses override GetPressAction, Activate and Deactivate to change what a press does.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/PushButton")]
    internal class PushButton : ISignalSend
    {
        protected TalkComponentCustom talk_component;

        private Image image_idle;
        private Image image_press;

        private string talkType;
        private bool is_left;
        private bool is_one_use;

        public PushButton(EntityData data, Vector2 offset): base(data, offset)
        {
            // Moves the origin so the placed point is the center of the 8 by 16 button, the area
            // the talk rectangle in Added covers.
            Left -= 4;
            Top -= 8;

            talkType = data.Attr("talkType", "light");
            is_one_use = data.Bool("oneUse", false);
            is_left = data.Bool("left", true);
            string style = data.Attr("style", "Normal");

            Add(image_press = new Image(GFX.Game["Evidence02/objects_portal/button_push/press" + style]));
            Add(image_idle = new Image(GFX.Game["Evidence02/objects_portal/button_push/idle" + style]));

            // left defaults to true; a right-facing button mirrors both sprites, and top also
            // flips them upside down.
            if (!is_left)
            {
                image_press.Effects = SpriteEffects.FlipHorizontally;
                image_idle.Effects = SpriteEffects.FlipHorizontally;
            }
            if (data.Bool("top", false))
            {
                image_press.Effects |= SpriteEffects.FlipVertically;
                image_idle.Effects |= SpriteEffects.FlipVertically;
            }
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            Player player = (scene as Level).Tracker.GetEntity<Player>();
            // Higher depth draws further back, so the button is pushed one step behind the player.
            if(player != null && Depth <= player.Depth)
            {
                Depth = player.Depth + 1;
            }

            // Only the first keyboard binding of Talk is shown; with none bound, the prompt reads
            // NONE.
            List<Microsoft.Xna.Framework.Input.Keys> keys_start = global::Celeste.Input.Talk.Binding.Keyboard;

            string pre_dir = "Evidence02/objects_portal/talk_component/";

            string img_light = "";
            string img_dark = "";
            string text = "";
            bool is_key_button = false;
            
            // A leading # means free text: everything after the first two characters is shown
            // upper-cased, e.g. #xgo shows GO. #ignore also hides the prompt below.
            if(talkType.StartsWith("#"))
            {
                img_light = "highlightIdle";
                img_dark = "highlightIdleBlack";
                text = talkType.Substring(2).ToUpper();
            }
            else
            {
                switch (talkType)
                {
                    case "light":
                    case "":
                    // Empty, light and any unrecognized talkType share this branch. Together with
                    // dark, it is the only branch that marks the prompt as a key button.
                    default:
                        img_light = "highlightIdle";
                        img_dark = "highlightIdleBlack";
                        text = keys_start.Count > 0 ? keys_start[0].ToString() : "NONE";
                        is_key_button = true;
                        break;
                    case "dark":
                        // dark uses the same icons as light, with their roles swapped.
                        img_light = "highlightIdleBlack";
                        img_dark = "highlightIdle";
                        text = keys_start.Count > 0 ? keys_start[0].ToString() : "NONE";
                        is_key_button = true;
                        break;
                    case "cube light":
                        img_light = "highlightCube";
                        img_dark = "highlightCubeBlack";
                        text = "";
                        break;
                    case "cube dark":
                        img_light = "highlightCubeBlack";
                        img_dark = "highlightCube";
                        text = "";
                        break;
                    case "bird":
                        img_light = "highlightBird";
                        img_dark = "highlightBirdBlack";
                        text = "";
                        break;
                    case "cake":
                        img_light = "highlightCake";
                        img_dark = "highlightCakeBlack";
                        text = "";
                        break;
                    case "yes":
                        img_light = "highlightIdle";
                        img_dark = "highlightIdleBlack";
                        text = "YES";
                        break;
                    case "no":
                        img_light = "highlightIdle";
                        img_dark = "highlightIdleBlack";
                        text = "NO";
                        break;
                    case "exit":
                        img_light = "highlightIdle";
                        img_dark = "highlightIdleBlack";
                        text = "EXIT";
                        break;
                }
            }

            // The interaction rectangle matches the button, and the prompt anchor sits 8 px above
            // its top center.
            Add(talk_component = new TalkComponentCustom(
                    new Rectangle((int)Left, (int)Top, 8, 16),
                    new Vector2(Left + 4f, Top - 8f),
                    img_light == "" ? "" : pre_dir + img_light,
                    img_dark == "" ? "" : pre_dir + img_dark,
                    is_key_button,
                    player => GetPressAction(player)
                ));

            if(talkType == "#ignore")
            {
                talk_component.Visible = false;
            }
            else
            {
                talk_component.SetText(text);
            }
        }

        /// <summary>
        /// Moves both the entity and the prompt, because the component was given world coordinates.
        /// This is only valid after Added has created the component.
        /// </summary>
        public void SetPosition(Vector2 pos)
        {
            Position = pos;
            talk_component.SetPosition(pos);
        }

        /// <summary>
        /// Toggles on each press; with oneUse the prompt component is removed, so the button cannot
        /// be pressed again.
        /// </summary>
        protected virtual void GetPressAction(Player player)
        {
            if (!is_activated)
                Activate();
            else
                Deactivate();
            
            if(is_one_use)
                talk_component.Remove();
        }

        public override bool Activate()
        {
            bool a = base.Activate();
            if(a)
            {
                Audio.Play("event:/portal/Button Arm");
                // The press sprite drops one pixel while on.
                image_press.Position = new Vector2(0, 1);
            }
            return a;
        }

        public override bool Deactivate()
        {
            bool a = base.Deactivate();
            if (a)
            {
                Audio.Play("event:/portal/Button Arm");
                image_press.Position = Vector2.Zero;
            }
            return a;
        }
    }
}
