using Celeste;
using Monocle;
using Microsoft.Xna.Framework;


namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// A short text that rises and fades out over one second, then removes itself.
    /// </summary>
    class FloatyWordsEntity : Entity
    {
        protected Color color;
        private string word;
        private float alpha = 1f;

        public FloatyWordsEntity(Vector2 position, string word, Color color) : base(position)
        {
            this.word = word;
            this.color = color;
            Depth = -20000;
        }

        public override void Update()
        {
            base.Update();
            // Rises 16 pixels per second.
            Y -= 16f * Engine.DeltaTime;
            alpha -= Engine.DeltaTime;
            if (alpha <= 0f) RemoveSelf();
        }

        public override void Render()
        {
            base.Render();
            Methods.DrawText(Position, word, color * alpha);
        }
    }
}
