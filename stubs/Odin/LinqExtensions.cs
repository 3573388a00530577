// Stand-in for Sirenix.Utilities.LinqExtensions (Odin's collection helpers the game calls).
using System;
using System.Collections.Generic;

namespace Sirenix.Utilities
{
    public static class LinqExtensions
    {
        // runs the action on every element at once and hands the source back
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
                action(item);
            return source;
        }

        public static void AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> range)
        {
            foreach (T item in range)
                hashSet.Add(item);
        }

        public static IEnumerable<T> AppendWith<T>(this IEnumerable<T> source, IEnumerable<T> append)
        {
            foreach (T item in source)
                yield return item;
            foreach (T item in append)
                yield return item;
        }
    }
}
