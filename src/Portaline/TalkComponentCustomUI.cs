/*
 * HUD entity that draws the prompt for one TalkComponentCustom: two images, either the talk-button
 * glyph or the parent's text, and an optional pointer marker. While the prompt is shown or fixed,
 * Update slides it up from 48 units below its rest position and fades alpha in; while hidden it
 * reverses both. Position is recomputed from the anchor, converted to screen coordinates, whenever
 * there is any alpha or the prompt is fixed. SetFixed pins it fully shown, whatever the parent's
 * visibility updates say.
 */
using Celeste.Mod.BelveRel.Import;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    class TalkComponentCustomUI : Entity
    {
        /// <summary>
        /// del_y slides between 48 and 0 at 144 units per second (about 0.33 s), and alpha changes
        /// by 4 per second (0.25 s for a full fade).
        /// </summary>
        static float MAX_DEL_Y = 48f;
        static float SPEED_Y = 144f;
        static float ALPHA_DEL = 4f;

        private Level level;
        private TalkComponentCustom parent;
        private Image image1;
        private Image image2;
        private Microsoft.Xna.Framework.Vector2 location;
        private Microsoft.Xna.Framework.Vector2 position_center;
        private float alpha;
        private float del_y;
        private bool is_visible;
        private bool is_fixed;

        public TalkComponentCustomUI(TalkComponentCustom parent)
        {
            this.parent = parent;
            // The anchor is copied once, when the UI is constructed.
            location = parent.GetLocation;
            Tag = Tags.HUD;
            del_y = MAX_DEL_Y;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
            Add(image1 = new Image(GFX.Game[parent.GetFilepath1]) { Color = Microsoft.Xna.Framework.Color.Transparent });
            Add(image2 = new Image(GFX.Game[parent.GetFilepath2]) { Color = Microsoft.Xna.Framework.Color.Transparent });
        }

        public override void Update()
        {
            base.Update();
            if (is_visible || is_fixed)
            {
                if(del_y > 0f)
                {
                    // The steps are not clamped, so del_y can end slightly past 0 or 48, and alpha
                    // slightly above 1. Alpha is clamped only at 0.
                    del_y -= SPEED_Y * Engine.DeltaTime;
                }
                if (alpha < 1f)
                {
                    alpha += ALPHA_DEL * Engine.DeltaTime;
                }
            }
            else
            {
                if(del_y < MAX_DEL_Y)
                {
                    del_y += SPEED_Y * Engine.DeltaTime;
                }
                if (alpha > 0f)
                {
                    alpha -= ALPHA_DEL * Engine.DeltaTime;
                    if (alpha <= 0f)
                    {
                        alpha = 0f;
                        // Once fully faded, image1 is made transparent because the block below
                        // stops updating its color.
                        image1.Color = Microsoft.Xna.Framework.Color.Transparent;
                    }
                }
            }

            if (alpha > 0f || is_fixed)
            {
                // -74 + del_y puts the center 74 units above the anchor at rest and 26 above it at
                // full slide (del_y 48); both images sit at (-64, -54) from that center.
                position_center = Methods.PositionToMouseCoords(level, location) + new Microsoft.Xna.Framework.Vector2(0f, -74f + del_y);
                image1.Position = position_center + new Microsoft.Xna.Framework.Vector2(-64f, -54f);
                image1.Color = Microsoft.Xna.Framework.Color.White * alpha;
                image2.Position = position_center + new Microsoft.Xna.Framework.Vector2(-64f, -54f);
            }
        }

        public override void Render()
        {
            base.Render();
            
            if(is_visible || is_fixed)
            {
                if (parent.GetText != "")
                {
                    if (parent.isKeyButton)
                    {
                        Input.GuiButton(Input.Talk, Input.PrefixMode.Latest, "controls/keyboard/oemquestion").DrawCentered(position_center);
                    }
                    else
                    {
                        string text = parent.GetText;
                        // Texts of up to three characters draw at 0.8 scale and longer ones at
                        // 0.5; both outline and fill fade with alpha.
                        float scale = text.Length <= 3 ? 0.8f : 0.5f;
                        ActiveFont.DrawOutline(text, position_center, new Microsoft.Xna.Framework.Vector2(0.5f, 0.5f), new Microsoft.Xna.Framework.Vector2(scale, scale), Microsoft.Xna.Framework.Color.Black * alpha, 2f, Microsoft.Xna.Framework.Color.White * alpha);
                    }
                }
            }

            if (is_visible || is_fixed)
            {
                if (parent.isShowPointer)
                {
                    // The red square marks the top of a 44-unit circle around the center.
                    // Subtracting PiOver2 makes angle 0 point straight up, and growing angles turn
                    // clockwise on screen; for example, PiOver2 places the black square 44 units
                    // to the right.
                    Draw.Rect(position_center + new Microsoft.Xna.Framework.Vector2(-3f, -47f), 6f, 6f, Microsoft.Xna.Framework.Color.Red * 0.5f);
                    Draw.Rect(position_center + Calc.AngleToVector(parent.GetAnglePointer - Microsoft.Xna.Framework.MathHelper.PiOver2, 44f) + new Microsoft.Xna.Framework.Vector2(-3f, -3f), 6f, 6f, Microsoft.Xna.Framework.Color.Black);
                }
            }
        }

        public void SetVisible(bool value)
        {
            is_visible = value;
        }

        public void SetFixed(bool value)
        {
            // Even SetFixed(false) leaves the prompt shown with alpha 1 and del_y 0 until
            // SetVisible(false) is called.
            is_visible = true;
            is_fixed = value;
            alpha = 1f;
            del_y = 0f;
        }

        public bool isVisible => is_visible;
        public bool isPlayerCollide => parent.isPlayerCollide;
        public bool isFixed => is_fixed;
    }
}
