// Stand-in for the engine's math and utility helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public static class Calc
    {
        public static Random Random = new Random();

        public static float Approach(float val, float target, float maxMove) =>
            val <= target ? Math.Min(val + maxMove, target) : Math.Max(val - maxMove, target);

        public static Color HexToColor(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length < 6) return Color.White;
            int r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber), g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber),
                b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
            int a = hex.Length >= 8 ? int.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : 255;
            return new Color(r, g, b, a);
        }
    }
}
