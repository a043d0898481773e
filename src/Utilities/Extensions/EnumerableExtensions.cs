using System;
using System.Collections.Generic;

namespace Assets.Scripts.Utilities.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Uniformly random element.
        /// </summary>
        public static T Random<T>(this T[] items)
        {
            return items[UnityEngine.Random.Range(0, items.Length)];
        }

        /// <summary>
        /// Random element, each as likely as its share of the total weight.
        /// </summary>
        public static T Random<T>(this T[] items, Func<T, float> weight)
        {
            float total = 0;
            foreach (T item in items)
            {
                total += weight(item);
            }

            float pick = UnityEngine.Random.Range(0, total);
            foreach (T item in items)
            {
                pick -= weight(item);
                if (pick < 0)
                {
                    return item;
                }
            }
            return items[items.Length - 1];
        }

        /// <summary>
        /// New array with the item added at the end.
        /// </summary>
        public static T[] Append<T>(this T[] array, T item)
        {
            T[] result = new T[array.Length + 1];
            array.CopyTo(result, 0);
            result[array.Length] = item;
            return result;
        }
    }
}
