/*
 * String and collection helpers: hashing, lenient formatting, an inclusive byte range test, and
 * conversion to and shuffling of FastList.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using REDLib.Collections;
using REDLib.Mathematics;

namespace REDLib.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// A null value is hashed as an empty string; the result is lowercase hex.
        /// </summary>
        public static string ToMD5(string value) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(value ?? "")));

        /// <summary>
        /// string.Format that leaves a placeholder with no argument as it is instead of throwing.
        /// </summary>
        public static string StdFormat(this string format, params object[] args)
        {
            // Only bare {n} tokens match, so {0:X} stays as written; e.g. "{0}-{2}" with args
            // ("a", "b") gives "a-{2}", and a null argument becomes an empty string.
            return Regex.Replace(format, @"\{(\d+)\}", m =>
            {
                int index = int.Parse(m.Groups[1].Value);
                return index < args.Length ? Convert.ToString(args[index]) : m.Value;
            });
        }

        public static bool IsBetween(this byte value, byte min, byte max) => value >= min && value <= max;

        public static FastList<T> ToFastList<T>(this IEnumerable<T> source) => new FastList<T>(source);

        public static FastList<T> Shuffle<T>(this FastList<T> list)
        {
            // Works on a snapshot copy, so the source list keeps its order.
            var items = list.ToArray();
            for (int i = items.Length - 1; i > 0; i--)
            {
                // Fisher–Yates: j ranges over 0..i, e.g. for three items i=2 picks from 0..2, then
                // i=1 from 0..1.
                int j = Mathd.Rnd.Next(i + 1);
                (items[i], items[j]) = (items[j], items[i]);
            }
            return new FastList<T>(items);
        }
    }
}
