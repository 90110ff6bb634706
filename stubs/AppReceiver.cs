// Stand-in for the Receiver program's AppReceiver shim, which these machines lack. It reads the
// primary store ID that the Receiver keeps in the registry instead of calling into the Receiver.
using System;
using System.Text;
using Microsoft.Win32;

namespace Dazzle.BaseClassLibrary.Shims
{
    /// <summary>
    /// Stand-in for the calls into the Receiver program.
    /// </summary>
    public static class AppReceiver
    {
        /// <summary>
        /// Appends the Receiver's primary store ID, cut to size characters; appends nothing where
        /// the Receiver has none.
        /// </summary>
        public static void GetPrimaryStore(StringBuilder primaryStoreID, int size)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Obrotro\\Receiver\\SR", false))
            {
                string store = key?.GetValue("PrimaryStore") as string;
                if (store != null)
                {
                    primaryStoreID.Append(store, 0, Math.Min(store.Length, size));
                }
            }
        }
    }
}
