/*
 * Test doubles for the store library. TestProvider and TestResource are plain settable objects,
 * and TestResource also records which thread last set IsLaunching. TestFactory has three instances
 * that register themselves under their own types as the class initializes. Each test sets their
 * validation answers and whether Create builds a store, and ResetAll puts these back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using Dazzle.Model;

// Registered factories, the registry and Config are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dazzle.ResourceProvider.Tests
{
    internal sealed class TestGlobalState : IGlobalState
    {
    }

    internal sealed class TestProvider : IProvider
    {
        /// <summary>
        /// Defaults to an empty settings object, so a resource built without settings still has
        /// one.
        /// </summary>
        public ProviderSettings Settings { get; set; } = new ProviderSettings();
        public string FriendlyName { get; set; }
        public bool Enabled { get; set; } = true;
        public LastRefreshStatus LastRefreshStatus { get; set; }
        public string ConfiguredByAdministator { get; set; }
        public string ConfigURL { get; set; }
        public string ID { get; set; }
    }

    internal sealed class TestResource : IResource
    {
        private bool isLaunching;

        public event PropertyChangedEventHandler PropertyChanged;

        public IProvider Provider { get; set; } = new TestProvider();
        public IList<string> PublishedCategories { get; set; } = new List<string>();
        public string StartmenuFolder { get; set; }
        public string FriendlyName { get; set; }
        public string ErrorDetails { get; set; }
        /// <summary>
        /// Managed thread id of the last IsLaunching set, read by the launch tests.
        /// </summary>
        public int LastSetOnThread { get; private set; }

        public bool IsLaunching
        {
            get { return isLaunching; }
            set
            {
                isLaunching = value;
                LastSetOnThread = Thread.CurrentThread.ManagedThreadId;
                // Raised on every set, even when the value is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLaunching"));
            }
        }
    }

    /// <summary>
    /// A factory whose answers each test sets; stores are kept as the values name, url, admin
    /// and enabled beside type.
    /// </summary>
    internal sealed class TestFactory : IProviderFactory
    {
        /// <summary>
        /// These run on the first use of TestFactory and register First, Second and Third in that
        /// order; the store tests expect First to be asked before Second and Second before Third.
        /// </summary>
        public static readonly TestFactory First = new TestFactory("test-first");
        public static readonly TestFactory Second = new TestFactory("test-second");
        public static readonly TestFactory Third = new TestFactory("test-third");

        public readonly string Type;
        public ValidateURLStatus Status;
        public string ValidatedUrl;
        public int ValidateCalls;
        public bool Creates;

        private TestFactory(string type)
        {
            Type = type;
            // Registering from the constructor means initializing the static fields registers all
            // three factories.
            ResourceUtils.RegisterProviderFactory(type, this);
        }

        public static void ResetAll()
        {
            foreach (TestFactory factory in new[] { First, Second, Third })
            {
                factory.Status = ValidateURLStatus.ValidURL;
                factory.ValidatedUrl = null;
                factory.ValidateCalls = 0;
                factory.Creates = false;
            }
        }

        public IProvider Load(IGlobalState state, RegistryKey key)
        {
            return new TestProvider
            {
                ID = key.Name.Substring(key.Name.LastIndexOf('\\') + 1),
                FriendlyName = (string)key.GetValue("name"),
                ConfigURL = (string)key.GetValue("url"),
                ConfiguredByAdministator = (string)key.GetValue("admin"),
                Enabled = (string)key.GetValue("enabled") != "false",
            };
        }

        public ValidateURLStatus ValidateURLEnteredByUser(string url, out string actualUrlValidated, bool useNetwork)
        {
            // Counted so a test can tell whether this factory was consulted at all.
            ValidateCalls++;
            actualUrlValidated = ValidatedUrl;
            return Status;
        }

        public IProvider Create(IGlobalState state, RegistryKey parentKey, string friendlyName, string configURL, string fromAdmin,
            bool isCloudAccount, bool isCustomPortal, bool isDiscoveredByEmail, string sourceAddress,
            string publicGACSEndpoint, string privateGACSEndpoint, string gacsStoreAdditionAllowedType)
        {
            // Declines without touching the registry, so the caller can try the next factory.
            if (!Creates)
            {
                return null;
            }
            using (RegistryKey key = parentKey.CreateSubKey(friendlyName))
            {
                key.SetValue("type", Type);
                key.SetValue("name", friendlyName);
                key.SetValue("url", configURL);
                key.SetValue("admin", fromAdmin);
                // Reads back the values just written, and the ID comes from the subkey name.
                return Load(state, key);
            }
        }
    }
}
