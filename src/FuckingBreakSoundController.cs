/*
 * Holds one sound level value that other code reads and writes through static accessors. Placing
 * the entity sets the value from map data, with a default of 17, and removing the entity resets it
 * to 0.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;


namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/FuckingBreakSoundController")]
    class FuckingBreakSoundController : Entity
    {
        /// <summary>
        /// Because this field is static, the value from the most recently constructed controller is
        /// the one in effect.
        /// </summary>
        private static int sound_level;

        public FuckingBreakSoundController(EntityData data, Vector2 offset)
        {
            sound_level = data.Int("soundLevel", 17);
        }

        public override void Removed(Scene scene)
        {
            SetDefaultValue();
            base.Removed(scene);
        }

        //Methods and vals
        public static void SetDefaultValue()
        {
            sound_level = 0;
        }

        public static void SetValue(int value)
        {
            sound_level = value;
        }

        public static int GetValue()
        {
            return sound_level;
        }
    }
}
