using System.Globalization;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// Small string and number helpers that the mod calls as extension methods.
    /// </summary>
    static class Extensions
    {
        /// <summary>
        /// The text after the first occurrence of mark, or "" when mark is absent:
        /// "SpecialCutscene_A12".After("SpecialCutscene_") gives "A12".
        /// </summary>
        public static string After(this string text, string mark)
        {
            int i = text.IndexOf(mark);
            return i < 0 ? "" : text.Substring(i + mark.Length);
        }

        /// <summary>
        /// The text before the first occurrence of mark, or "" when mark is absent.
        /// </summary>
        public static string Before(this string text, string mark)
        {
            int i = text.IndexOf(mark);
            return i < 0 ? "" : text.Substring(0, i);
        }

        /// <summary>
        /// Like Before, but the whole text when mark is absent: "3".BeforeOrFull(",") gives "3".
        /// </summary>
        public static string BeforeOrFull(this string text, string mark)
        {
            int i = text.IndexOf(mark);
            return i < 0 ? text : text.Substring(0, i);
        }

        /// <summary>
        /// The text between the first start mark and the next end mark after it, or "" when
        /// either is absent.
        /// </summary>
        public static string Between(this string text, string start, string end)
        {
            int i = text.IndexOf(start);
            if (i < 0) return "";
            i += start.Length;
            int j = text.IndexOf(end, i);
            return j < 0 ? "" : text.Substring(i, j - i);
        }

        /// <summary>
        /// Inclusive range test: 5f.Between(0f, 5f) is true.
        /// </summary>
        public static bool Between(this float value, float min, float max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// First letter upper case, the rest lower case, as colour names are written:
        /// "blue" gives "Blue".
        /// </summary>
        public static string LikeName(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return char.ToUpperInvariant(text[0]) + text.Substring(1).ToLowerInvariant();
        }

        /// <summary>
        /// Methods.GetColorFromString in extension form: "Red".GetColorFromString().
        /// </summary>
        public static Color GetColorFromString(this string color) => Methods.GetColorFromString(color);

        /// <summary>
        /// Methods.PlayerLock in extension form: player.PlayerLock(true).
        /// </summary>
        public static void PlayerLock(this Player player, bool value = true) => Methods.PlayerLock(player, value);

        /// <summary>
        /// Methods.PlayerCanMove in extension form.
        /// </summary>
        public static bool PlayerCanMove(this Player player) => Methods.PlayerCanMove(player);

        /// <summary>
        /// Methods.isKeyCollected in extension form: level.isKeyCollected(id).
        /// </summary>
        public static bool isKeyCollected(this Level level, int key_id) => Methods.isKeyCollected(level, key_id);

        /// <summary>
        /// Formats with a dot as the decimal mark whatever the system culture: 1.5f with "0.00"
        /// gives "1.50".
        /// </summary>
        public static string ToStringAlternative(this float value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
