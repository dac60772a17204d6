/*
 * A beam entity that runs through three timed states: charge, attack and stop. While charging it
 * follows a live player, holding 8 px above the player's center, and switches to its attack
 * animation 0.7 s before firing. On the first attack frame it tests two parallel lines, 4 px
 * either side of the beam axis, and destroys every TetrisBlock either line touches. The
 * break-sound value is set to 27 during that destruction and restored afterwards. When the stop
 * timer runs out the entity removes itself, and Render draws the sprite twice, end to end, along
 * the angle.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Linq;

using Celeste.Mod.BelveRel.Celestris;


namespace Celeste.Mod.BelveRel
{
    ///<summary>
    /// Arkanoid "Beam" bonus
    /// launches a beam from the player, destroying every tetris block in its path
    ///</summary>
    class ArkanoidBeam : Entity
    {
        private Level level;
        private Player player;
        private Sprite sprite;
        private Vector2 center;
        /// <summary>
        /// Holds "charge", "attack" or "stop" and selects the branch taken in Update; it only moves
        /// forward through that order.
        /// </summary>
        private string state;
        /// <summary>
        /// Each timer counts down by Engine.DeltaTime, but only while its own state is active;
        /// timer_stop is always 0.3 s.
        /// </summary>
        private float angle, timer_charge, timer_attack, timer_stop;
        /// <summary>
        /// Both flags make a one-time action happen exactly once: the block hit test, and the
        /// switch to the attack animation.
        /// </summary>
        private bool is_collide_checked, is_sprite_changed;

        /// <summary>
        /// The given center is only a starting point, because charging overwrites it with the
        /// player's position for as long as a live player exists.
        /// </summary>
        public ArkanoidBeam(Vector2 center, float angle, float time_charge = 1.1f, float timer_attack = 0.6f)
        {
            this.center = center;
            this.angle = angle;
            state = "charge";
            this.timer_charge = time_charge;
            this.timer_attack = timer_attack;
            this.timer_stop = 0.3f;

            // The charge sound plays at construction, before the entity is added to any scene.
            Audio.Play("event:/char/badeline/boss_laser_charge");
            Add(sprite = GFX.SpriteBank.Create("BelveRel_ArkanoidBeam"));
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            
            this.level = scene as Level;
            // The player may be null here; Update checks for that before reading the player's
            // position.
            player = level.Tracker.GetEntity<Player>();
            // A very low depth draws the beam in front of most other entities.
            Depth = -9999992;
        }

        public override void Update()
        {
            base.Update();

            switch (state)
            {
                case "charge":
                    this.timer_charge -= Engine.DeltaTime;
                    // Switching state here does not hit anything on this frame, because the hit
                    // test runs in the attack branch on the next Update.
                    if (this.timer_charge <= 0)
                    {
                        state = "attack";
                        Audio.Play("event:/char/badeline/boss_laser_fire");
                    }
                    // With the default 1.1 s charge, the animation changes after 0.4 s. With a
                    // charge of 0.7 s or less, it changes on the first frame.
                    if (!is_sprite_changed && this.timer_charge <= 0.7f)
                    {
                        is_sprite_changed = true;
                        sprite.Play("attack", false, false);
                    }
                    // The center stops following the player once the attack starts, so the beam
                    // fires from the last position it tracked.
                    if (player != null && !player.Dead)
                        center = player.Center + new Vector2(0, -8);
                    break;

                case "attack":
                    this.timer_attack -= Engine.DeltaTime;
                    if (this.timer_attack <= 0)
                    {
                        state = "stop";
                        sprite.Play("stop", false, false);
                    }
                    // Blocks are tested only on the first attack frame. Blocks that enter the beam
                    // later during the attack are not destroyed.
                    if (!is_collide_checked)
                    {
                        is_collide_checked = true;

                        // The current value is saved so it can be put back after the loop, letting
                        // every destruction in this volley use the value 27.
                        int orig_break_sound = FuckingBreakSoundController.GetValue();
                        FuckingBreakSoundController.SetValue(27);

                        Level l = SceneAs<Level>();
                        // The segment runs from 12 px to 2000 px away from the center along the
                        // angle. For the controller's angle of 1.5π the vector is (0, -1) times
                        // the length, so the beam points straight up on screen.
                        Vector2 fromDot = center + Calc.AngleToVector(angle, 12);
                        Vector2 toDot = center + Calc.AngleToVector(angle, 2000);
                        // Each line is the beam axis moved 4 px along the unit perpendicular. For
                        // an upward beam the two lines sit at center.X - 4 and center.X + 4.
                        TetrisBlock[] blocks = l.Entities.FindAll<TetrisBlock>().FindAll(t =>
                            t.CollideLine(fromDot + 4 * Vector2.Normalize(Calc.Perpendicular(toDot - fromDot)), toDot + 4 * Vector2.Normalize(Calc.Perpendicular(toDot - fromDot))) ||
                            t.CollideLine(fromDot - 4 * Vector2.Normalize(Calc.Perpendicular(toDot - fromDot)), toDot - 4 * Vector2.Normalize(Calc.Perpendicular(toDot - fromDot)))).ToArray();

                        // The matches are collected into an array first, so no block is destroyed
                        // while the search is still running.
                        foreach (TetrisBlock t in blocks)
                        {
                            t.ActualDestroy();
                        }

                        FuckingBreakSoundController.SetValue(orig_break_sound);
                    }
                    break;

                case "stop":
                    // The stop state lasts 0.3 s, enough for the stop animation to show before the
                    // entity disappears.
                    this.timer_stop -= Engine.DeltaTime;
                    if (this.timer_stop <= 0)
                        RemoveSelf();
                    break;
            }
        }

        public override void Render()
        {
            // dif is one sprite width along the angle. The first copy is centered half a width
            // from the center, and the second copy is one width further, so the beam covers two
            // sprite widths from its origin.
            Vector2 dif = Calc.AngleToVector(angle, sprite.Width);
            Vector2 center = this.center + dif/2;
            sprite.Rotation = angle;
            for (int i = 0; i < 2; i++)
            {
                sprite.RenderPosition = center;
                sprite.Render();
                center += dif;
            }
        }
    }

}
