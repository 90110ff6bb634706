/*
 * Exercises store loading, URL validation and store creation against real HKCU registry keys and
 * the three TestFactory instances. The constructor and Dispose both delete the test root, put
 * Config back to its defaults and reset the factories, so every test starts from an empty registry
 * whatever an earlier run left behind. AddSite writes a store the way TestFactory.Create does,
 * plus an enabled value, and LoadedIds reduces GetProviders' result to sorted subkey names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using Dazzle.Model;

namespace Dazzle.ResourceProvider.Tests
{
    /// <summary>
    /// Stores kept under HKCU\Software\Obrotro; each test starts and ends with that key removed.
    /// </summary>
    public sealed class StoreTests : IDisposable
    {
        private const string SitesPath = "Software\\Obrotro\\Dazzle\\Sites";
        private readonly IGlobalState state = new TestGlobalState();

        public StoreTests()
        {
            // Clears whatever an aborted earlier run left; with false, DeleteSubKeyTree does not
            // throw when the key is absent.
            Dispose();
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Obrotro", false);
            Config.AllowAddStore = AllowAddStore.AcceptAll;
            Config.RegisteredWithReceiver = false;
            Config.PrimaryStoreConfigRegistryKey = null;
            // This is also each test's first use of TestFactory, which runs its static fields and
            // so registers all three factories before any store is loaded.
            TestFactory.ResetAll();
        }

        private static void AddSite(string name, object type, string url, string admin = "false", string enabled = "true")
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SitesPath + "\\" + name))
            {
                if (type != null)
                {
                    // type is an object so a test can write a non-string value; an int becomes a
                    // DWORD.
                    key.SetValue("type", type);
                }
                key.SetValue("url", url);
                key.SetValue("admin", admin);
                key.SetValue("enabled", enabled);
            }
        }

        private IEnumerable<string> LoadedIds(bool includeDisabledFarms, bool includeInvalidStores)
        {
            // Sorted so the comparison does not depend on registry enumeration order.
            return ResourceUtils.GetProviders(state, includeDisabledFarms, includeInvalidStores).Select(p => p.ID).OrderBy(id => id);
        }

        [Fact]
        public void GetProviders_LoadsStoresOfRegisteredTypes_DisabledOnlyWhenAsked()
        {
            // With no Sites key at all, the result is empty rather than an error.
            Assert.Empty(ResourceUtils.GetProviders(state, true, true));

            AddSite("enabled", TestFactory.First.Type, "https://a/store");
            AddSite("disabled", TestFactory.Second.Type, "https://b/store", enabled: "false");
            // A type with no registered factory, a missing type value and a DWORD type are all
            // left out of the results below.
            AddSite("unknown", "no-such-type", "https://c/store");
            AddSite("missing", null, "https://d/store");
            AddSite("dword", 1, "https://e/store");

            Assert.Equal(new[] { "enabled" }, LoadedIds(false, false));
            // The disabled store appears only when includeDisabledFarms is true.
            Assert.Equal(new[] { "disabled", "enabled" }, LoadedIds(true, false));
        }

        [Fact]
        public void GetProviders_AppliesLockdownToUserStoresOnly()
        {
            AddSite("http", TestFactory.First.Type, "http://a/store");
            AddSite("https", TestFactory.First.Type, "https://a/store");
            AddSite("file", TestFactory.First.Type, "file:///c:/stores/a.xml");
            AddSite("malformed", TestFactory.First.Type, "not a url");
            AddSite("admin", TestFactory.First.Type, "http://b/store", admin: "true");

            Config.AllowAddStore = AllowAddStore.RejectHTTP;
            // RejectHTTP drops the user stores at http and at a malformed URL but keeps https and
            // file; the admin store stays even though it uses http.
            Assert.Equal(new[] { "admin", "file", "https" }, LoadedIds(true, false));

            Config.AllowAddStore = AllowAddStore.Reject;
            // Reject also drops https, leaving file and admin; includeInvalidStores brings every
            // store back.
            Assert.Equal(new[] { "admin", "file" }, LoadedIds(true, false));
            Assert.Equal(new[] { "admin", "file", "http", "https", "malformed" }, LoadedIds(true, true));
        }

        [Fact]
        public void GetProviders_SetsPrimaryStoreKeyOnlyWhenRegisteredWithReceiver()
        {
            using (RegistryKey receiver = Registry.CurrentUser.CreateSubKey("Software\\Obrotro\\Receiver\\SR"))
            {
                receiver.SetValue("PrimaryStore", "Store1");
            }

            ResourceUtils.GetProviders(state, false);
            Assert.Null(Config.PrimaryStoreConfigRegistryKey);

            Config.RegisteredWithReceiver = true;
            ResourceUtils.GetProviders(state, false);
            // PrimaryStore "Store1" becomes SR\Store\Store1\Properties under the same root.
            Assert.Equal("Software\\Obrotro\\Receiver\\SR\\Store\\Store1\\Properties", Config.PrimaryStoreConfigRegistryKey);
        }

        [Fact]
        public void ValidateURLForProvider_LastObjectionWins()
        {
            // Factories that answer ValidURL leave the entered URL as the output, even though
            // their own output is null.
            Assert.Equal(ValidateURLStatus.ValidURL, ResourceUtils.ValidateURLForProvider("https://a", out string unchanged, false));
            Assert.Equal("https://a", unchanged);

            TestFactory.First.Status = ValidateURLStatus.InvalidURL;
            TestFactory.First.ValidatedUrl = "first";
            TestFactory.Third.Status = ValidateURLStatus.InvalidURL;
            TestFactory.Third.ValidatedUrl = "third";

            Assert.Equal(ValidateURLStatus.InvalidURL, ResourceUtils.ValidateURLForProvider("https://a", out string actual, false));
            // First and Third both object, and Third is consulted later, so its status and URL are
            // the ones returned.
            Assert.Equal("third", actual);
        }

        [Fact]
        public void ValidateURLForProvider_ValidatedByNetworkEndsTheSearch()
        {
            TestFactory.First.Status = ValidateURLStatus.InvalidURL;
            TestFactory.Second.Status = ValidateURLStatus.ValidatedByNetwork;
            TestFactory.Second.ValidatedUrl = "https://a/resources/v2";
            TestFactory.Third.Status = ValidateURLStatus.InvalidURL;

            Assert.Equal(ValidateURLStatus.ValidatedByNetwork, ResourceUtils.ValidateURLForProvider("a", out string actual, true));
            Assert.Equal("https://a/resources/v2", actual);
            // Second's ValidatedByNetwork ends the search, so Third is never called.
            Assert.Equal(0, TestFactory.Third.ValidateCalls);
        }

        [Fact]
        public void CreateProvider_MakesSitesKeyAndTakesFirstFactoryThatCreates()
        {
            // No factory creates, so the result is null, yet the Sites key now exists, empty.
            Assert.Null(ResourceUtils.CreateProvider(state, "Nobody", "https://a/store", "false"));
            using (RegistryKey sites = Registry.CurrentUser.OpenSubKey(SitesPath))
            {
                Assert.Empty(sites.GetSubKeyNames());
            }

            TestFactory.Second.Creates = true;
            TestFactory.Third.Creates = true;
            IProvider provider = ResourceUtils.CreateProvider(state, "Mine", "https://a/store", "false");

            Assert.Equal("Mine", provider.FriendlyName);
            using (RegistryKey site = Registry.CurrentUser.OpenSubKey(SitesPath + "\\Mine"))
            {
                // Second and Third would both create; Second is asked first, so its type is the
                // one written.
                Assert.Equal(TestFactory.Second.Type, site.GetValue("type"));
            }
        }

        [Fact]
        public void ResourceUtilsStub_CreatesUnderTheGivenKey()
        {
            TestFactory.Third.Creates = true;
            IResourceUtilsStub stub = new ResourceUtilsStub();
            using (RegistryKey parent = Registry.CurrentUser.CreateSubKey("Software\\Obrotro\\Other"))
            {
                // The stub creates under the given parent key instead of Sites and passes the URL
                // through to the store.
                IProvider provider = stub.CreateProvider(state, parent, "Mine", "https://a/store", "true");

                Assert.Equal("https://a/store", provider.ConfigURL);
                Assert.Equal(TestFactory.Third.Type, parent.OpenSubKey("Mine").GetValue("type"));
            }
        }
    }
}
