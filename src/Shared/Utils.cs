using System;

namespace Shared
{
    /// <summary>
    /// Path helpers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Joins two relative Windows paths with one '\'. Where one side is empty, the other
        /// comes back as it is.
        /// </summary>
        public static string CombinePaths(string first, string second)
        {
            if (String.IsNullOrEmpty(first))
            {
                return second;
            }
            if (String.IsNullOrEmpty(second))
            {
                return first;
            }
            return first.TrimEnd('\\') + "\\" + second.TrimStart('\\');
        }
    }
}
