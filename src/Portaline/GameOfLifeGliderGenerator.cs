using System.Linq;
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// Binds to the first GameOfLife field that contains its center, and removes itself when none
    /// does. Every period it puts a glider into that field.
    /// </summary>
    [CustomEntity("BelveRel/GameOfLifeGliderGenerator")]
    internal class GameOfLifeGliderGenerator : Entity
    {
        private GameOfLife field;
        private float timer;
        private float period;

        public GameOfLifeGliderGenerator(EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data.Position + offset)
        {
            // Timer period in seconds, default 2. The timer wraps to 0 each time it reaches the
            // period.
            period = data.Float("period", 2f);
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            Level level = scene as Level;

            field = level.Entities.FindAll<GameOfLife>().FirstOrDefault(
                (GameOfLife t) => t.isVectorOnField(Center)
            );

            // Without a field the generator is useless, so it leaves the scene at once.
            if(field == null)
            {
                RemoveSelf();
                return;
            }
        }

        public override void Update()
        {
            base.Update();
            timer += Engine.DeltaTime;
            if (timer >= period)
            {
                timer = 0f;
                // Each period puts a new glider into the field at the generator.
                field.AddGlider(Center);
            }
        }
    }
}
