// Stand-in for the engine's easing functions.
using System;

namespace Monocle
{
    public static class Ease
    {
        public delegate float Easer(float t);

        public static readonly Easer Linear = t => t;
        public static readonly Easer SineIn = t => -(float)Math.Cos(Math.PI / 2 * t) + 1;
        public static readonly Easer SineOut = t => (float)Math.Sin(Math.PI / 2 * t);
        public static readonly Easer SineInOut = t => -(float)Math.Cos(Math.PI * t) / 2f + .5f;
        public static readonly Easer QuadIn = t => t * t;
        public static readonly Easer QuadOut = Invert(QuadIn);
        public static readonly Easer QuadInOut = Follow(QuadIn, QuadOut);
        public static readonly Easer CubeIn = t => t * t * t;
        public static readonly Easer CubeOut = Invert(CubeIn);
        public static readonly Easer CubeInOut = Follow(CubeIn, CubeOut);
        public static readonly Easer QuintIn = t => t * t * t * t * t;
        public static readonly Easer QuintOut = Invert(QuintIn);
        public static readonly Easer QuintInOut = Follow(QuintIn, QuintOut);
        public static readonly Easer ExpoIn = t => (float)Math.Pow(2, 10 * (t - 1));
        public static readonly Easer ExpoOut = Invert(ExpoIn);
        public static readonly Easer ExpoInOut = Follow(ExpoIn, ExpoOut);
        public static readonly Easer BackIn = t => t * t * (2.70158f * t - 1.70158f);
        public static readonly Easer BackOut = Invert(BackIn);
        public static readonly Easer BackInOut = Follow(BackIn, BackOut);
        public static readonly Easer BigBackIn = t => t * t * (4f * t - 3f);
        public static readonly Easer BigBackOut = Invert(BigBackIn);
        public static readonly Easer BigBackInOut = Follow(BigBackIn, BigBackOut);
        public static readonly Easer ElasticIn = t => 1 - ElasticOutF(1 - t);
        public static readonly Easer ElasticOut = ElasticOutF;
        public static readonly Easer ElasticInOut = Follow(ElasticIn, ElasticOut);
        public static readonly Easer BounceIn = t => 1 - BounceOutF(1 - t);
        public static readonly Easer BounceOut = BounceOutF;
        public static readonly Easer BounceInOut = Follow(BounceIn, BounceOut);

        private static float ElasticOutF(float t) => t <= 0 ? 0 : t >= 1 ? 1 : (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * (2 * Math.PI) / 0.3) + 1);
        private static float BounceOutF(float t)
        {
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + .75f; }
            if (t < 2.5 / 2.75) { t -= 2.25f / 2.75f; return 7.5625f * t * t + .9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + .984375f;
        }

        public static Easer Invert(Easer easer) => t => 1 - easer(1 - t);
        public static Easer Follow(Easer first, Easer second) => t => t <= 0.5f ? first(t * 2) / 2 : second(t * 2 - 1) / 2 + 0.5f;
        public static float UpDown(float eased) => eased <= 0.5f ? eased * 2 : 1 - (eased - 0.5f) * 2;
    }
}
