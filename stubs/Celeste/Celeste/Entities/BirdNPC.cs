// Stand-in for the host game's BirdNPC: a bird that sits where it is placed and, set to FlyAway, flies
// up and out of the room.
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class BirdNPC : Actor
    {
        public enum Modes { None, FlyAway }

        public BirdNPC(Vector2 position, Modes mode) : base(position)
        {
            Depth = -1000000;
            SetMode(mode);
        }

        public BirdNPC(EntityData data, Vector2 offset) : this(data.Position + offset, data.Enum("mode", Modes.None)) { }

        public void SetMode(Modes mode)
        {
            if (mode == Modes.FlyAway) Add(new Coroutine(FlyAwayRoutine()));
        }

        private IEnumerator FlyAwayRoutine()
        {
            Audio.Play("event:/game/general/bird_startle", Position);
            for (float t = 0; t < 2f; t += Engine.DeltaTime)
            {
                Position += new Vector2(60f, -120f) * Engine.DeltaTime;
                yield return null;
            }
            RemoveSelf();
        }
    }
}
