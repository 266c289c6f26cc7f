using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.Utils
{
    public static class ArrayUtils
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static T[] OrEmpty<T>(this T[] items)
        {
            return items ?? Array.Empty<T>();
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }

        public static void Remove<T>(List<T> items, Predicate<T> match)
        {
            items?.RemoveAll(match);
        }
    }
}
