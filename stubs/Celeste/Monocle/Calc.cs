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
        private static readonly Stack<Random> randomStack = new Stack<Random>();
        public const float DegToRad = MathF.PI / 180f;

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

        // random
        /// <summary>Makes a seeded generator current until PopRandom.</summary>
        public static void PushRandom(int seed)
        {
            randomStack.Push(Random);
            Random = new Random(seed);
        }

        /// <summary>
        /// With an empty stack this stub keeps the current generator, unlike Monocle, whose
        /// PopRandom pops the stack unchecked and so throws.
        /// </summary>
        public static void PopRandom()
        {
            if (randomStack.Count > 0) Random = randomStack.Pop();
        }

        public static float NextFloat(this Random random) => (float)random.NextDouble();
        public static float NextFloat(this Random random, float max) => random.NextFloat() * max;
        public static float NextAngle(this Random random) => random.NextFloat() * MathF.PI * 2f;

        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        // vectors and angles
        public static Vector2 AngleToVector(float angleRadians, float length) =>
            new Vector2(MathF.Cos(angleRadians) * length, MathF.Sin(angleRadians) * length);
        public static float Angle(this Vector2 vector) => MathF.Atan2(vector.Y, vector.X);
        public static float Angle(Vector2 from, Vector2 to) => MathF.Atan2(to.Y - from.Y, to.X - from.X);
        public static Vector2 Perpendicular(this Vector2 vector) => new Vector2(-vector.Y, vector.X);
        public static Vector2 SafeNormalize(this Vector2 vec) => vec.SafeNormalize(1f);
        public static Vector2 SafeNormalize(this Vector2 vec, float length) =>
            vec == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(vec) * length;
    }
}
