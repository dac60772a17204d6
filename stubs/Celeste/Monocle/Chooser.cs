// Stand-in for the engine's weighted random chooser.
using System.Collections.Generic;

namespace Monocle
{
    public class Chooser<T>
    {
        public class Choice
        {
            public T Value;
            public float Weight;
            public Choice(T value, float weight) { Value = value; Weight = weight; }
        }

        public List<Choice> Choices = new List<Choice>();

        public Chooser() { }
        public Chooser(T firstChoice, float weight) { Add(firstChoice, weight); }

        public Chooser<T> Add(T choice, float weight)
        {
            Choices.Add(new Choice(choice, weight));
            return this;
        }

        public T Choose()
        {
            float total = 0;
            foreach (Choice c in Choices) total += c.Weight;
            float roll = (float)Calc.Random.NextDouble() * total;
            foreach (Choice c in Choices)
            {
                if (roll < c.Weight) return c.Value;
                roll -= c.Weight;
            }
            return Choices.Count > 0 ? Choices[Choices.Count - 1].Value : default;
        }
    }
}
