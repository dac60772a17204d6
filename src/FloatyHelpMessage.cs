/*
 * Shows a hint that floats at an offset from a parent entity, with #KEY replaced by the name of
 * the first binding of a button. It disappears when that button is pressed, or fades out once ttl
 * seconds have passed.
 */
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;


namespace Celeste.Mod.BelveRel
{
    class FloatyHelpMessage : Entity
    {
        Entity parent;
        Vector2 del;
        VirtualButton button;
        string text;
        float ttl;
        float alpha;

        public FloatyHelpMessage(Entity parent, Vector2 del, VirtualButton button, string text, float ttl = 12) : base()
        {
            this.parent = parent;
            this.del = del;
            this.button = button;
            this.text = text;
            this.ttl = ttl;
            alpha = 1;

            base.Depth = -9999999;
        }

        public override void Update()
        {
            base.Update();

            ttl -= Engine.DeltaTime;
            if(ttl < 0)
            {
                // Alpha drops by 2 per second, so the fade takes about half a second.
                alpha -= 2f * Engine.DeltaTime;
                if (alpha <= 0)
                    RemoveSelf();
            }
            if (button.Pressed)
                RemoveSelf();
        }

        public override void Render()
        {
            base.Render();

            if (parent == null)
                return;
            // Shows a controller button name when GUI input is on a controller, and a keyboard key
            // name otherwise.
            string key_name = Input.GuiInputController() ? Input.FirstButton(button).ToString() : Input.FirstKey(button).ToString();
            Methods.DrawText(parent.Center + del, text.Replace("#KEY", key_name), Color.White * alpha);
        }
    }
}
