/*
 * Removes the player's portals while the player overlaps the strip, and destroys portal bullets
 * and live holdables that enter it. It draws as a pulsing blue rectangle with drifting particles.
 * IField supplies the strip rect, orientation and on/off state, and the checks are made by polling
 * every frame in Update.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// The "= Load" part of the ID makes the loader call the static Load method instead of the
    /// constructor directly.
    /// </summary>
    [CustomEntity("Portal/FieldAntiExpropriation_new = Load")]
    class FieldAntiExpropriation_new : IField
    {
        private Player player;

        private FieldParticleComponent field_component;

        private float alpha;
        private float alpha_sin;

        public FieldAntiExpropriation_new(EntityData data, Vector2 offset) : base(data, offset)
        {
            alpha_sin = 0;

            // Particle count is the strip area over 40, e.g. a 4×80 strip gives 8 particles.
            Add(field_component = new FieldParticleComponent(
                new Vector2(rect.X, rect.Y),
                Color.RoyalBlue, rect.Width * rect.Height / 40, rect.Width, rect.Height, is_vertical));
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            player = level.Tracker.GetEntity<Player>();
        }

        public override void Update()
        {
            base.Update();

            alpha_sin += 2 * Engine.DeltaTime;
            // Alpha swings between 0.2 and 0.6 with a period of about 3.1 s (2 radians per
            // second), so the Min cap of 1 is never reached.
            alpha = Math.Min(1, 0.4f + 0.2f * (float)Math.Sin(alpha_sin));

            // The player is looked up again each frame until found, since it may not exist yet
            // when Added runs.
            if(player == null)
                player = level.Tracker.GetEntity<Player>();
           
            if(player != null && player.CollideRect(rect))
                PortalController.DestroyPlayerPortals(true);

            foreach (PortalBullet b in level.Entities.FindAll<PortalBullet>().FindAll(t => t.CollideRect(rect)))
            {
                b.RemoveSelf();

                for (int i = 0; i < 2; i++)
                    level.ParticlesFG.Emit(ParticleTypes.Dust, Center, b.isBluePortal ? Color.RoyalBlue : Color.OrangeRed);
            }

            // Holdables already Dead are skipped, so Die is called once per holdable.
            foreach (IHoldable h in level.Entities.FindAll<IHoldable>().FindAll(t => t.CollideRect(rect) && t.GetState != HoldableState.Dead))
                h.Die();
        }

        public override void Render()
        {
            Draw.Rect(rect, Color.RoyalBlue * alpha * 0.66f);
            field_component.Render();
        }

        public static Entity Load(Level level, LevelData levelData, Vector2 offset, EntityData entityData)
        {
            return new FieldAntiExpropriation_new(entityData, offset);
        }
    }
}
