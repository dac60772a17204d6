/*
 * Makes a bounce strip that launches the player or a thrown IHoldable on contact. Direction comes
 * from the strip's orientation and which side of its center the entity is on, and the result is
 * multiplied by "power". Player hits also write two private Player fields through reflection, set
 * dash cooldown, optionally refill dash and stamina, and add trail and light effects. Each hit
 * raises the strip's alpha, and Update drains it back toward the placed alpha.
 */
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using System;
using System.Reflection;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/FieldBounce_new")]
    class FieldBounce_new : IField
    {
        /// <summary>
        /// The reflection handles are looked up once for the type, and SetValue on them writes the
        /// player's private fields directly.
        /// </summary>
        private static FieldInfo playerLaunchApproachX = typeof(Player).GetField("launchApproachX", BindingFlags.Instance | BindingFlags.NonPublic);
        private static FieldInfo playerDashCooldownTimer = typeof(Player).GetField("dashCooldownTimer", BindingFlags.Instance | BindingFlags.NonPublic);

        private Color color;
        private Color color_base;
        private float alpha;
        private float alpha_min;

        private float power;
        private bool is_refresh_dash;

        public FieldBounce_new(EntityData data, Vector2 offset) : base(data, offset)
        {
            color_base = Methods.GetColorFromString(data.Attr("color", ""));
            alpha = data.Float("alpha", 0.3f);
            alpha_min = alpha;
            color = color_base * alpha;

            is_refresh_dash = data.Bool("refreshDash", false);

            power = data.Float("power", 1);

            // Both colliders cover the whole placed area, not just the narrower strip that is
            // drawn.
            Add(new PlayerCollider(new Action<Player>(onPlayer), new Hitbox(data.Width, data.Height, 0f, 0f), null));
            Add(new HoldableCollider(new Action<Holdable>(onHoldable), new Hitbox(data.Width, data.Height, 0f, 0f)));
        }

        private void onPlayer(Player player)
        {
            playerLaunchApproachX.SetValue(player, null);

            if (is_vertical)
            {
                // A vertical strip throws sideways away from its center and upward: with power 1
                // and the player right of center, the speed becomes (168, -100).
                player.Speed.X = 168 * power * (player.Center.X > rect.Center.X ? 1 : -1);
                player.Speed.Y = -100 * power;
            }
            else
            {
                player.Speed.X = 0;

                // A horizontal strip sends a player below its center (larger Y) down at 100 and
                // one above it up at 240, both times power, with horizontal speed zeroed.
                player.Speed.Y = power * (player.Center.Y > rect.Center.Y ? 100 : -240);
            }

            player.AutoJump = true;

            Input.Rumble(RumbleStrength.Strong, RumbleLength.Medium);

            SlashFx.Burst(player.Center, player.Speed.Angle());

            // Dash and stamina are refilled only with "refreshDash"; otherwise the player keeps
            // what they had.
            if (is_refresh_dash)
            {

                player.RefillDash();
                player.RefillStamina();

            }

            // The cooldown is set on every hit, whether or not the dash was refilled.
            playerDashCooldownTimer.SetValue(player, 0.28f);

            player.StateMachine.State = 7;


            // A player hit adds 0.6 to alpha, capped at 2; at a drain of 2 per second, a capped
            // strip with alpha 0.3 fades back in about 0.85 s.
            alpha += 0.6f;
            if (alpha > 2)
                alpha = 2;

            color = color_base * alpha;

            level.Displacement.AddBurst(player.Center, 0.4f, 8, 64, 0.5f);
            player.Add(new Coroutine(Methods.TrailGradientCoroutine(player, Color.Red, Color.OrangeRed * 0.3f, 0.18f), true));
            player.Add(new Coroutine(Methods.LightCoroutine(player, Color.Red, 0.36f, 32, 64), true));

            Audio.Play("event:/char/badeline/boss_hug");
        }

        private void onHoldable(Holdable holdable)
        {
            // Only entities deriving from IHoldable are launched; any other Holdable passes
            // through unchanged.
            if (holdable.Entity == null || !(holdable.Entity is IHoldable))
                return;

            IHoldable holdableEntity = holdable.Entity as IHoldable;
            if(is_vertical)
            {
                int dir = holdableEntity.Center.X > rect.Center.X ? 1 : -1;
                // The same direction rules and speeds as for the player are applied, but as one
                // velocity assigned to the holdable.
                holdableEntity.GetSpeed = new Vector2(168 * power * dir, -100 * power);
            }
            else
            {
                holdableEntity.GetSpeed = new Vector2(0, (holdableEntity.Center.Y > rect.Center.Y ? 100 : -240) * power);
            }

            // A holdable hit brightens the strip half as much as a player hit.
            alpha += 0.3f;
            if (alpha > 2)
                alpha = 2;
            color = color_base * alpha;

            level.Displacement.AddBurst(holdableEntity.Center, 0.4f, 8, 64, 0.5f);
            holdableEntity.Add(new Coroutine(Methods.TrailGradientCoroutine(holdableEntity, Color.DodgerBlue, Color.Gray * 0.3f, 0.12f), true));

            Audio.Play("event:/char/badeline/boss_hug");
        }

        public override void Update()
        {
            base.Update();

            // The fade runs only while alpha is above the placed value, so an idle strip keeps its
            // configured alpha.
            if(alpha > alpha_min)
            {
                alpha -= 2f * Engine.DeltaTime;

                color = color_base * alpha;
            }
        }

        public override void Render()
        {
            Draw.Rect(rect, color);
        }
    }
}
