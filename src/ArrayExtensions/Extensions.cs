/*
 * Small array and sequence helpers: an in-place swap and shuffle, a lazy sequence that appends one
 * value, a predicate test, and linear searches forward or backward over an optional window that
 * return the matching index or -1. In IL2CPP builds the class attributes turn off null and
 * array-bounds checks, so callers must pass non-null arrays and in-range indices.
 */
using System;
using System.Collections.Generic;
using Unity.IL2CPP.CompilerServices;
using UnityEngine;

namespace ArrayExtensions
{
    [Il2CppSetOption(Option.NullChecks, false)]
    [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
    public static class Extensions
    {
        public static void Swap<T>(this T[] arr, int a, int b) 
        {
            T temp = arr[a];
            arr[a] = arr[b];
            arr[b] = temp;
        }
        
        public static void Shuffle<T>(this T[] arr)
        {
            int count = arr.Length;
            // Each position i is swapped with a random index in [i, count), because the integer
            // Random.Range excludes its upper bound; for count 3, i = 0 picks 0 to 2, i = 1 picks
            // 1 or 2, and i = 2 swaps with itself.
            for (int i = 0; i < count; i++)
                arr.Swap(i, UnityEngine.Random.Range(i, count));
        }

        public static IEnumerable<T> Concat<T>(this IEnumerable<T> e, T value) {
            foreach (var x in e) yield return x;
            yield return value;
        }

        public static bool Any<T>(this T[] arr, Predicate<T> check) {
            for (int i = 0, iLen = arr.Length; i < iLen; i++)
                if (check(arr[i]))
                    return true;
            return false;
        }

        /// <summary>
        /// Matches by reference, since == on a class-constrained T is reference equality.
        /// </summary>
        public static int FindFrom<T>(this T[] haystack, T needle, int start = 0, int length = 0) where T : class {
            // A length of 0 or less searches to the end; otherwise the end is clamped to the
            // array, so start 2 and length 3 on a 4-element array gives end 4 and checks indices 2
            // and 3.
            for(int end = length > 0 ? Mathf.Min(haystack.Length, start+length) : haystack.Length, i = start; i<end; i++ )
                if (haystack[i] == needle)
                    return i;
            return -1;
        }

        public static int FindFrom<T>(this T[] haystack, Predicate<T> check, int start = 0, int length = 0) where T : class {
            for (int end = length > 0 ? Mathf.Min(haystack.Length, start + length) : haystack.Length, i = start; i < end; i++)
                if (check(haystack[i]))
                    return i;
            return -1;
        }

        public static int FindFromBackward<T>(this T[] haystack, T needle, int start = 0, int length=0) where T : class {
            // Walks down from start; with length 3 and start 5 the end is 2, so indices 5, 4 and 3
            // are checked, and with length 0 the search runs to index 0.
            for( int end = length > 0 ? Mathf.Max(-1, start-length) : -1, i = start; i > end; i-- )
                if (haystack[i] == needle)
                    return i;
            return -1;
        }

    }
    
    
}
