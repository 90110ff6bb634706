using Microsoft.Win32;

namespace Dazzle.Model
{
    /// <summary>
    /// Loads, validates and creates the stores of one provider type.
    /// </summary>
    public interface IProviderFactory
    {
        /// <summary>
        /// Load the store kept under the given registry key.
        /// </summary>
        IProvider Load(IGlobalState state, RegistryKey key);

        /// <summary>
        /// Check whether this factory accepts a URL entered by the user.
        /// </summary>
        ValidateURLStatus ValidateURLEnteredByUser(string url, out string actualUrlValidated, bool useNetwork);

        /// <summary>
        /// Create a new store under parentKey, or return null if this factory does not take the URL.
        /// </summary>
        IProvider Create(IGlobalState state, RegistryKey parentKey, string friendlyName, string configURL, string fromAdmin,
            bool isCloudAccount, bool isCustomPortal, bool isDiscoveredByEmail, string sourceAddress,
            string publicGACSEndpoint, string privateGACSEndpoint, string gacsStoreAdditionAllowedType);
    }
}
