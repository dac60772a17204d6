using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// Breakable glass wall: a Solid, so it stops the player, holdables and bullets, while turrets
    /// see through it (they skip it in their sight checks). Damage cracks it; at zero health it
    /// shatters. GlassBrokeTrigger finds it by glassID.
    /// </summary>
    [CustomEntity("Portal/FieldGlass")]
    [Tracked]
    class FieldGlass : Solid
    {
        private List<Vector2[]> cracks = new List<Vector2[]>();
        private string glass_id;
        private float health;

        /// <summary>
        /// Health defaults to 1: a turret bullet takes 0.15, a lemon breaks it at once.
        /// </summary>
        public FieldGlass(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false)
        {
            glass_id = data.Attr("glassID", "");
            health = data.Float("health", 1f);
        }

        public void TakeDamage(float damage)
        {
            if (health <= 0) return;
            health -= damage;
            if (health <= 0)
            {
                Break();
                return;
            }
            // Each hit adds one crack: an 8 px line from a random point inside the glass.
            Vector2 from = Position + new Vector2(Calc.NextFloat(Calc.Random, Width), Calc.NextFloat(Calc.Random, Height));
            Vector2 to = from + Calc.AngleToVector(Calc.NextAngle(Calc.Random), 8f);
            cracks.Add(new Vector2[] { from, Vector2.Clamp(to, Position, Position + new Vector2(Width, Height)) });
        }

        /// <summary>
        /// A holdable bouncing off the glass cracks it in proportion to its speed after the
        /// bounce: 75 px/s takes 0.125.
        /// </summary>
        public void onHoldableCollide(IHoldable holdable, Vector2 speed)
        {
            float damage = speed.Length() / 600f;
            if (damage > 0) TakeDamage(damage);
        }

        private void Break()
        {
            Audio.Play("event:/game/general/wall_break_ice", Center);
            Level level = SceneAs<Level>();
            for (int x = 0; x < Width; x += 4)
                for (int y = 0; y < Height; y += 4)
                    level.ParticlesFG.Emit(ParticleTypes.Dust, Position + new Vector2(x + 2, y + 2), Color.LightBlue);
            Collidable = false;
            RemoveSelf();
        }

        public override void Render()
        {
            Draw.Rect(Position, Width, Height, Color.LightBlue * 0.25f);
            Draw.HollowRect(Position, Width, Height, Color.LightBlue * 0.7f);
            foreach (Vector2[] crack in cracks)
                Draw.Line(crack[0], crack[1], Color.White * 0.8f);
            base.Render();
        }

        public bool isYourID(string id)
        {
            return glass_id == id;
        }
    }
}
