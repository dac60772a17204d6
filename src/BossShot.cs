/*
 * A concrete boss bullet defined by BulletTypeEnum. The type fixes its color, sprite, hitbox size,
 * trail particle and how its sprite turns. Double types use size 6, big stars 7 and all others 4.
 * That size is both the side of the wall box and the radius of the player circle. Arrows, hearts,
 * pointers, doubles and unlisted types face along their velocity, stars spin at a fixed rate, and
 * the five plain colors keep their sprite still.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework.Graphics;

namespace Celeste.Mod.BelveRel {
    /// <summary>
    /// Order matters: the DDR particle check compares underlying values, so DDRBlue through
    /// DDRYellow must stay adjacent.
    /// </summary>
    enum BulletTypeEnum { ArrowRed, ArrowViolet, ArrowBlue, ArrowGreen, ArrowYellow, ArrowWhite,
        HeartRed, HeartOrange, HeartYellow, HeartGreen, HeartLightBlue, HeartBlue, HeartViolet, HeartWhite,
        PointerRed, PointerGreen, PointerBlue, PointerViolet,
        StarRed, StarOrange, StarYellow, StarGreen, StarLightBlue, StarBlue, StarViolet, StarWhite,
        StarSmallRed, StarSmallOrange, StarSmallYellow, StarSmallGreen, StarSmallLightBlue, StarSmallBlue, StarSmallViolet, StarSmallWhite,
        DoubleWhite, DoubleTWhite, DoubleBlue,
        Red, Violet, Blue, Yellow, White,
        StarBigBlue, StarBigOrange, StarBigGreen, QuestionmarkBlock,
        TetrisYellow, TetrisBlue, TetrisCyan, TetrisGreen, TetrisRed, TetrisViolet,
        TetrisWhite, TetrisOrange, TetrisYellowMegamix, TetrisBlueStrawberry,
        TetrisYellowStrawberry, TetrisRedStrawberry, TetrisVioletStrawberry,
        TetrisWhiteStrawberry, TetrisOrangeStrawberry, TetrisBlueMegamix,
        TetrisOrangeIntro, QuestionmarkBlockFloor, TetrisFixed,
        DDRArrowBlue, DDRArrowCyan, DDRArrowGreen, DDRArrowOrange, DDRArrowRed,
        DDRArrowViolet, DDRArrowWhite, DDRArrowYellow,
        DDRBlue, DDRCyan, DDRGreen, DDROrange, DDRRed,
        DDRViolet, DDRWhite, DDRYellow,
        Green, MarisaMagic, MarisaHeart, MarisaStar, MarisaStarDark }

    /// <summary>
    /// Nothing leaves the sprite unrotated, RotateSpeed points it along Speed, and RotateConst
    /// spins it steadily.
    /// </summary>
    enum BulletBehaviourEnum { Nothing, RotateSpeed, RotateConst }

    class BossShot : BasedShot {
        private BulletBehaviourEnum behaviour;
        protected BulletTypeEnum bullet_type;
        /// <summary>
        /// Side of the square wall hitbox and radius of the player circle, in pixels.
        /// </summary>
        private float hitbox_size;

        public BossShot(Vector2 position, Vector2 speed, BulletTypeEnum type, string walls_behaviour="", bool is_destroy_spinners=false) 
            : base(position, speed, Methods.GetColorFromBullet(type), walls_behaviour, is_destroy_spinners) {
            bullet_type = type;
            hitbox_size = 4f;
            switch (type) {
                case BulletTypeEnum.DoubleWhite:
                case BulletTypeEnum.DoubleTWhite:
                case BulletTypeEnum.DoubleBlue:
                    hitbox_size = 6f;
                    break;
                case BulletTypeEnum.StarBigBlue:
                case BulletTypeEnum.StarBigOrange:
                case BulletTypeEnum.StarBigGreen:
                    hitbox_size = 7f;
                    break;
            }
            // The range covers the eight plain DDR colors only; the DDRArrow types come before
            // DDRBlue and keep the default trail.
            if (type >= BulletTypeEnum.DDRBlue && type <= BulletTypeEnum.DDRYellow)
                particle_type = CrushBlock.P_Crushing;
            switch (type) {
                case BulletTypeEnum.ArrowRed:
                case BulletTypeEnum.ArrowViolet:
                case BulletTypeEnum.ArrowBlue:
                case BulletTypeEnum.ArrowGreen:
                case BulletTypeEnum.ArrowYellow:
                case BulletTypeEnum.ArrowWhite:
                case BulletTypeEnum.HeartRed:
                case BulletTypeEnum.HeartOrange:
                case BulletTypeEnum.HeartYellow:
                case BulletTypeEnum.HeartGreen:
                case BulletTypeEnum.HeartLightBlue:
                case BulletTypeEnum.HeartBlue:
                case BulletTypeEnum.HeartViolet:
                case BulletTypeEnum.HeartWhite:
                case BulletTypeEnum.PointerRed:
                case BulletTypeEnum.PointerGreen:
                case BulletTypeEnum.PointerBlue:
                case BulletTypeEnum.PointerViolet:
                case BulletTypeEnum.DoubleWhite:
                case BulletTypeEnum.DoubleTWhite:
                case BulletTypeEnum.DoubleBlue:
                    behaviour = BulletBehaviourEnum.RotateSpeed;
                    break;
                case BulletTypeEnum.StarRed:
                case BulletTypeEnum.StarOrange:
                case BulletTypeEnum.StarYellow:
                case BulletTypeEnum.StarGreen:
                case BulletTypeEnum.StarLightBlue:
                case BulletTypeEnum.StarBlue:
                case BulletTypeEnum.StarViolet:
                case BulletTypeEnum.StarWhite:
                case BulletTypeEnum.StarSmallRed:
                case BulletTypeEnum.StarSmallOrange:
                case BulletTypeEnum.StarSmallYellow:
                case BulletTypeEnum.StarSmallGreen:
                case BulletTypeEnum.StarSmallLightBlue:
                case BulletTypeEnum.StarSmallBlue:
                case BulletTypeEnum.StarSmallViolet:
                case BulletTypeEnum.StarSmallWhite:
                case BulletTypeEnum.StarBigBlue:
                case BulletTypeEnum.StarBigOrange:
                case BulletTypeEnum.StarBigGreen:
                    behaviour = BulletBehaviourEnum.RotateConst;
                    break;
                case BulletTypeEnum.Red:
                case BulletTypeEnum.Violet:
                case BulletTypeEnum.Blue:
                case BulletTypeEnum.Yellow:
                case BulletTypeEnum.White:
                    behaviour = BulletBehaviourEnum.Nothing;
                    break;
                // Tetris, DDR, Marisa, Green and questionmark types fall through to facing their
                // velocity.
                default:
                    behaviour = BulletBehaviourEnum.RotateSpeed;
                    break;
            }
        }

        public override void Update() {
            base.Update();
            switch (behaviour) {
                case BulletBehaviourEnum.RotateSpeed:
                    // A reflected shot keeps the angle it had when reflected; a stopped shot keeps
                    // its last angle.
                    if (!is_reflected && sprite != null && Speed != Vector2.Zero)
                        sprite.Rotation = Calc.Angle(Speed);
                    return;
                case BulletBehaviourEnum.RotateConst:
                    if (sprite != null)
                        sprite.Rotation += 8.0f * Engine.DeltaTime;
                    return;
            }
        }

        protected override Sprite CreateSprite() {
            // A sprite named BelveRel_BossShot plus the type name must exist in the sprite bank for
            // every type fired.
            Sprite result = GFX.SpriteBank.Create("BelveRel_BossShot" + bullet_type.ToString());
            // Arrows are squashed unevenly and aligned with their velocity at creation, because
            // Update only turns them from the next frame.
            if (bullet_type == BulletTypeEnum.ArrowRed || bullet_type == BulletTypeEnum.ArrowViolet || bullet_type == BulletTypeEnum.ArrowBlue ||
                bullet_type == BulletTypeEnum.ArrowGreen || bullet_type == BulletTypeEnum.ArrowYellow || bullet_type == BulletTypeEnum.ArrowWhite) {
                result.Scale.X *= 0.28f;
                result.Scale.Y *= 0.475f;
                result.Rotation = Calc.Angle(Speed);
            }
            if (bullet_type == BulletTypeEnum.PointerBlue || bullet_type == BulletTypeEnum.PointerGreen || bullet_type == BulletTypeEnum.PointerRed || bullet_type == BulletTypeEnum.PointerViolet) {
                result.Scale.X *= 0.75f;
                result.Scale.Y *= 0.75f;
            }
            if (bullet_type == BulletTypeEnum.StarSmallRed || bullet_type == BulletTypeEnum.StarSmallOrange || bullet_type == BulletTypeEnum.StarSmallYellow ||
                bullet_type == BulletTypeEnum.StarSmallGreen || bullet_type == BulletTypeEnum.StarSmallLightBlue || bullet_type == BulletTypeEnum.StarSmallBlue ||
                bullet_type == BulletTypeEnum.StarSmallViolet || bullet_type == BulletTypeEnum.StarSmallWhite) {
                result.Scale.X *= 0.7f;
                result.Scale.Y *= 0.7f;
            }
            return result;
        }

        protected override Collider CreateWallCollider() {
            // BasedShot.Added builds this only when a wall behaviour is set; with none the shot
            // has no wall collider and passes through walls.
            return new Hitbox(hitbox_size, hitbox_size, -hitbox_size / 2, -hitbox_size / 2);
        }

        protected override Collider CreatePlayerCollider() {
            // The radius equals hitbox_size, so the player circle is twice as wide as the wall
            // box: a size-4 shot hurts within an 8 px diameter but hits walls with a 4 px box.
            return new Circle(hitbox_size, 0, 0);
        }
    }
}
