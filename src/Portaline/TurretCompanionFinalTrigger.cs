/*
 * Watches for a turret companion entering its area and then starts the final turret cutscene,
 * which is told whether to play the happy ending. The area is copied once from the trigger bounds.
 * On the first overlap it stops that turret's bounds check, adds the cutscene and removes itself,
 * so it fires only once.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/TurretCompanionFinalTrigger")]
    class TurretCompanionFinalTrigger : Celeste.Trigger
    {
        private Rectangle rect;
        private bool is_happy_ending;

        public TurretCompanionFinalTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            // The rectangle is taken once. If the trigger moves later, the rectangle stays where
            // it was.
            rect = new Rectangle((int)Position.X, (int)Position.Y, (int)Width, (int)Height);
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
        }

        public override void Update()
        {
            base.Update();

            // Each frame, every turret companion in the current scene is scanned, and the first
            // one overlapping the area wins.
            foreach(TurretCompanion turret in ((Engine.Scene as Level).Entities.FindAll<TurretCompanion>()))
            {
                if (turret.CollideRect(rect))
                {
                    turret.SetCheckBounds(false);
                    SceneAs<Level>().Add(new CS_A15_TurretCompanionFinal(turret, is_happy_ending));
                    RemoveSelf();
                    break;
                }
            }
        }

        public override void Render()
        {
            base.Render();

            Draw.Rect(rect, Color.Blue);
        }

        /// <summary>
        /// This has an effect only if it is called before a turret reaches the area, because the
        /// value is passed when the cutscene is created.
        /// </summary>
        public void SetHappyEnding()
        {
            is_happy_ending = true;
        }
    }
}
