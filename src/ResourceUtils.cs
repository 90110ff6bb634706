using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Threading;
using Microsoft.Win32;

using Shared;
using Dazzle.Model;
using Dazzle.Logger;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.BaseClassLibrary.Shims;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Miscellaneous utilities for resources
    /// </summary>
    public static class ResourceUtils
    {
        /// <summary>
        /// Determine if this is a url pointing at Resource Provider service
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static bool IsResourcesURL(Uri uri)
        {
            String path = uri.AbsolutePath;

            // Ordinal matching makes this case-sensitive: "/Resources/v2" does not match.
            return path.EndsWith("/resources/v2", StringComparison.Ordinal)  ||
                   path.EndsWith("/resources/v2/", StringComparison.Ordinal) ||

                   // v1 Rest URI
                   path.EndsWith("/resources/v1", StringComparison.Ordinal)  ||
                   path.EndsWith("/resources/v1/", StringComparison.Ordinal) ||

                   // v2 Rest URI with autoprovision
                   path.EndsWith("/resourceswithautoprovision/v2", StringComparison.Ordinal) ||
                   path.EndsWith("/resourceswithautoprovision/v2/", StringComparison.Ordinal);
        }

        /// <summary>
        /// Where in the start menu hierarchy should the shortcut for this resource
        /// be placed? Format is relative to the Programs directory in the start menu.
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public static string RelativePathUnderProgramsMenu(this IResource resource)
        {
            string folder = resource.Provider.Settings.StartMenuRootUnderPrograms ?? "";

            if (resource.Provider.Settings.UseCategoryAsStartMenuPath)
            {
                // Only the first published category is used; with none, the folder is left
                // unchanged.
                string catPath = resource.PublishedCategories.FirstOrDefault();
                if (catPath != null)
                {
                    folder = Utils.CombinePaths(folder, catPath);
                }
            }

            if (!String.IsNullOrEmpty(resource.StartmenuFolder) && resource.Provider.Settings.EnableStartMenuFolder)
            {
                folder = Utils.CombinePaths(folder, resource.StartmenuFolder);
            }

            // Applied last, so the category or folder appended above is checked too.
            folder = ProviderSettings.EnsureDirectoryIsNotUnderStartup(folder);

            return folder;
        }

        /// <summary>
        /// Determine where on the desktop this resource should be placed. Format is relative to
        /// the user's desktop directory.
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public static string RelativePathUnderDesktop(this IResource resource)
        {
            string folder = resource.Provider.Settings.DesktopRoot ?? "";

            // When the paths are not separate, the desktop follows the Start-menu category setting
            // instead of UseCategoryAsDesktopPath. StartmenuFolder is never appended here.
            if (!resource.Provider.Settings.UseDifferentPathsforStartmenuAndDesktop)
            {
                if (resource.Provider.Settings.UseCategoryAsStartMenuPath)
                {
                    string categoryPath = resource.PublishedCategories.FirstOrDefault();
                    if (categoryPath != null)
                    {
                        folder = Utils.CombinePaths(folder, categoryPath);
                    }
                }
            }
            else
            {
                if (resource.Provider.Settings.UseCategoryAsDesktopPath)
                {
                    string categoryPath = resource.PublishedCategories.FirstOrDefault();
                    if (categoryPath != null)
                    {
                        folder = Utils.CombinePaths(folder, categoryPath);
                    }
                }
            }

            folder = ProviderSettings.RemoveSpecialCharacters(folder);

            return folder;
        }

        /// <summary>
        /// Clear resource launching flag after a delay, enabling a subsequent launch
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="dispatcher"></param>
        /// <param name="delay"></param>
        public static void ClearLaunchAfterDelay(this IResource resource, Dispatcher dispatcher, TimeSpan delay)
        {
            // The timer is bound to the given dispatcher, so the flag is cleared on that
            // dispatcher's thread. Each call makes a new one-shot timer; overlapping calls are not
            // merged.
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Input, dispatcher);
            timer.Tick += (object _sender, EventArgs _args) =>
            {
                resource.IsLaunching = false;
                // Stopping inside Tick makes the timer fire only once.
                timer.Stop();
            };
            timer.Interval = delay;
            timer.Start();
        }

        // Watchdog timers per resource, keyed weakly by the resource, so a fresh launch can detach the older watchdog.
        private static readonly ConditionalWeakTable<IResource, WatchdogRegistration> activeWatchdogs
            = new ConditionalWeakTable<IResource, WatchdogRegistration>();

        private sealed class WatchdogRegistration
        {
            public DispatcherTimer Timer;
            public PropertyChangedEventHandler Handler;
        }

        /// <summary>
        /// Stops the timer, unhooks the handler and drops the map entry for this resource; if no
        /// watchdog is registered, nothing happens.
        /// </summary>
        private static void CancelLaunchWatchdog(IResource resource)
        {
            WatchdogRegistration registration;
            if (resource != null && activeWatchdogs.TryGetValue(resource, out registration))
            {
                registration.Timer.Stop();
                resource.PropertyChanged -= registration.Handler;
                activeWatchdogs.Remove(resource);
            }
        }

        /// <summary>
        /// Watchdog: if the resource is still "launching" after this timeout (i.e. no completion
        /// notification ever arrived, the embedded/external engine or Receiver crashed or hung),
        /// fail the launch proactively - surface an actionable message and clear IsLaunching so the
        /// icon stops spinning and the user can retry.
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="dispatcher"></param>
        /// <param name="timeout"></param>
        public static void StartLaunchWatchdog(this IResource resource, Dispatcher dispatcher, TimeSpan timeout)
        {
            // A null resource, a null dispatcher, or a zero or negative timeout starts no watchdog
            // and leaves any existing one in place.
            if (resource == null || dispatcher == null || timeout <= TimeSpan.Zero)
            {
                return;
            }

            // Replace any watchdog still attached to this resource from an earlier launch so the old one cannot clear the spinner out from under the new launch.
            CancelLaunchWatchdog(resource);

            // Background priority lets queued input and layout work run before the timeout tick,
            // so a completion that is already pending is seen first.
            DispatcherTimer watchdog = new DispatcherTimer(DispatcherPriority.Background, dispatcher);
            PropertyChangedEventHandler onPropertyChanged = null;
            WatchdogRegistration registration = new WatchdogRegistration();

            // The handler and the tick both reach the timer and handler through the registration
            // object, so either one can detach both without needing a reference to the other
            // closure.
            onPropertyChanged = (sender, args) =>
            {
                // Only a change of IsLaunching to false counts as completion; other property
                // changes and a true value leave the watchdog running.
                if (args.PropertyName == "IsLaunching" && !resource.IsLaunching)
                {
                    registration.Timer.Stop();
                    resource.PropertyChanged -= registration.Handler;
                    // Clear the map entry only if it is still ours; a newer launch may have replaced it.
                    WatchdogRegistration current;
                    if (activeWatchdogs.TryGetValue(resource, out current) &&
                        ReferenceEquals(current, registration))
                    {
                        activeWatchdogs.Remove(resource);
                    }
                }
            };

            watchdog.Tick += (sender, args) =>
            {
                registration.Timer.Stop();
                resource.PropertyChanged -= registration.Handler;
                // Clear the map entry only if it is still ours; a newer launch may have replaced it.
                WatchdogRegistration current;
                if (activeWatchdogs.TryGetValue(resource, out current) &&
                    ReferenceEquals(current, registration))
                {
                    activeWatchdogs.Remove(resource);
                }

                // The check is repeated because the flag may have been cleared by code that raised
                // no event this handler saw.
                if (resource.IsLaunching)
                {
                    Tracer.Launch.Error(
                        "Launch watchdog fired for '{0}' after {1}s; no launch completion notification received (engine/Receiver may have crashed or hung). Clearing stuck spinner.",
                        resource.FriendlyName,
                        timeout.TotalSeconds);
                    // Provide a clear failure instead of a silent spinner.
                    resource.ErrorDetails = "{\"status\":\"failure\",\"errorCode\":\"PRELAUNCH_ERR-20010\",\"errorMessage\":\"Launch timed out: no completion notification received\"}";
                    // ErrorDetails is set before IsLaunching is cleared, so listeners reacting to
                    // the flag change already see the failure text.
                    resource.IsLaunching = false;
                }
            };

            registration.Timer = watchdog;
            registration.Handler = onPropertyChanged;

            // Attach before Start so an immediate launch completion is detected.
            activeWatchdogs.AddOrUpdate(resource, registration);
            resource.PropertyChanged += onPropertyChanged;
            watchdog.Interval = timeout;
            watchdog.Start();
        }

        /// <summary>
        /// Parse provider ID from an RID.
        /// </summary>
        /// <param name="rid"></param>
        /// <returns></returns>
        public static string ProviderIdFromRID(string rid)
        {
            // If the RID has no "@@", the index is -1 and Substring throws
            // ArgumentOutOfRangeException. The first "@@" splits the RID, so a provider ID must
            // not contain "@@".
            int index = rid.IndexOf("@@", StringComparison.Ordinal);
            return rid.Substring(0, index);
        }

        /// <summary>
        /// Parse item ID within provider from an RID
        /// </summary>
        /// <param name="rid"></param>
        /// <returns></returns>
        public static string IdWithinProviderFromRID(string rid)
        {
            int index = rid.IndexOf("@@", StringComparison.Ordinal);
            // Everything after the first "@@" is kept, so "p1@@a@@b" gives "a@@b". With no "@@"
            // the index is -1, and the whole string is returned.
            return index < 0 ? rid : rid.Substring(index + 2);
        }

        /// <summary>
        /// Compose an RID from its parts
        /// </summary>
        /// <param name="ProviderId"></param>
        /// <param name="IdWithinProvider"></param>
        /// <returns></returns>
        public static string RIDFromParts(string ProviderId, string IdWithinProvider)
        {
            // Inverse of the two parsers above, as long as ProviderId contains no "@@".
            return ProviderId + "@@" + IdWithinProvider;
        }

        /// <summary>
        /// The order in which factories are enumerated decides which one CreateProvider and
        /// ValidateURLForProvider try first.
        /// </summary>
        private static readonly Dictionary<string, IProviderFactory> factories = new Dictionary<String, IProviderFactory>();

        /// <summary>
        /// Register factory implementation for a provider type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="f"></param>
        public static void RegisterProviderFactory(string type, IProviderFactory f)
        {
            // Dictionary.Add throws if the same type is registered twice.
            factories.Add(type, f);
        }

        /// <summary>
        /// Load all providers in current user settings.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="includeDisabledFarms">for slate scenarios, this will be false </param>
        /// <returns></returns>
        public static IList<IProvider> GetProviders(IGlobalState state, bool includeDisabledFarms)
        {
            StringBuilder primaryStore = new StringBuilder(256);
            // The buffer holds up to 256 characters. If the Receiver is not registered or the call
            // fails, the builder stays empty and the primary store key is set to null.
            GetPrimaryStore(primaryStore, 256);

            // This global is set as a side effect each time providers are loaded through this
            // overload.
            Config.PrimaryStoreConfigRegistryKey = string.IsNullOrEmpty(primaryStore.ToString()) ? null : "Software\\Obrotro\\Receiver\\SR\\Store\\" + primaryStore.ToString() + "\\Properties";

            return GetProviders(state, includeDisabledFarms, false);
        }

        /// <summary>
        /// Load all providers in current user settings.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="includeDisabledFarms">for slate scenarios, this will be false </param>
        /// <param name="includeInvalidStores">this will always be true </param>
        /// <returns></returns>
        public static IList<IProvider> GetProviders(IGlobalState state, bool includeDisabledFarms, bool includeInvalidStores)
        {
            List<IProvider> providers = new List<IProvider>();

            // A missing Sites key gives an empty list rather than an error.
            using (RegistryKey root = Registry.CurrentUser.OpenSubKey("Software\\Obrotro\\Dazzle\\Sites", false))
            {
                if (root == null)
                {
                    return providers;
                }

                // Each subkey under Sites is one store; keys with no usable "type" value or no
                // registered factory are skipped.
                foreach (string siteName in root.GetSubKeyNames())
                {
                    using (RegistryKey siteKey = root.OpenSubKey(siteName))
                    {
                        IProvider provider = LoadProvider(state, siteKey, includeInvalidStores);
                        if (provider != null)
                        {
                            // Only include disabled ones if asked.
                            if (provider.Enabled || (!provider.Enabled && includeDisabledFarms))
                            {
                                providers.Add(provider);
                            }
                        }
                    }
                }
            }
            return providers;
        }

        private static IProvider LoadProvider(IGlobalState state, RegistryKey key, bool evenIfInvalid)
        {
            LiveRegistryKey.Wrap(key);

            // Which backend to use.
            object regValue = key.GetValue("type", null);

            // A non-string "type" value, such as a DWORD, is treated as missing.
            if (regValue == null || (!(regValue is string)))
            {
                return null;
            }

            if (!factories.TryGetValue((string)regValue, out IProviderFactory factory))
            {
                return null;
            }

            IProvider provider = factory.Load(state, key);
            if (provider != null)
            {
                provider.LastRefreshStatus = LastRefreshStatus.NoErrors;
            }

            // Lockdown rules apply only to stores whose ConfiguredByAdministator value is "false",
            // compared without regard to case. Admin-configured stores, or stores where the value
            // is null, are never rejected here.
            if (provider != null && String.Compare(provider.ConfiguredByAdministator, "false", StringComparison.OrdinalIgnoreCase) == 0)
            {
                bool reject = false;
                string protocol = "";

                // Note: get the config URL scheme - even if reg is not enabled
                try
                {
                    if (provider.ConfigURL != null)
                    {
                        // If the URL is malformed, the exception is logged and the protocol stays
                        // "", which counts as non-file and non-https under the rules below.
                        protocol = new Uri(provider.ConfigURL).Scheme.ToLowerInvariant();
                    }
                    else
                    {
                        Tracer.Misc.Error("provider.ConfigURL is null");
                    }
                }
                catch (Exception e)
                {
                    Tracer.Misc.Error(e, "Error - ignore");
                }

                // file: stores are exempt from every AllowAddStore setting.
                if (protocol != "file")
                {
                    switch (Config.AllowAddStore)
                    {
                        /*
                         * 0 – reject all user defined stores
                         * 1 – reject all stores over HTTP.
                         * else - accept all stores
                         */
                        case AllowAddStore.Reject:
                            reject = true;
                            break;
                        case AllowAddStore.RejectHTTP:
                            if (protocol != "https")
                            {
                                reject = true;
                            }
                            break;

                        case AllowAddStore.AcceptAll:
                        default:
                            break;
                    }
                }

                // When evenIfInvalid is true, a rejected store is still returned; only the trace
                // and the null result are skipped.
                if (reject && !evenIfInvalid)
                {
                    Tracer.Misc.Trace("Provider {0} does not satisfy store lockdown rules - ignoring", provider.ID);
                    provider = null;
                }
            }

            return provider;
        }

        /// <summary>
        /// Validate URL entered by user is acceptable. Allow protocols depend on
        /// build config setting.
        /// </summary>
        /// <returns>validation status of the url</returns>
        public static ValidateURLStatus ValidateURLForProvider(string url, out string actualUrlValidated, bool useNetwork)
        {
            // The status starts as ValidURL. A later factory's non-ValidURL result overwrites an
            // earlier one, so the last objection wins.
            ValidateURLStatus lastStatus = ValidateURLStatus.ValidURL;
            string lastActualUrl = url;

            foreach (IProviderFactory factory in factories.Values)
            {
                ValidateURLStatus status = factory.ValidateURLEnteredByUser(url, out actualUrlValidated, useNetwork);
                // The first factory that validates over the network ends the search. Earlier
                // factories are then re-checked in order, and the first one that also validates
                // over the network supplies the URL, while the result stays ValidatedByNetwork.
                if (status == ValidateURLStatus.ValidatedByNetwork)
                {
                    foreach (IProviderFactory factory2 in factories.Values)
                    {
                        // Only factories enumerated before the winning one are re-checked.
                        if (factory2 == factory)
                        {
                            break;
                        }

                        Tracer.Controller.Trace("Check for better provider {0}", factory2);
                        if (factory2.ValidateURLEnteredByUser(url, out string actualUrlValidated2, useNetwork) == ValidateURLStatus.ValidatedByNetwork)
                        {
                            Tracer.Controller.Trace("Found better provider");
                            actualUrlValidated = actualUrlValidated2;
                            break;
                        }
                    }

                    return ValidateURLStatus.ValidatedByNetwork;
                }
                else
                {
                    if (status != ValidateURLStatus.ValidURL)
                    {
                        lastStatus = status;
                        lastActualUrl = actualUrlValidated;
                    }
                }
            }

            // If every factory returned ValidURL, the output is the input URL unchanged.
            actualUrlValidated = lastActualUrl;
            return lastStatus;
        }

        /// <summary>
        /// Create a new provider strongly associated with the backend with the give URL.
        /// </summary>
        /// <param name="friendlyName"></param>
        /// <param name="configURL"></param>
        /// <param name="fromAdmin"></param>
        /// <param name="isCloudAccount"></param>
        /// <param name="isDiscoveredByEmail"></param>
        /// <returns></returns>
        public static IProvider CreateProvider(IGlobalState state, string friendlyName, string configURL, string fromAdmin,
            bool isCloudAccount = false, bool isCustomPortal = false, bool isDiscoveredByEmail = false, string sourceAddress = "",
            string publicGACSEndpoint = "", string privateGACSEndpoint = "", string gacsStoreAdditionAllowedType = "")
        {
            // CreateSubKey creates the Sites key if it is missing, unlike GetProviders, which only
            // opens it.
            using (RegistryKey parentKey = Registry.CurrentUser.CreateSubKey("Software\\Obrotro\\Dazzle\\Sites"))
            {
                return (parentKey == null) ? null : CreateProvider(state, parentKey, friendlyName, configURL, fromAdmin,
                           isCloudAccount, isCustomPortal, isDiscoveredByEmail, sourceAddress,
                           publicGACSEndpoint, privateGACSEndpoint, gacsStoreAdditionAllowedType);
            }
        }

        /// <summary>
        /// Create a new provider strongly associated with the backend with the give URL.
        /// </summary>
        /// <param name="parentKey"></param>
        /// <param name="friendlyName"></param>
        /// <param name="configURL"></param>
        /// <param name="fromAdmin"></param>
        /// <param name="isCloudAccount"></param>
        /// <param name="isDiscoveredByEmail"></param>
        /// <returns></returns>
        public static IProvider CreateProvider(IGlobalState state, RegistryKey parentKey, string friendlyName, string configURL, string fromAdmin,
            bool isCloudAccount = false, bool isCustomPortal = false, bool isDiscoveredByEmail = false, string sourceAddress = "",
            string publicGACSEndpoint = "", string privateGACSEndpoint = "", string gacsStoreAdditionAllowedType = "")
        {
            using (Tracer.Misc.Block("CreateProvider {0}", configURL))
            {
                // The first factory to return a non-null provider wins; null means no factory
                // accepted the URL.
                foreach (IProviderFactory factory in factories.Values)
                {
                    IProvider provider = factory.Create(state, parentKey, friendlyName, configURL, fromAdmin, isCloudAccount, isCustomPortal, isDiscoveredByEmail, sourceAddress,
                                                        publicGACSEndpoint, privateGACSEndpoint, gacsStoreAdditionAllowedType);
                    if (provider != null)
                    {
                        return provider;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Some backends can only handle a limited number of image files,
        /// and may remember the last one used and not regenerate it. To
        /// deal with this, "copy" the image to a temp file when we use one so
        /// that the backend sees a new file each time
        /// </summary>
        public static string CopyToTempImageFile(string imageFile)
        {
            if (File.Exists(imageFile))
            {
                try
                {
                    // A new GUID name makes each copy a distinct file; the extension is kept, so
                    // "icon.png" becomes "<guid>.png" in the temp folder.
                    string tempPath = Path.GetTempPath() + Guid.NewGuid().ToString() + new FileInfo(imageFile).Extension;
                    File.Copy(imageFile, tempPath);
                    imageFile = tempPath;
                }
                catch (Exception e)
                {
                    // On a copy failure, the original path is returned. A missing file is also
                    // returned unchanged.
                    Tracer.Misc.UninterestingError(e, "failed to copy image to temp file");
                }
            }
            return imageFile;
        }

        /// <summary>
        /// Turn a string containing (possibly zero) {0},{1},{2},{3} markers into a shortcut name.
        /// </summary>
        public static string ShortcutName(IResource resource, string fmt)
        {
            // Markers: {0} resource name, {1} store name, {2} first category with '\' turned into
            // '-', {3} last segment of that category. For example, "Office\Tools" gives {2}
            // "Office-Tools" and {3} "Tools". A null or empty format returns just the resource
            // name.
            if (String.IsNullOrEmpty(fmt))
            {
                return resource.FriendlyName;
            }

            String category;
            String categoryTrailer;
            if (resource.PublishedCategories != null && resource.PublishedCategories.Count > 0)
            {
                category = resource.PublishedCategories[0];
                categoryTrailer = category.Substring(category.LastIndexOf('\\') + 1);
                category = category.Replace('\\', '-');
            }
            else
            {
                category = "";
                categoryTrailer = "";
            }

            // string.Format throws FormatException if fmt uses an index above 3 or has unbalanced
            // braces.
            return string.Format(
                fmt,
                resource.FriendlyName,
                resource.Provider.FriendlyName,
                category,
                categoryTrailer);
        }

        public static void GetPrimaryStore(StringBuilder primaryStoreID, int size)
        {
            if (Config.RegisteredWithReceiver)
            {
                try
                {
                    AppReceiver.GetPrimaryStore(primaryStoreID, size);
                }
                catch(Exception ex)
                {
                    Tracer.Misc.Error(ex, "Error in AppReceiverShim SSP GetPrimaryStore");
                }
            }
            else
            {
                Tracer.Misc.Error("SSP not registered with Receiver");
            }
        }
    }

    /// <summary>
    /// Implements IResourceUtilsStub by forwarding to the ResourceUtils static methods.
    /// </summary>
    public class ResourceUtilsStub : IResourceUtilsStub
    {
        public IProvider CreateProvider(IGlobalState state, RegistryKey parentKey, string friendlyName, string configURL, string fromAdmin, bool isCloudAccount = false)
        {
            return ResourceUtils.CreateProvider(state, parentKey, friendlyName, configURL, fromAdmin, isCloudAccount, false, false);
        }
    }
}
