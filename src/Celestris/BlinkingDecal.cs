/*
 * Draws a decal texture that blinks on and off at a fixed period, optionally switched on and off
 * by a session flag. Update first mirrors the flag into the enabled state and then advances the
 * blink timer. Render draws the texture, centred, only during the visible half of the cycle.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
    [CustomEntity("BelveRel/BlinkingDecal")]
    class BlinkingDecal : Entity
    {
        private Level level;
        private MTexture texture;
        private string flag;
        private float timer, period;
        private int depth;
        bool is_enabled, is_visible;
        public BlinkingDecal(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            this.texture = GFX.Game[data.Attr("texture", "")];
            this.flag    = data.Attr("flagEnable", "");
            this.period  = data.Float("duration", 0f);
            this.depth   = data.Int("depth", 0);
            this.Enable(data.Bool("enabled", false));
        }

        /// <summary>
        /// Enabling or disabling always restarts the cycle with a fresh timer, starting in the
        /// visible state when enabled.
        /// </summary>
        public void Enable(bool value)
        {
            this.is_enabled = value;
            this.is_visible = value;
            this.timer = 0f;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);

            // The level is stored here because Update reads session flags through it every frame.
            this.level = (scene as Level);
            // A depth of 0 keeps the entity's default depth.
            if (this.depth != 0) {
                this.Depth = this.depth;
            }
        }
        public override void Update()
        {
            base.Update();
            // With no flag named, the enabled state chosen at load never changes. Otherwise any
            // mismatch with the flag re-runs Enable, which restarts the blink.
            if (this.flag != "" && this.is_enabled != this.level.Session.GetFlag(this.flag))
            { 
                this.Enable(this.level.Session.GetFlag(this.flag));
            }
            if (!this.is_enabled) {
                return;
            }
            this.timer += Engine.DeltaTime;
            // Example: a duration of 0.5 shows the texture for 0.5 s, hides it for 0.5 s, and so
            // on. A duration of 0 toggles it every frame.
            if (this.timer >= this.period) {
                this.timer = 0f;
                this.is_visible = !this.is_visible;
            }
        }
        public override void Render()
        {
            base.Render();
            if (!this.is_visible) {
                return;
            }
            this.texture.DrawCentered(this.Center);
        }
    }
}
