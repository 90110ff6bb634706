/*
 * Process-wide settings with no locking: AllowAddStore starts at AcceptAll, the other two at null
 * and false, and tests reset them.
 */
namespace Dazzle.Model
{
    /// <summary>
    /// Client-wide configuration.
    /// </summary>
    public static class Config
    {
        public static AllowAddStore AllowAddStore { get; set; } = AllowAddStore.AcceptAll;
        public static string PrimaryStoreConfigRegistryKey { get; set; }
        public static bool RegisteredWithReceiver { get; set; }
    }
}
