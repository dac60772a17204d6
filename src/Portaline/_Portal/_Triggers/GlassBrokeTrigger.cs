/*
 * A one-shot trigger. When the player enters it, it damages the matching FieldGlass entities
 * nearby, plays an ice-break sound and removes itself.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline._Portal._Triggers
{
    [CustomEntity("Portal/GlassBrokeTrigger")]
    class GlassBrokeTrigger : Trigger
    {
        private string glass_id;
        private float damage;
        private float radius;
        public GlassBrokeTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            this.glass_id = data.Attr("glassID", "");
            this.damage = data.Float("damage", 0.1f);
            this.radius = data.Float("radius", 9999f);
        }

        public override void OnEnter(Player player)
        {
            var level = Engine.Scene as Level;
            // Only glass whose centre lies within radius of the trigger's centre, and whose
            // isYourID accepts glassID, takes damage. The large default radius makes distance
            // rarely matter.
            foreach (FieldGlass glass in level.Entities.FindAll<FieldGlass>().FindAll(
                t => Vector2.Distance(t.Center, this.Center) <= this.radius && t.isYourID(this.glass_id)))
            {
                glass.TakeDamage(this.damage);
            }
            Audio.Play("event:/game/general/wall_break_ice");
            // Removing itself makes the break happen only once while the trigger is loaded.
            base.RemoveSelf();
        }
    }
}
