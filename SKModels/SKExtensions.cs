using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Small extension methods on strings, sequences and models used across the migrators.
    /// </summary>
    public static class SKExtensions
    {
        /// <summary>
        /// Replaces oldValue in value, matching case only when caseSensitive, every occurrence or
        /// only the first one.
        /// </summary>
        public static string Replace(this string value, string oldValue, string newValue, bool caseSensitive, bool firstOnly)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(oldValue))
                return value;
            var regex = new Regex(Regex.Escape(oldValue), caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            return regex.Replace(value, (newValue ?? string.Empty).Replace("$", "$$"), firstOnly ? 1 : -1);
        }

        /// <summary>Whether value holds part under the given comparison (false for a null value).</summary>
        public static bool Contains(this string value, string part, StringComparison comparisonType)
        {
            return value != null && part != null && value.IndexOf(part, comparisonType) >= 0;
        }

        /// <summary>Replaces the characters an Excel sheet name can't hold ([ ] * ? / \ :) with replaceWith.</summary>
        public static string ReplaceExcelSheetSpecialCharacters(this string value, string replaceWith)
        {
            return value == null ? null : Regex.Replace(value, @"[\[\]\*\?/\\:]", (replaceWith ?? string.Empty).Replace("$", "$$"));
        }

        /// <summary>The [Description] text of an enum value, or its name when it has none.</summary>
        public static string GetEnumDescription(this Enum value)
        {
            return Helper.EnumHelper.GetEnumDescription(value);
        }

        // Characters SharePoint refuses in file and folder names. The path separator '/' is kept, because
        // the methods below work on whole URLs.
        private static readonly char[] OnlineInvalidChars = { '"', '*', ':', '<', '>', '?', '\\', '|' };
        private static readonly char[] OnPremInvalidChars = { '~', '"', '#', '%', '&', '*', ':', '<', '>', '?', '\\', '{', '|', '}' };

        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Splits a sequence into consecutive groups of at most <paramref name="size"/> items.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (size <= 0) throw new ArgumentOutOfRangeException(nameof(size));
            return BatchIterator(source, size);
        }

        private static IEnumerable<IEnumerable<T>> BatchIterator<T>(IEnumerable<T> source, int size)
        {
            var bucket = new List<T>(size);
            foreach (var item in source)
            {
                bucket.Add(item);
                if (bucket.Count == size)
                {
                    yield return bucket;
                    bucket = new List<T>(size);
                }
            }
            if (bucket.Count > 0)
                yield return bucket;
        }

        /// <summary>The GUID the text holds (with or without braces), Guid.Empty when it holds none.</summary>
        public static Guid ParseGuid(this string value)
        {
            return Guid.TryParse(value?.Trim(), out var id) ? id : Guid.Empty;
        }

        /// <summary>
        /// Keeps the first item of each key, in the order of the source.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source)
            {
                if (seen.Add(keySelector(item)))
                    yield return item;
            }
        }

        /// <summary>
        /// A shallow copy of the object (its fields copied, referenced objects shared).
        /// </summary>
        public static T CloneObject<T>(this T source) where T : class
            => source == null ? null : (T)MemberwiseCloneMethod.Invoke(source, null);

        /// <summary>
        /// Compares two strings ignoring case, with the invariant culture.
        /// </summary>
        public static bool EqualInvariant(this string value, string other)
            => string.Equals(value, other, StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Compares two strings with the given comparison.
        /// </summary>
        public static bool EqualInvariant(this string value, string other, StringComparison comparisonType)
            => string.Equals(value, other, comparisonType);

        /// <summary>
        /// Compares two strings, either of which may be null (two nulls are equal), ignoring case with the
        /// invariant culture unless another comparison is given.
        /// </summary>
        public static bool EqualsInvariantNullCompatible(this string value, string other, StringComparison? comparisonType = null)
            => string.Equals(value, other, comparisonType ?? StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// The last non-empty part of the string split by <paramref name="separator"/>; the string itself when
        /// it holds no such part.
        /// </summary>
        public static string GetLastSplitValue(this string value, string separator)
        {
            if (string.IsNullOrEmpty(value)) return value;
            var parts = value.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 0 ? parts[parts.Length - 1] : value;
        }

        /// <summary>
        /// Replaces the characters the given SharePoint refuses in names with <paramref name="replaceWith"/>
        /// (removes them when it is null).
        /// </summary>
        public static string ReplaceSpecialCharacters(this string value, string replaceWith, SharePointVersion spVersion)
        {
            if (string.IsNullOrEmpty(value)) return value;
            var invalid = IsOnline(spVersion) ? OnlineInvalidChars : OnPremInvalidChars;
            var replacement = replaceWith ?? string.Empty;
            var result = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                if (Array.IndexOf(invalid, c) >= 0)
                    result.Append(replacement);
                else
                    result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Removes every leading and trailing occurrence of <paramref name="trimString"/>.
        /// </summary>
        public static string Trim(this string value, string trimString, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(trimString)) return value;
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            while (value.StartsWith(trimString, comparison))
                value = value.Substring(trimString.Length);
            while (value.Length > 0 && value.EndsWith(trimString, comparison))
                value = value.Substring(0, value.Length - trimString.Length);
            return value;
        }

        /// <summary>
        /// Removes the white space around each '/' of a path ("a / b" gives "a/b").
        /// </summary>
        public static string TrimSpacesAroundSlash(this string value)
            => string.IsNullOrEmpty(value) ? value : Regex.Replace(value, @"\s*/\s*", "/");

        private static bool IsOnline(SharePointVersion spVersion)
            => spVersion == SharePointVersion.SPO || spVersion == SharePointVersion.NoCoOnline
               || spVersion == SharePointVersion.Azure || spVersion == SharePointVersion.Dev;
    }
}
