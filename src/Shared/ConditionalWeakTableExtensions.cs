using System.Runtime.CompilerServices;

namespace Shared
{
    /// <summary>
    /// ConditionalWeakTable members that net48 lacks.
    /// </summary>
    public static class ConditionalWeakTableExtensions
    {
        /// <summary>
        /// Adds the key with its value; the key's old value, if any, is replaced.
        /// </summary>
        public static void AddOrUpdate<TKey, TValue>(this ConditionalWeakTable<TKey, TValue> table, TKey key, TValue value)
            where TKey : class
            where TValue : class
        {
            table.Remove(key);
            table.Add(key, value);
        }
    }
}
