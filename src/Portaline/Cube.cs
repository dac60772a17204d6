/*
 * Makes a box the player can carry, throw and stand on. The shared holdable base handles movement,
 * bouncing, carrying and portal travel. This class adds an invisible one-way platform kept just
 * above the box's center, a spin animation, a sprite chosen by colour, spring launches and impact
 * sounds. The platform is created in Added, moved every Update and after each portal jump, and
 * removed when the cube dies or leaves the scene.
 */
using Celeste;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using System;
using System.Linq;
using System.Reflection;
using Celeste.Mod.BelveRel;
using Celeste.Mod.Kelper;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/Cube")]
    internal class Cube : IHoldable
    {
        /// <summary>
        /// The standable top is 12 px wide and kept 5 px above the center. It is a separate entity,
        /// so it is added to and removed from the level by hand alongside the cube.
        /// </summary>
        private InvisibleJumpThru jumpthru;
        /// <summary>
        /// A 12×12 box starting 4 px left of and 9 px above Position, refreshed every Update and
        /// read through GetRectBullets.
        /// </summary>
        private Rectangle rect_bullets;

        private string gen_id;
        private string color;

        // animation
        private float angle_rotation;
        private float angle_rotation_del;

        public Cube(EntityData data, Vector2 offset) : base(data, offset)
        {
            // Only cubes placed from map data get a generator ID and an initial bullet box here.
            // The other constructors leave them at their defaults until the first Update places
            // the box.
            gen_id = data.Attr("generatorID", "");
            color  = data.Attr("color"      , "");
            rect_bullets = new Rectangle((int)Position.X - 4, (int)Position.Y - 9, 12, 12);
        }
        public Cube(Vector2 position, string color, string flags = "") : base(position, flags)
        {
            this.color = color;
        }
        public Cube(Vector2 position, Vector2 speed, string color) : base(position)
        {
            this.color = color;
            Speed = speed;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            level.Add(jumpthru = new InvisibleJumpThru(this, Center - new Vector2(0, 5), 12, true, true));

            // The base constructor calls CreateTexture before this constructor's body assigns
            // color, so the sprite is built again here once color is known.
            texture = CreateTexture();

            is_collide_pellets = true;
            is_collide_buttons = true;
            if (BelveRelModule.KelperLoaded)
            {
                // The handler is bound by reflection to the private static ReflectFromNail as an
                // Action<Player, Vector2>. The Kelper API is touched only when that mod is loaded.
                var nailCollideAction = typeof(Cube).GetMethod("ReflectFromNail", BindingFlags.Static | BindingFlags.NonPublic)!;
                var nailColldeDelegate = Delegate.CreateDelegate(typeof(Action<Player, Vector2>), nailCollideAction);
                Add(KelperAPI.CreateNailCollider(nailColldeDelegate));
            }
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            if (jumpthru != null) jumpthru.RemoveSelf();
        }

        private static void ReflectFromNail(Player player, Vector2 dir)
        {
            // Pushes every cube whose center lies within 20 px of the player's center, not just
            // one cube, adding 120 px/s per unit of dir.
            foreach (Cube cube in player.SceneAs<Level>().Entities.FindAll<Cube>())
            {
                if (Vector2.Distance(player.Center, cube.Center) <= 20)
                {
                    cube.Speed += 120f * dir;
                }
            }
        }

        public override void Update()
        {
            base.Update();

            if (state != HoldableState.Dead)
            {
                if (jumpthru != null) jumpthru.SetCenter(Center - new Vector2(0, 5));
            }

            if (state != HoldableState.Dead && jumpthru != null && !level.Contains(jumpthru))
            {
                level.Add(jumpthru);
            }

            rect_bullets.X = (int)Position.X - 4;
            rect_bullets.Y = (int)Position.Y - 9;

            // box rotate
            angle_rotation += angle_rotation_del * Engine.DeltaTime;
            // Slows the spin only above 10 rad/s, removing DeltaTime times its magnitude each
            // frame. A rate of 20 at 1/60 s becomes about 19.67; slower rates keep spinning
            // unchanged.
            if (Math.Abs(angle_rotation_del) > 10)
            {
                angle_rotation_del -= Engine.DeltaTime * Math.Abs(angle_rotation_del);
            }

            if (state == HoldableState.Normal)
            {
                // Springs affect only a free cube. Each overlapping frame replaces the velocity
                // outright: 240 px/s up from a floor spring, or 240 px/s sideways with 30 px/s of
                // lift from a wall spring.
                Spring spring = level.Entities.FindAll<Spring>().FirstOrDefault(t => t.CollideCheck(this));
                if (spring != null)
                {
                    Audio.Play("event:/game/general/spring");
                    switch (spring.Orientation)
                    {
                        case Spring.Orientations.Floor:
                            Speed = new Vector2(0, -240f);
                            break;
                        case Spring.Orientations.WallLeft:
                            Speed = new Vector2(240f, -30f);
                            break;
                        case Spring.Orientations.WallRight:
                            Speed = new Vector2(-240f, -30f);
                            break;
                    }
                }
            }
        }

        public override void Render()
        {
            texture.Draw(Position + new Vector2(0, -6), new Vector2(texture.Width / 2, texture.Height / 2), Color.White * alpha, 1, angle_rotation);
        }

        protected override void CheckMoveAfterPortal()
        {
            if (state != HoldableState.Dead)
            {
                if (jumpthru != null) jumpthru.Center = Center - new Vector2(0, 5);
            }
        }

        protected override MTexture CreateTexture(EntityData data = null)
        {
            // Any colour without a case, including the empty default, falls back to the idle
            // sprite.
            string texture = "idle00";
            switch (color)
            {
                case "Orange":
                case "OrangeRed": texture = "orange00"; break;
                case "RoyalBlue":
                case "Blue": texture = "blue00"; break;
                case "Red": texture = "red00"; break;
                case "Violet": texture = "violet00"; break;
            }
            return GFX.Game["Evidence02/objects_portal/cube/" + texture];
        }

        public override bool Die()
        {
            bool result = base.Die();
            if (result)
            {
                if (jumpthru != null) jumpthru.RemoveSelf();

                // On its first death the cube is flung at 80 px/s in a random direction between
                // 0.2π and π radians, and spins at 2.4 rad/s while it fades.
                Speed = Calc.AngleToVector((float)Math.PI * (0.2f + Calc.NextFloat(Calc.Random, 0.8f)), 80f);
                angle_rotation_del = 2.40f;
            }
            return result;
        }

        protected override void OnPickup()
        {
            base.OnPickup();
            angle_rotation = 0;
            angle_rotation_del = 0;
        }

        protected override void OnRelease(Vector2 force)
        {
            base.OnRelease(force);
            angle_rotation_del = (float)Math.PI;
        }

        protected override void onCollideH(CollisionData data)
        {
            base.onCollideH(data);
        }

        protected override void onCollideV(CollisionData data)
        {
            base.onCollideV(data);

            if (state == HoldableState.Dead)
            {
                return;
            }

            // Speed here is already the post-bounce value. Under 60 px/s the cube settles without
            // spin, clanking softly only above 30. At 90 or more it clanks hard.
            if (this.Speed.Length() < 60)
            {
                angle_rotation = 0;
                angle_rotation_del = 0;
                if (this.Speed.Length() > 30)
                {
                    SoundController.PlaySound(SoundController.MASS_CUBE_CLANK_SOFT);
                }
            }
            else
            {
                if (this.Speed.Length() >= 90)
                {
                    SoundController.PlaySound(SoundController.MASS_CUBE_CLANK_HARD);
                }
                else
                {
                    SoundController.PlaySound(SoundController.MASS_CUBE_CLANK_SOFT);
                }
                // New spin is half the old spin plus a tenth of the speed: an old rate of π and a
                // speed of 100 give about 1.57 + 10 = 11.57 rad/s.
                angle_rotation_del = 0.50f * angle_rotation_del + 0.10f * this.Speed.Length();
            }
        }


        public Rectangle GetRectBullets
        {
            get { return rect_bullets; }
        }
        public string GetGeneratorID
        {
            get { return gen_id; }
        }
    }
}
