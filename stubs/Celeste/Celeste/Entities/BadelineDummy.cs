// Stand-in for the host game's BadelineDummy: the cutscene Badeline; appears, floats to points and
// vanishes.
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class BadelineDummy : Entity
    {
        public Sprite Sprite;
        public float Floatness = 2f;

        public BadelineDummy(Vector2 position) : base(position)
        {
            Collider = new Hitbox(6, 6, -3, -7);
            Add(Sprite = GFX.SpriteBank.Create("badeline"));
        }

        public void Appear(Level level, bool silent = false)
        {
            if (!silent) Audio.Play("event:/char/badeline/appear", Position);
        }

        public void Vanish()
        {
            Audio.Play("event:/char/badeline/disappear", Position);
            RemoveSelf();
        }

        /// <summary>Moves straight to the target at a steady speed, facing the way it goes.</summary>
        public IEnumerator FloatTo(Vector2 target, int? turnAtEndTo = null, bool faceDirection = true, bool fadeLight = false, bool quickEnd = false)
        {
            if (faceDirection && Math.Sign(target.X - X) != 0) Sprite.Scale.X = Math.Sign(target.X - X);
            while (Position != target)
            {
                Vector2 to = target - Position;
                float step = 120f * Engine.DeltaTime;
                Position = to.Length() <= step ? target : Position + Vector2.Normalize(to) * step;
                yield return null;
            }
            if (turnAtEndTo.HasValue) Sprite.Scale.X = turnAtEndTo.Value;
        }
    }
}
