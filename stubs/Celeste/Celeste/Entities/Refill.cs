// Stand-in for the host game's Refill: touched, it refills the player's dash (two with twoDashes) and
// stamina, hides, and comes back after respawnTimer runs out (or is gone for good when oneUse).
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    /// <summary>
    /// The sprite's visibility is the only visible state here, while the game's Refill also shows
    /// an outline while it is gone and sends out particles.
    /// </summary>
    public class Refill : Entity
    {
        private readonly bool twoDashes;
        private readonly bool oneUse;
        private Sprite sprite;
        private float respawnTimer;

        public Refill(Vector2 position, bool twoDashes, bool oneUse) : base(position)
        {
            this.twoDashes = twoDashes;
            this.oneUse = oneUse;
            Collider = new Hitbox(16, 16, -8, -8);
            Add(new PlayerCollider(OnPlayer));
            Add(sprite = GFX.SpriteBank.Create(twoDashes ? "refillTwo" : "refill"));
        }

        public Refill(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("twoDashes"), data.Bool("oneUse")) { }

        private void OnPlayer(Player player)
        {
            bool dash = twoDashes ? player.Dashes < 2 : player.RefillDash();
            if (twoDashes && dash) player.Dashes = 2;
            if (!(player.RefillStamina() | dash)) return;
            Audio.Play(twoDashes ? "event:/new_content/game/10_farewell/pinkdiamond_touch" : "event:/game/general/diamond_touch", Position);
            Collidable = false;
            respawnTimer = 2.5f;
            Add(new Coroutine(RefillRoutine(player)));
        }

        private IEnumerator RefillRoutine(Player player)
        {
            yield return null;
            sprite.Visible = false;
            if (oneUse) RemoveSelf();
        }

        public override void Update()
        {
            base.Update();
            if (respawnTimer > 0 && (respawnTimer -= Engine.DeltaTime) <= 0)
            {
                Collidable = true;
                sprite.Visible = true;
                Audio.Play(twoDashes ? "event:/new_content/game/10_farewell/pinkdiamond_return" : "event:/game/general/diamond_return", Position);
            }
        }
    }
}
