/*
 * Holds two float constants: a full turn (2π) and the degrees-to-radians factor.
 */
using System;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel
{
    class MathExt
    {
        public const float PI2 = (float)(Math.PI * 2.0);
        public const float DegreesToRadians = (float)(Math.PI / 180.0);
    }
}
