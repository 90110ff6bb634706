/*
 * Runs the store library the way a caller would: registers ExampleFactory under its type, has
 * ResourceUtils create a store for the URL in args[0], lists the loaded stores, then prints the
 * Start menu path, desktop path and shortcut name worked out for one resource. Last, it blocks on
 * a dispatcher frame until a launch watchdog clears IsLaunching. ExampleFactory writes each store
 * as registry values under a subkey named after it and reads them back through Load.
 * ExampleResource raises PropertyChanged on every IsLaunching set, and that event is what ends the
 * frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Threading;
using Microsoft.Win32;
using Dazzle.Model;
using Dazzle.ResourceProvider;

namespace Dazzle.Example
{
    /// <summary>
    /// Plays the caller's part: registers a factory, creates a store for the URL given, lists the
    /// stores, shows where a resource's shortcuts go and lets a launch watchdog fire.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Tracer writes through Trace.WriteLine, so without this listener none of its lines
            // reach the console.
            Trace.Listeners.Add(new ConsoleTraceListener());
            IGlobalState state = new ExampleState();
            // CreateProvider chooses among the registered factories, so the registration has to
            // come before it.
            ResourceUtils.RegisterProviderFactory(ExampleFactory.Type, new ExampleFactory());

            // args[0] must be given; it is the store URL. Passing "false" as fromAdmin marks a
            // user-added store, which is the kind the store tests show Config.AllowAddStore
            // filtering. The result is null when no factory creates, but ExampleFactory always
            // creates.
            IProvider store = ResourceUtils.CreateProvider(state, "Example Store", args[0], "false");
            // Passing true keeps disabled stores as well; ExampleFactory.Load marks every store
            // enabled anyway.
            foreach (IProvider provider in ResourceUtils.GetProviders(state, true))
            {
                Console.WriteLine("Store: {0} at {1}", provider.FriendlyName, provider.ConfigURL);
            }

            ExampleResource resource = new ExampleResource(store, "Word", "Office\\Tools");
            // By the rules the resource tests check, root Stores plus first category Office\Tools
            // gives Stores\Office\Tools here. The desktop gives Apps\Office\Tools, since it
            // follows the Start menu category while the paths are not set to differ. The shortcut
            // comes out as "Word (Example Store)".
            Console.WriteLine("Start menu: {0}", resource.RelativePathUnderProgramsMenu());
            Console.WriteLine("Desktop: {0}", resource.RelativePathUnderDesktop());
            Console.WriteLine("Shortcut: {0}", ResourceUtils.ShortcutName(resource, "{0} ({1})"));

            DispatcherFrame frame = new DispatcherFrame();
            // The watchdog guards a launch already in progress, so the flag is raised before it
            // starts.
            resource.IsLaunching = true;
            // Each IsLaunching change copies the flag into frame.Continue, so PushFrame returns
            // once the flag goes false.
            resource.PropertyChanged += (sender, e) => frame.Continue = resource.IsLaunching;
            resource.StartLaunchWatchdog(Dispatcher.CurrentDispatcher, TimeSpan.FromSeconds(1));
            // Pumps this thread's dispatcher, where the watchdog's timed work runs; it blocks
            // until the watchdog fails the launch after one second.
            Dispatcher.PushFrame(frame);
            // The launch tests expect this text to contain PRELAUNCH_ERR-20010 after a timeout.
            Console.WriteLine("Launch: {0}", resource.ErrorDetails);
        }
    }

    /// <summary>
    /// IGlobalState has no members; this empty class only supplies an instance for the factory
    /// calls.
    /// </summary>
    internal sealed class ExampleState : IGlobalState
    {
    }

    internal sealed class ExampleProvider : IProvider
    {
        /// <summary>
        /// EnableStartMenuFolder stays false, so the resource's folder never adds a path segment.
        /// </summary>
        public ProviderSettings Settings { get; } = new ProviderSettings { StartMenuRootUnderPrograms = "Stores", UseCategoryAsStartMenuPath = true, DesktopRoot = "Apps" };
        public string FriendlyName { get; set; }
        public bool Enabled { get; set; }
        public LastRefreshStatus LastRefreshStatus { get; set; }
        public string ConfiguredByAdministator { get; set; }
        public string ConfigURL { get; set; }
        public string ID { get; set; }
    }

    internal sealed class ExampleResource : IResource
    {
        private bool isLaunching;

        public ExampleResource(IProvider provider, string friendlyName, string category)
        {
            Provider = provider;
            FriendlyName = friendlyName;
            PublishedCategories = new List<string> { category };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IProvider Provider { get; }
        public IList<string> PublishedCategories { get; }
        /// <summary>
        /// Never assigned, so it is always null.
        /// </summary>
        public string StartmenuFolder { get; }
        public string FriendlyName { get; }
        public string ErrorDetails { get; set; }

        public bool IsLaunching
        {
            get { return isLaunching; }
            set
            {
                isLaunching = value;
                // Raised on every set, even when the value does not change; Main's frame and the
                // watchdog both depend on this event.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLaunching"));
            }
        }
    }

    /// <summary>
    /// Keeps each store as the values type, name, url and admin under a subkey named after it.
    /// </summary>
    internal sealed class ExampleFactory : IProviderFactory
    {
        /// <summary>
        /// Stored as the store's type value; on later loads that value selects this factory, and
        /// the store tests show stores of unregistered types being skipped.
        /// </summary>
        public const string Type = "example";

        public IProvider Load(IGlobalState state, RegistryKey key)
        {
            // ID is the full registry key name, hive included; Enabled is always true and no
            // enabled value is read.
            return new ExampleProvider
            {
                ID = key.Name,
                FriendlyName = (string)key.GetValue("name"),
                ConfigURL = (string)key.GetValue("url"),
                ConfiguredByAdministator = (string)key.GetValue("admin"),
                Enabled = true,
            };
        }

        /// <summary>
        /// Accepts every URL unchanged and does no network check.
        /// </summary>
        public ValidateURLStatus ValidateURLEnteredByUser(string url, out string actualUrlValidated, bool useNetwork)
        {
            actualUrlValidated = url;
            return ValidateURLStatus.ValidURL;
        }

        public IProvider Create(IGlobalState state, RegistryKey parentKey, string friendlyName, string configURL, string fromAdmin,
            bool isCloudAccount, bool isCustomPortal, bool isDiscoveredByEmail, string sourceAddress,
            string publicGACSEndpoint, string privateGACSEndpoint, string gacsStoreAdditionAllowedType)
        {
            // CreateSubKey opens an existing subkey of the same name, so creating a second store
            // under the same name overwrites the first one's values. The key is closed after Load,
            // which copies out only strings.
            using (RegistryKey key = parentKey.CreateSubKey(friendlyName))
            {
                key.SetValue("type", Type);
                key.SetValue("name", friendlyName);
                key.SetValue("url", configURL);
                key.SetValue("admin", fromAdmin);
                // Reads back what was just written, so a newly created store matches one loaded
                // later.
                return Load(state, key);
            }
        }
    }
}
