/*
 * Counts non-overlapping occurrences of needle in haystack by resuming each search just past the
 * last match, so "aaaa" holds "aa" twice; a null or empty needle gives 0.
 */
using System;

namespace StringExtensions
{
	public static class StringExtensions
	{
		public static int CountOccurrences(this string haystack, string needle) {
			int count = 0;
			int index = 0;
			if (string.IsNullOrEmpty(needle))
				return count;
			while ((index = haystack.IndexOf(needle, index)) != -1) {
				index += needle.Length;
				count++;
			}
			return count;
		}
	}

}
