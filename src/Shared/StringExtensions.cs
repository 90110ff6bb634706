using System;

namespace Shared
{
    /// <summary>
    /// String comparisons that always name their StringComparison.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Does what String.EndsWith does with the given comparison.
        /// </summary>
        public static bool CustomEndsWith(this string source, string value, StringComparison comparisonType)
        {
            return source.EndsWith(value, comparisonType);
        }

        /// <summary>
        /// Does what String.IndexOf does with the given comparison.
        /// </summary>
        public static int CustomIndexOf(this string source, string value, StringComparison comparisonType)
        {
            return source.IndexOf(value, comparisonType);
        }
    }
}
