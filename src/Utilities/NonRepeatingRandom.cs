using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Random pick in which an item does not come again within minBetweenRepeats picks (as far
    /// as the number of items allows).
    /// </summary>
    public class NonRepeatingRandom<T>
    {
        private readonly T[] items;
        private readonly int minBetweenRepeats;
        private readonly List<int> recent = new List<int>();

        public NonRepeatingRandom(int minBetweenRepeats, T[] items)
        {
            this.items = items;
            this.minBetweenRepeats = Mathf.Clamp(minBetweenRepeats, 0, items.Length - 1);
        }

        public T GetRandom()
        {
            int pick = Random.Range(0, items.Length - recent.Count);
            // Walk the indices not recently used until the pick-th one is reached.
            int index = 0;
            while (recent.Contains(index) || pick-- > 0)
            {
                index++;
            }

            recent.Add(index);
            if (recent.Count > minBetweenRepeats)
            {
                recent.RemoveAt(0);
            }
            return items[index];
        }
    }
}
