using Microsoft.Win32;

namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// Holds a registry key that a store is loaded from.
    /// </summary>
    public sealed class LiveRegistryKey
    {
        private readonly RegistryKey key;

        private LiveRegistryKey(RegistryKey key)
        {
            this.key = key;
        }

        /// <summary>
        /// Wrap the given key.
        /// </summary>
        public static LiveRegistryKey Wrap(RegistryKey key)
        {
            return new LiveRegistryKey(key);
        }
    }
}
