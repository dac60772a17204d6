/*
 * Draws on-screen control hints on the HUD, with one layout for each messageType value. Each hint
 * is placed by projecting the entity's room position to the screen, with a small parallax push
 * away from the view centre. The glyphs and texts follow the current mod settings (portal control
 * mode and bindings), the active input device and whether the Kelper mod is loaded, and all of
 * these are read every frame in Render. Update only drives a pulsing opacity used by the smaller
 * help lines. Awake may hide a hint while a control chooser runs, and SetVisible shows it again.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using System;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/HelpMessage")]
    class HelpMessage : Entity
    {
        /// <summary>
        /// Pastel tints halfway between white and each portal colour, used on the mouse-button
        /// glyphs.
        /// </summary>
        private Color color_blue;
        private Color color_orange;
        private string message_type;
        /// <summary>
        /// alpha_sin is the phase of the pulse, and alpha is the opacity that results from it.
        /// </summary>
        private float alpha, alpha_sin;
        /// <summary>
        /// Sets how strongly the hint drifts away from the view centre. A value of 0 pins it to its
        /// plain projected position.
        /// </summary>
        private float camera_shift_koef;
        /// <summary>
        /// Changed only through SetVisible. While it is false, Render draws nothing, but Update
        /// keeps pulsing.
        /// </summary>
        private bool is_visible;

        public HelpMessage(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            // The HUD tag makes Render draw in screen space, so Render converts room positions to
            // screen positions by hand.
            this.Tag = Tags.HUD;
            // An empty type falls to the default branch in Render, which is the portal-shot hint.
            this.message_type = data.Attr("messageType", "");
            this.camera_shift_koef = data.Float("cameraShiftKoef", 0.2f);
            this.color_blue   = Methods.GetColorBetween(Color.White, Color.RoyalBlue, 0.5f);
            this.color_orange = Methods.GetColorBetween(Color.White, Color.OrangeRed, 0.5f);
            this.is_visible = true;
        }

        /// <summary>
        /// The first portal-shot hint of a session hides itself and starts the control chooser,
        /// which shows the hints again when it ends. wasHelpChooseControls is set here already, so
        /// another hint awaking in the same frame starts no second chooser.
        /// </summary>
        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            // The pattern match both checks for a player and binds it for the cutscene. Without a
            // player the hint simply stays visible and the session flag stays unset.
            if (message_type == "" && !BelveRelModule.Instance.Session.wasHelpChooseControls && scene.Tracker.GetEntity<Player>() is Player player)
            {
                BelveRelModule.Instance.Session.wasHelpChooseControls = true;
                SetVisible(false);
                scene.Add(new CS_A00_ChooseControls(player));
            }
        }

        public override void Update()
        {
            base.Update();
            // The phase grows by 3 radians per second, so alpha swings between 0.6 and 1.0 about
            // once every 2.1 s.
            this.alpha_sin += 3f * Engine.DeltaTime;
            float a = 0.8f, b = 0.2f;
            this.alpha = a + b * (float)Math.Sin(this.alpha_sin);
        }

        public override void Render()
        {
            base.Render();
            if (!this.is_visible) {
                return;
            }
            // Despite the name, this is the camera's Position, which in Monocle is the top-left
            // corner of the view.
            Vector2 camera_center = (this.Scene as Level).Camera.Position;
            // Adding half the engine size gives the point the view is centred on.
            Vector2 camera_disp = camera_center + new Vector2(Engine.Width, Engine.Height) / 2;
            // Screen position is the offset from the camera, plus koef times the offset from the
            // view centre, all scaled by 6 into HUD units. Example with koef 0.2: a hint 40 px
            // right of the view centre is pushed 8 px further right, which becomes 48 HUD px, so
            // hints spread outward as the camera moves away from them.
            Vector2 new_position = (this.Position - camera_center + (this.Position - camera_disp) * this.camera_shift_koef) * 6f;
            switch (message_type)
            {
                // Colour-switch hint. Keyboard and controller modes show the switch binding and
                // where to change it. Mouse mode instead shows which button fires which colour.
                case "OrangePortal":
                {
                    if (BelveRelModule.Settings.PortalControls != PortalSettings_Controls.Mouse)
                    {
                        MTexture texture_switch;
                        // The glyph follows the active device. It uses the binding's button on a
                        // controller and its first key on the keyboard, and falls back to the
                        // empty-key glyph when that device has no binding.
                        if (Input.GuiInputController() && BelveRelModule.Settings.PortalColorSwitch.Buttons.Count > 0)
                            texture_switch = Input.GuiButton(BelveRelModule.Settings.PortalColorSwitch.Button);
                        else if (!Input.GuiInputController() && BelveRelModule.Settings.PortalColorSwitch.Keys.Count > 0)
                            texture_switch = Input.GuiKey(BelveRelModule.Settings.PortalColorSwitch.Keys[0]);
                        else
                            texture_switch = Input.GuiKey(Keys.None);
                        // Using half the glyph size as the origin centres the glyph 280 px left of
                        // the label.
                        texture_switch.Draw(new_position - new Vector2(280f, 0f), new Vector2(texture_switch.Width / 2, texture_switch.Height / 2), Color.White);

                        // Labels are centred on their point by the (0.5, 0.5) justify, drawn at
                        // 0.8 scale with a 2 px coloured outline, like the other outlined labels
                        // in this method.
                        ActiveFont.DrawOutline("switch portal colors",
                            new_position,
                            new Vector2(0.5f, 0.5f),
                            new Vector2(0.8f, 0.8f),
                            Color.White,
                            2f,
                            Color.OrangeRed
                        );
                        // The two help lines sit 60 and 100 px below the label, slightly left of
                        // it, and fade with the pulsing alpha.
                        ActiveFont.Draw("(you can change button in ModOptions menu)",
                            new_position + new Vector2(-30f, 60f),
                            new Vector2(0.5f, 0.5f),
                            new Vector2(0.5f, 0.5f),
                            Color.White * this.alpha
                        );
                        ActiveFont.Draw("(BelveRel --> Keyboard Config)",
                            new_position + new Vector2(-30f, 100f),
                            new Vector2(0.5f, 0.5f),
                            new Vector2(0.4f, 0.4f),
                            Color.White * this.alpha
                        );
                        // Leaving here keeps the mouse layout below from being drawn in keyboard
                        // or controller mode.
                        break;
                    }

                    // Mouse mode: the left button appears in the blue tint beside "blue portal",
                    // and the right button appears one row (100 px) lower in the orange tint.
                    MTexture texture_left = Input.GuiMouseButton(Monocle.MInput.MouseData.MouseButtons.Left);
                    texture_left.Draw(new_position - new Vector2(220f, 0f), new Vector2(texture_left.Width / 2, texture_left.Height / 2), this.color_blue);
                    ActiveFont.DrawOutline("blue portal",
                        new_position,
                        new Vector2(0.5f, 0.5f),
                        new Vector2(0.8f, 0.8f),
                        Color.White,
                        2f,
                        Color.RoyalBlue
                    );

                    MTexture texture_right = Input.GuiMouseButton(Monocle.MInput.MouseData.MouseButtons.Right);
                    texture_right.Draw(new_position + new Vector2(-220f, 100f), new Vector2(texture_right.Width / 2, texture_right.Height / 2), this.color_orange);
                    ActiveFont.DrawOutline("orange portal",
                        new_position + new Vector2(0f, 100f),
                        new Vector2(0.5f, 0.5f),
                        new Vector2(0.8f, 0.8f),
                        Color.White,
                        2f,
                        Color.OrangeRed
                    );
                    break;
                }
                // Four-step aiming guide: a column of number-key glyphs 1 to 4, each with a circle
                // drawn on it and a label beside it. Nothing is drawn in mouse mode.
                case "HowToRotate":
                {
                    if (BelveRelModule.Settings.PortalControls == PortalSettings_Controls.Mouse) 
                        break;
                    // Rows are 120 px apart. Glyphs sit 200 px left of the labels and 40 px
                    // higher, because Draw places a glyph by its top-left corner while the labels
                    // are centred.
                    float offset_y = 120f, offset_x = 200, shift_x = -40f;
                    // The glyph width also serves as its height when finding each circle's centre
                    // at (dx/2, dx/2) from the glyph corner, so the circles centre correctly only
                    // on square key glyphs.
                    float dx = GFX.Gui["controls/keyboard/D1"].Width;
                    GFX.Gui["controls/keyboard/D1"].Draw(new_position + new Vector2(-offset_x, shift_x + 0f * offset_y));
                    GFX.Gui["controls/keyboard/D2"].Draw(new_position + new Vector2(-offset_x, shift_x + 1f * offset_y));
                    GFX.Gui["controls/keyboard/D3"].Draw(new_position + new Vector2(-offset_x, shift_x + 2f * offset_y));
                    GFX.Gui["controls/keyboard/D4"].Draw(new_position + new Vector2(-offset_x, shift_x + 3f * offset_y));
                    // The four circles share radius 32 and black colour, and differ only in the
                    // row multiplier that matches the glyph they sit on.
                    Draw.Circle(
                        new_position + new Vector2(-offset_x, shift_x + 0f * offset_y) + new Vector2(dx / 2f, dx / 2f), 
                        32f, 
                        Color.Black, 
                        3f, 
                        90
                    );
                    Draw.Circle(
                        new_position + new Vector2(-offset_x, shift_x + 1f * offset_y) + new Vector2(dx / 2f, dx / 2f), 
                        32f, 
                        Color.Black, 
                        3f, 
                        90
                    );
                    Draw.Circle(
                        new_position + new Vector2(-offset_x, shift_x + 2f * offset_y) + new Vector2(dx / 2f, dx / 2f),
                        32f,
                        Color.Black,
                        3f,
                        90
                    );
                    Draw.Circle(
                        new_position + new Vector2(-offset_x, shift_x + 3f * offset_y) + new Vector2(dx / 2f, dx / 2f),
                        32f,
                        Color.Black, 
                        3f,             // thikness of circle
                        90              // accuracy
                    );

                    // PRESS
                    ActiveFont.DrawOutline("Press",   
                        new_position, 
                        new Vector2(0.5f, 0.5f), 
                        new Vector2(0.8f, 0.8f), 
                        Color.White, 
                        2f, 
                        Color.Red
                    );

                    // ROTATE
                    ActiveFont.DrawOutline("Rotate",  
                        new_position + new Vector2(0, offset_y), 
                        new Vector2(0.5f, 0.5f), 
                        new Vector2(0.8f, 0.8f), 
                        Color.White, 
                        2f, 
                        Color.ForestGreen
                    );

                    // RELEASE
                    ActiveFont.DrawOutline("Release",  
                        new_position + new Vector2(0, 2f * offset_y), 
                        new Vector2(0.5f, 0.5f), 
                        new Vector2(0.8f, 0.8f), 
                        Color.White, 
                        2f, 
                        Color.RoyalBlue
                    );

                    // SHOOT
                    ActiveFont.DrawOutline("Shoot!",  
                        new_position + new Vector2(0, 3f * offset_y), 
                        new Vector2(0.5f, 0.5f), 
                        new Vector2(0.8f, 0.8f), 
                        Color.White, 
                        2f, 
                        Color.DarkViolet
                    );
                    // This return ends Render, which has the same effect as break because nothing
                    // follows the switch.
                    return;
                }
                // Shows the portal-shot binding under a large THROW label, with a small rebind
                // note further below.
                case "ThrowLemons":
                {
                    // THROW
                    ActiveFont.Draw("THROW",    
                        new_position + new Vector2(0f, -40f), 
                        new Vector2(0.5f, 0.5f), 
                        new Vector2(1.6f), 
                        Color.Yellow
                    );

                    // The glyph is centred 70 px below the hint point.
                    Input.GuiButton(BelveRelModule.Settings.PortalShot.Button).DrawCentered(new_position + new Vector2(0f, 70f));

                    ActiveFont.Draw($"Rebind in Mod Options > BelveRel", 
                        new_position + new Vector2(0f, 150f), 
                        new Vector2(0.5f, 0.5f), 
                        new Vector2(0.4f), 
                        Color.White
                    );
                    break;
                }
                // Same layout as ThrowLemons, except the label is split into THROW and LEMONS on
                // two lines at normal scale.
                case "ThrowLemonsCelestris":
                {
                    // THROW
                    ActiveFont.Draw("THROW",    
                        new_position + new Vector2(0f, -95f), 
                        new Vector2(0.5f, 0.5f), 
                        new Vector2(1f), 
                        Color.Yellow
                    );

                    // LEMONS
                    ActiveFont.Draw("LEMONS",    
                        new_position + new Vector2(0f, -20f), 
                        new Vector2(0.5f, 0.5f), 
                        new Vector2(1f), 
                        Color.Yellow
                    );

                    Input.GuiButton(BelveRelModule.Settings.PortalShot.Button).DrawCentered(new_position + new Vector2(0f, 70f));

                    ActiveFont.Draw($"Rebind in Mod Options > BelveRel", 
                        new_position + new Vector2(0f, 150f), 
                        new Vector2(0.5f, 0.5f), 
                        new Vector2(0.4f), 
                        Color.White
                    );
                    break;
                }
                // Character-switch hint: the label, with the switch binding's glyph 25 px below
                // it, both at 0.75 scale.
                case "SwitchCharacter":
                {
                    // SWITCH
                    ActiveFont.Draw("SWITCH",    
                        new_position + new Vector2(0f, -38f), 
                        new Vector2(0.5f, 0.5f), 
                        new Vector2(0.75f), 
                        Color.Yellow
                    );

                    Input.GuiButton(BelveRelModule.Settings.SwitchCharacters.Button).DrawCentered(new_position + new Vector2(0f, 25f), Color.White, 0.75f);
                    break;
                }
                case "NailUse": 
                {
                    // Kelper's settings are read only when that mod is loaded. Otherwise this hint
                    // draws nothing.
                    if (!BelveRelModule.KelperLoaded)
                        break;
                    // NAIL
                    ActiveFont.Draw("NAIL",    
                        new_position + new Vector2(0f, -32f), 
                        new Vector2(0.5f, 0.5f), 
                        new Vector2(1.2f), 
                        Color.Yellow
                    );

                    // Glyph of Kelper's nail binding, centred 70 px below the hint point.
                    Input.GuiButton(Kelper.KelperModule.Settings.NailBinding.Button).DrawCentered(new_position + new Vector2(0f, 70));
                    break;
                }
                // Default branch, which also covers an empty messageType. It draws the portal-shot
                // hint: the fire glyph, a pulsing black note on where to change controls, and the
                // label.
                default:
                {
                    MTexture texture = null;
                    Color color = Color.White;
                    // Controller mode shows the shot binding's glyph, and mouse mode shows the
                    // left mouse button in the blue tint.
                    switch (BelveRelModule.Settings.PortalControls)
                    {
                        case PortalSettings_Controls.Controller:
                            texture = Input.GuiButton(BelveRelModule.Settings.PortalShot.Button, Input.PrefixMode.Latest);
                            break;
                        case PortalSettings_Controls.Mouse:
                            texture = Input.GuiMouseButton(Monocle.MInput.MouseData.MouseButtons.Left);
                            color = this.color_blue;
                            break;
                    }
                    // The glyph is centred 220 px left of the label.
                    texture.Draw(new_position - new Vector2(220f, 0f), new Vector2(texture.Width / 2, texture.Height / 2), color);

                    // The note points mouse users to the control-mode option and everyone else to
                    // the key configuration.
                    if (BelveRelModule.Settings.PortalControls == PortalSettings_Controls.Mouse)
                    {
                        ActiveFont.Draw("(you can switch to a keyboard or controller in ModOptions menu)", 
                            new_position + new Vector2(-20f, 60f), 
                            new Vector2(0.5f, 0.5f), 
                            new Vector2(0.5f, 0.5f), 
                            Color.Black * this.alpha
                        );
                        ActiveFont.Draw("(BelveRel --> Portal Controls)", 
                            new_position + new Vector2(-20f, 100f), 
                            new Vector2(0.5f, 0.5f), 
                            new Vector2(0.4f, 0.4f), 
                            Color.Black * this.alpha
                        );
                    }
                    else
                    {
                        ActiveFont.Draw($"(you can change button in ModOptions menu)", 
                            new_position + new Vector2(-20f, 60f), 
                            new Vector2(0.5f, 0.5f), 
                            new Vector2(0.5f, 0.5f), 
                            Color.Black * this.alpha
                        );
                        ActiveFont.Draw("(BelveRel --> Keyboard Config)", 
                            new_position + new Vector2(-20f, 100f), 
                            new Vector2(0.5f, 0.5f), 
                            new Vector2(0.4f, 0.4f), 
                            Color.Black * this.alpha
                        );
                    }

                    // DESCRIBE
                    ActiveFont.DrawOutline(" - shoot blue portal",   
                        new_position, 
                        new Vector2(0.5f, 0.5f), 
                        new Vector2(0.8f, 0.8f), 
                        Color.RoyalBlue, 
                        2f, 
                        Color.White
                    );

                    break;
                }
            }
        }
        /// <summary>
        /// Hides or shows the hint without removing the entity. It is called by Awake and by the
        /// control chooser.
        /// </summary>
        public void SetVisible(bool value) 
        {
            this.is_visible = value;
        }
    }
}
