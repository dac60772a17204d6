/*
 * A falling pickup that moves down at 40 px/s. When it touches the player it triggers its bonus
 * through ArkanoidController.ActivateBonus, adds 100 points and one collected bonus, and removes
 * itself. It also removes itself once its center leaves the level bounds, so bonuses the player
 * misses do not pile up.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.BelveRel.Celestris;

namespace Celeste.Mod.BelveRel
{
    ///<summary>
    /// Folling figures = bonuses in BelveRel_Arkanoid mode
    ///</summary>
    class ArkanoidBonus : Entity
    {
        private Player player;
        private Sprite sprite;
        private Vector2 speed;
        private string type;

        /// <summary>
        /// The type string picks the sprite "BelveRel_ArkanoidBonus" + type, and on pickup it is
        /// passed to ArkanoidController.ActivateBonus.
        /// </summary>
        public ArkanoidBonus(Vector2 position, string type) : base(position)
        {
            this.type = type;

            this.sprite = GFX.SpriteBank.Create("BelveRel_ArkanoidBonus" + type);
            this.speed = new Vector2(0, 40);
            this.Depth = -9999995;

            Add(this.sprite);
            // A 16×8 hitbox centered on the position, so the pickup reaches 8 px to each side and
            // 4 px up and down.
            Add(new PlayerCollider(this.OnPlayer, new Hitbox(16, 8, -8, -4), null));
        }

        private void OnPlayer(Player player)
        {
            // The type string goes through unchanged. ActivateBonus has no default case, so a name
            // that is not in its list gives points but no effect.
            ArkanoidController.ActivateBonus(this.SceneAs<Level>(), this.type);
            GameController.AddPoints(100);
            GameController.AddCountCollectedBonuses();
            this.RemoveSelf();
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            this.player = scene.Tracker.GetEntity<Player>();
        }
        
        public override void Update()
        {
            base.Update();
            Position += speed * Engine.DeltaTime;
            if (!SceneAs<Level>().IsInBounds(Center))
                RemoveSelf();
        }
    }
}
