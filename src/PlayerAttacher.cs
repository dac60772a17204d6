/*
 * Holds the player at a point: each update, while active and the player is alive, it moves the
 * player's center onto dest and multiplies its speed by 1 - koef, keeping 40% at the default 0.6.
 * SetDestination moves the anchor and Activate switches the hold on or off.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel
{

    class PlayerAttacher : Entity
    {

        private Player player;
        private Vector2 dest;
        private float koef;

        private bool is_active;

        public PlayerAttacher(Player player, Vector2 dest, float koef = 0.6f, bool is_active = true)
        {
            this.player = player;
            this.dest = dest;
            this.koef = koef;
            this.is_active = is_active;
        }

        public override void Update()
        {
            base.Update();

            if (is_active && player != null && !player.Dead)
            {
                player.Center = dest;
                // koef 1 stops the player completely; koef 0 leaves its speed unchanged.
                player.Speed *= 1f - koef;
                player.Speed += koef * (dest - player.Center);
            }
        }
        public void SetDestination(Vector2 dest) => this.dest = dest;
        public void Activate(bool value) => this.is_active = value;

    }

}
