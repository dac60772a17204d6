/*
 * A Badeline copy tied to a parent entity. It can drift toward the parent and turn to face it, and
 * it vanishes once the parent is no longer in the level. When is_aim is set, it places a
 * BadelineAim on each loose TetrisBlockFigure within 40 pixels that has none yet. PlayerDash fires
 * friendly red shots along a dash direction, chosen by the power the copy was given. The
 * Persistent tag keeps it across room transitions.
 */
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using System;
using Celeste.Mod.BelveRel.Celestris;
using System.Linq;

namespace Celeste.Mod.BelveRel {
    internal class BadelineDummyAngwy : BadelineDummy {
        private Level level;
        /// <summary>
        /// Selects what PlayerDash fires; powers other than Shoot and ShootMassive fire nothing.
        /// </summary>
        private BadelinePowersEnum power;
        private Entity parent;
        /// <summary>
        /// The copy stops drifting once it is within this distance of the parent.
        /// </summary>
        private float radius;
        private bool is_moving;
        /// <summary>
        /// Set by Die, so Update does nothing more once the vanish has begun.
        /// </summary>
        private bool is_dead;
        private bool is_aim;

        public BadelineDummyAngwy(Entity parent, BadelinePowersEnum power, Vector2 position, bool is_moving = false, float radius = 27, bool is_aim = false) : base(position) {
            this.power = power;
            this.parent = parent;
            this.radius = radius;
            this.is_moving = is_moving;
            this.is_aim = is_aim;

            Floatness = 4;

            Depth = -20000;
            AddTag((int)Tags.Persistent);
        }


        public override void Awake(Scene scene) {
            base.Awake(scene);

            level = scene as Level;
        }

        public override void Update() {
            base.Update();

            if (is_dead) {
                return;
            }

            // A missing or removed parent ends the copy through Die.
            if (parent == null || !level.Entities.Contains(parent)) {
                Die();
                return;
            }

            if (is_moving) {
                var vector_to_parent = parent.Center - Center;

                // Moves 2.4 × DeltaTime of the gap each frame, about 4% at 60 fps, so the copy
                // slows as it nears the radius.
                if (vector_to_parent.Length() > radius) {
                    Center += 2.4f * Engine.DeltaTime * vector_to_parent;
                    Sprite.Scale.X = parent.Center.X < Center.X ? -1 : 1;
                }
            }

            if (is_aim) {

                // Aims are listed before the loop, so a block is skipped only if an aim for it
                // already existed. New aims count from later frames on.
                var aims = level.Entities.FindAll<BadelineAim>();

                foreach (var aim in level.Entities.FindAll<TetrisBlockFigure>().FindAll(t => !t.isFixed && Vector2.Distance(t.Center, Center) <= 40 && !aims.Exists(a => a.GetBlock == t))) {
                    Audio.Play("event:/mitaro/th_warning_lower");
                    level.Add(new BadelineAim(this, aim, BulletTypeEnum.Red, 0.24f, 0.5f, false));
                }
            }
        }

        public void PlayerDash(Vector2 direction) {
            // angle_deflection is the shot speed: 360 when dashing straight up, otherwise 300.
            var angle_deflection = direction.X == 0 && direction.Y < 0 ? 360 : 300;
            // Adds a random spread of up to ±5° (π/36) around the dash direction.
            var final_angle = Calc.Angle(direction) + MathF.PI * (-1 + Calc.NextFloat(Methods.GetRandomizer(), 2)) / 36;
            switch (power) {
                case BadelinePowersEnum.Shoot:
                    level.Add(new BadelineShotFriendly(Center, Calc.AngleToVector(final_angle, angle_deflection),
                                                       BulletTypeEnum.Red, 1, 540, true));
                    break;
                // Three shots along the same angle at 0.8, 1 and 1.2 times the speed (240, 300 and
                // 360 for a base of 300), with the fourth argument falling from 1.4 to 0.8.
                case BadelinePowersEnum.ShootMassive:
                    level.Add(new BadelineShotFriendly(Center, Calc.AngleToVector(final_angle, 0.8f * angle_deflection),
                                                       BulletTypeEnum.Red, 1.4f, 540, true));
                    level.Add(new BadelineShotFriendly(Center, Calc.AngleToVector(final_angle, 1f * angle_deflection),
                                                       BulletTypeEnum.Red, 1f, 540, true));
                    level.Add(new BadelineShotFriendly(Center, Calc.AngleToVector(final_angle, 1.2f * angle_deflection),
                                                       BulletTypeEnum.Red, 0.8f, 540, true));
                    break;
            }
        }

        public void Die() {
            is_dead = true;
            Vanish();
        }

        public bool isMoving {
            get => is_moving;
            set => is_moving = value;
        }
    }
}
