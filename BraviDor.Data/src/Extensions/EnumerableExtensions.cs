/*
 * Returns the last takeCount elements of a sequence in their original order, reading the source
 * once into a fixed-size ring buffer.
 */
using System;
using System.Collections.Generic;

namespace BraviDor.Data.Extensions
{
    /// <summary>
    /// Provides extension method for IEnumerables
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Returns the last x elements of a list.
        /// https://stackoverflow.com/questions/33055984/how-do-you-rightmost-trim-for-all-of-linq-collections
        /// </summary>
        public static IEnumerable<T> TakeLast<T>
            (this IEnumerable<T> source, int takeCount)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (takeCount < 0)
                throw new ArgumentOutOfRangeException("takeCount",
                    "must not be negative");
            if (takeCount == 0)
                yield break;

            T[] result = new T[takeCount];

            int i = 0;
            int resultCount = 0;
            foreach (T element in source)
            {
                result[i] = element;
                // Wraps the write slot: with takeCount 3 and five elements, the slots hold 4,5,3
                // and i ends at 2, the oldest kept element.
                i = (i + 1) % takeCount;
                resultCount++;
            }

            // With fewer elements than requested, the buffer never wrapped, so output starts at
            // slot 0 and stops at the count read.
            if (resultCount < takeCount)
            {
                takeCount = resultCount;
                i = 0;
            }

            for (int j = 0; j < takeCount; j++)
                yield return result[(i + j) % takeCount];
        }
    }
}
