using System.Reflection;
using Microsoft.Xna.Framework;
using MonoMod.Utils;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// Reaches the private state of host entities for the mod's scripted interactions.
    /// </summary>
    static class InteractionController
    {
        private static MethodInfo pufferExplode = typeof(Puffer).GetMethod("Explode", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>
        /// The puffer bobs around its anchor, so the anchor is its resting place.
        /// </summary>
        public static Vector2 PufferGetPosition(Puffer puffer)
        {
            return new DynData<Puffer>(puffer).Get<Vector2>("anchorPosition");
        }

        /// <summary>
        /// Moves the puffer, its anchor and the place it comes back to after exploding.
        /// </summary>
        public static void PufferSetPosition(Puffer puffer, Vector2 position)
        {
            DynData<Puffer> data = new DynData<Puffer>(puffer);
            data["anchorPosition"] = position;
            data["startPosition"] = position;
            puffer.Position = position;
        }

        /// <summary>
        /// Runs through the Puffer.Explode hook chain like a touched puffer.
        /// </summary>
        public static void PufferExplode(Puffer puffer)
        {
            pufferExplode.Invoke(puffer, null);
        }

        public static void ActivateTouchSwitch(TouchSwitch touchSwitch)
        {
            touchSwitch.TurnOn();
        }
    }
}
