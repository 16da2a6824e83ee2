/*
 * Adds a ForEach extension that runs an action on each item of any sequence, in enumeration order,
 * enumerating the sequence once.
 */
using System;
using System.Collections.Generic;

namespace Daldevik.Utility.Extensions
{
    public static class EnumrableEx
    {
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (T item in enumerable)
            {
                action(item);
            }
        }
    }
}
