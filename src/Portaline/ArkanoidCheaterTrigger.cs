/*
 * Watches a region for the player clinging to a wall, standing on ground, or staying airborne
 * inside it too long, and once any enabled check passes it switches permanently into a shooting
 * mode. OnEnter and OnLeave keep an inside flag that Update reads for the grab and ground checks,
 * while OnStay runs the airborne countdown itself. Activation records the ArkanoidBall entities
 * present at that moment, plays a sound and shows a red message over the player. From then on
 * Update fires rotating bursts of four shots from each recorded ball.
 */
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Import;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("BelveRel/ArkanoidCheaterTrigger")]
    class ArkanoidCheaterTrigger : Trigger
    {
        private Level level;
        private Player player;
        private List<ArkanoidBall> list_balls;
        /// <summary>
        /// Seconds of airborne time left before activation; it counts down from timer_delay and is
        /// reset to it whenever the player leaves.
        /// </summary>
        private float timer_player;
        private float timer_delay;
        private bool is_check_grab;
        private bool is_check_ground;
        private bool is_check_playerinside;
        private bool is_player_inside;
        private bool is_activated;
        /// <summary>
        /// Accumulates toward the 0.1 s gap between bursts, while angle_shoot holds the rotation of
        /// the current burst.
        /// </summary>
        private float timer_shoot;
        private float angle_shoot;

        public ArkanoidCheaterTrigger(EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data, offset)
        {
            is_check_grab = data.Bool("checkGrab", false);
            is_check_ground = data.Bool("checkGround", false);
            is_check_playerinside = data.Bool("checkPlayerInside", false);
            timer_delay = data.Float("playerInsideSeconds", 5f);
            timer_player = timer_delay;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            level = scene as Level;
            // The player is looked up only once here, and the grab and ground checks in Update
            // need it to be non-null.
            player = level.Tracker.GetEntity<Player>();
        }

        public override void Update()
        {
            base.Update();
            if (!is_activated)
            {
                if (is_player_inside && player != null)
                {
                    // Either enabled check is enough. With both options false, only the airborne
                    // countdown in OnStay can activate.
                    if ((is_check_grab && player.StateMachine.State == Player.StClimb) || (is_check_ground && player.OnGround()))
                    {
                        Activate();
                    }
                }
            }
            else
            {
                timer_shoot += Engine.DeltaTime;
                // Every 0.1 s the base angle turns by TwoPi/36 (10 degrees), so the pattern
                // completes a full turn after 36 bursts, or 3.6 s.
                if(timer_shoot >= 0.1f)
                {
                    timer_shoot = 0f;
                    angle_shoot += MathHelper.TwoPi / 36;
                    foreach (ArkanoidBall ball in list_balls)
                    {
                        // Four shots per ball at 90-degree spacing, each spawned 4 units out from
                        // the ball's center and moving outward at speed 120 along that same
                        // direction.
                        for (int i = 0; i < 4; i++)
                        {
                            Vector2 vec = Calc.AngleToVector(angle_shoot + i * MathHelper.TwoPi / 4, 1f);
                            level.Add(new BadelineShotEnemy(ball.Center + 4f * vec, 120f * vec, BulletTypeEnum.ArrowRed, 1.2f));
                        }
                    }
                }
            }
        }

        private void Activate()
        {
            is_activated = true;
            // The ball list is taken once; balls added later never shoot, and every burst uses the
            // balls found here.
            list_balls = level.Entities.FindAll<ArkanoidBall>();

            Audio.Play("event:/mitaro/meme_airhorn");
            Methods.DrawTextOnPlayer(player, Dialog.Get("CC_EVIDENCE02_CELESTRIS_C02_CHEATMESSAGE"), Color.Red);
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            is_player_inside = true;
        }

        public override void OnStay(Player player)
        {
            base.OnStay(player);
            // Only time off the ground counts. Touching ground pauses the countdown without
            // resetting it; leaving the trigger resets it.
            if(is_check_playerinside && !is_activated && !player.OnGround())
            {
                timer_player -= Engine.DeltaTime;
                if(timer_player <= 0f)
                {
                    Activate();
                }
            }
        }

        public override void OnLeave(Player player)
        {
            base.OnLeave(player);
            is_player_inside = false;
            timer_player = timer_delay;
        }
    }
}
