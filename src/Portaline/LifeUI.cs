/*
 * Keeps a regenerating life value and shows damage as a full-screen overlay whose opacity grows
 * with the missing life. Damage arrives through TakeDamage, and the Player overload kills the
 * player once life is at or below zero. Update slowly refills life, and GetOrCreateInstance lets
 * callers share one instance per level.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BelveRel.Portaline
{
    class LifeUI : Entity
    {
        private Color color;
        private MTexture textureLife;
        private float life, life_max;

        public LifeUI() : this(Color.Red, 1f) { }

        public LifeUI(Color color, float life_max)
        {
            // The instance keeps regenerating during room transitions and pauses, and it draws on
            // the sub-HUD layer.
            this.Tag = Tags.TransitionUpdate | Tags.PauseUpdate | TagsExt.SubHUD;
            this.color = color;
            this.life_max = life_max;
            this.life = life_max;
        }
        public override void Added(Scene scene) 
        {
            base.Added(scene);
            this.textureLife = GFX.Game["Evidence02/objects_portal/textureLife"];
        }
        public override void Update() 
        {
            if (this.life < this.life_max) {
                // Life refills at 0.1 per second. Example: from 0.75 with a maximum of 1, life is
                // full again after 2.5 s.
                this.life += 0.1f * Engine.DeltaTime;
            }
        }

        public override void Render() 
        {
            if (this.life < this.life_max) {
                // Opacity is the missing fraction of life, for example 0.25 at life 0.75 of 1. The
                // texture is drawn from the screen's top-left corner at scale 160.
                this.textureLife.Draw(
                    Vector2.Zero, Vector2.Zero, 
                    Color.White * ((this.life_max - this.life) / this.life_max), 
                    160f, 
                    0f); 
            }
        }

        public void TakeDamage(float value) {
            this.life -= value;
        }
        public void TakeDamage(Player player, Vector2 position, float value) 
        {
            this.life -= value;
            // The death is placed at the given point, so it starts from that position.
            if (this.isDead) {
                Methods.PlayerDieFromPoint(player, position);
            }
        }

        public bool isDead {
            get {
                return this.life <= 0f;
            }
        }

        public static LifeUI GetOrCreateInstance(Level level) 
        {
            // Reuses the first LifeUI found in the level, or else adds a red one with a maximum
            // life of 1.
            LifeUI ui = level.Entities.FindFirst<LifeUI>();
            if (ui == null) {
                level.Add(ui = new LifeUI());
            }
            return ui;
        }
    }
}
