/*
 * Declares a one-method interface for creating a provider under a given registry key.
 */
using Microsoft.Win32;
using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
    public interface IResourceUtilsStub
    {
        IProvider CreateProvider(IGlobalState state, RegistryKey parentKey, string friendlyName, string configURL, string fromAdmin, bool isCloudAccount = false);
    }
}
