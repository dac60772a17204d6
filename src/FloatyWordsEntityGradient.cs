/*
 * A floating word whose colour is recomputed every frame from an HSV hue value that advances by
 * 360 per second.
 */
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;


namespace Celeste.Mod.BelveRel
{
    class FloatyWordsEntityGradient : FloatyWordsEntity
    {
        float color_hsv;

        public FloatyWordsEntityGradient(Vector2 position, string word) : base(position, word, Methods.GetColorHSV(0))
        {
        }

        public override void Update()
        {
            base.Update();
            color_hsv += 360 * Engine.DeltaTime;
            color = Methods.GetColorHSV(color_hsv);
        }
    }
}
