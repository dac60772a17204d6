// Stand-in for the game's renderers: dash trails, lightning, the gameplay sprite batch and the screen
// effects (glitch, distortion). They keep their values, no pictures, and draw nothing.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public static class TrailManager
    {
        /// <summary>Leaves an after-image of the entity: a picture only, so nothing here.</summary>
        public static void Add(Entity entity, Color color, float duration = 1f, bool frozenUpdate = false, bool useRawDeltaTime = false) { }
    }

    /// <summary>Draws the lightning fields; the mod only imports it with `using static`.</summary>
    public static class LightningRenderer { }

    /// <summary>Strength of the screen glitch effect (0 = none).</summary>
    public static class Glitch
    {
        public static float Value;
    }

    /// <summary>Strength of the screen distortion effects.</summary>
    public static class Distort
    {
        public static float Anxiety;
    }

    public static class GameplayRenderer
    {
        public static void Begin() { }
        public static void End() { }
    }
}
