// Stands in for NI Measurement Studio's NationalInstruments.Restricted SafeForEach extension.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Restricted
{
    public static class SafeEnumerableExtensions
    {
        // Runs the action over a snapshot, so the action may change the source collection.
        public static void SafeForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source.ToList())
                action(item);
        }

        public static void SafeForEach(this IEnumerable source, Action<object> action)
        {
            source.Cast<object>().SafeForEach(action);
        }
    }
}
