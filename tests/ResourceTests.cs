/*
 * Checks ResourceUtils helpers against fixed inputs: resource URL matching, Start menu and desktop
 * paths, RID splitting, temp image copies and shortcut names. Resource builds a TestResource named
 * Word, with StartmenuFolder Mine, in a store named Store, so each case varies only the settings
 * and categories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Dazzle.Model;

namespace Dazzle.ResourceProvider.Tests
{
    public class ResourceTests
    {
        private static TestResource Resource(ProviderSettings settings, params string[] categories)
        {
            return new TestResource
            {
                Provider = new TestProvider { Settings = settings, FriendlyName = "Store" },
                PublishedCategories = new List<string>(categories),
                StartmenuFolder = "Mine",
                FriendlyName = "Word",
            };
        }

        [Fact]
        public void IsResourcesURL_MatchesServicePathsCaseSensitively()
        {
            // Accepted paths end in resources/v1, resources/v2 or resourceswithautoprovision/v2,
            // with or without a trailing slash; a capital R or v3 fails.
            Assert.True(ResourceUtils.IsResourcesURL(new Uri("https://h/Store/resources/v2")));
            Assert.True(ResourceUtils.IsResourcesURL(new Uri("https://h/Store/resources/v2/")));
            Assert.True(ResourceUtils.IsResourcesURL(new Uri("https://h/Store/resources/v1")));
            Assert.True(ResourceUtils.IsResourcesURL(new Uri("https://h/Store/resources/v1/")));
            Assert.True(ResourceUtils.IsResourcesURL(new Uri("https://h/Store/resourceswithautoprovision/v2")));
            Assert.True(ResourceUtils.IsResourcesURL(new Uri("https://h/Store/resourceswithautoprovision/v2/")));
            Assert.False(ResourceUtils.IsResourcesURL(new Uri("https://h/Store/Resources/v2")));
            Assert.False(ResourceUtils.IsResourcesURL(new Uri("https://h/Store/resources/v3")));
        }

        [Fact]
        public void RelativePathUnderProgramsMenu_JoinsRootFirstCategoryAndFolder()
        {
            ProviderSettings settings = new ProviderSettings
            {
                StartMenuRootUnderPrograms = "Apps",
                UseCategoryAsStartMenuPath = true,
                EnableStartMenuFolder = true,
            };
            // Only the first category counts: root Apps, category Office\Tools and folder Mine
            // give Apps\Office\Tools\Mine. With no categories, the category segment is skipped.
            Assert.Equal("Apps\\Office\\Tools\\Mine", Resource(settings, "Office\\Tools", "Other").RelativePathUnderProgramsMenu());
            Assert.Equal("Apps\\Mine", Resource(settings).RelativePathUnderProgramsMenu());

            settings.EnableStartMenuFolder = false;
            // With the folder switched off, Mine is dropped.
            Assert.Equal("Apps\\Office", Resource(settings, "Office").RelativePathUnderProgramsMenu());
        }

        [Fact]
        public void RelativePathUnderProgramsMenu_NeverLandsInStartup()
        {
            ProviderSettings settings = new ProviderSettings { UseCategoryAsStartMenuPath = true };
            // A leading startup segment is dropped whatever its case, which leaves Office.
            Assert.Equal("Office", Resource(settings, "startup\\Office").RelativePathUnderProgramsMenu());

            settings.StartMenuRootUnderPrograms = "Startup";
            // Root Startup with no category and no folder gives the empty string, not Startup.
            Assert.Equal("", Resource(settings).RelativePathUnderProgramsMenu());
        }

        [Fact]
        public void RelativePathUnderDesktop_FollowsStartMenuCategoryUnlessPathsDiffer()
        {
            ProviderSettings settings = new ProviderSettings
            {
                DesktopRoot = "Desk",
                UseCategoryAsStartMenuPath = true,
                EnableStartMenuFolder = true,
            };
            // Without UseDifferentPathsforStartmenuAndDesktop, the desktop uses the category
            // whenever the Start menu does.
            Assert.Equal("Desk\\Office", Resource(settings, "Office").RelativePathUnderDesktop());

            settings.UseDifferentPathsforStartmenuAndDesktop = true;
            // Once the paths differ, only UseCategoryAsDesktopPath counts, and it is false here.
            Assert.Equal("Desk", Resource(settings, "Office").RelativePathUnderDesktop());

            settings.UseCategoryAsStartMenuPath = false;
            settings.UseCategoryAsDesktopPath = true;
            Assert.Equal("Desk\\Office", Resource(settings, "Office").RelativePathUnderDesktop());
        }

        [Fact]
        public void RelativePathUnderDesktop_RemovesSpecialCharacters()
        {
            ProviderSettings settings = new ProviderSettings { DesktopRoot = "De|sk", UseCategoryAsStartMenuPath = true };
            Assert.Equal("Desk\\Tools new", Resource(settings, "Tools:\t <new>?\"/*").RelativePathUnderDesktop());
        }

        [Fact]
        public void RIDs_SplitAtFirstMarkerAndJoin()
        {
            // RIDs split at the first @@ only, so a within-provider ID may itself hold @@. With no
            // marker, the whole RID is the within-provider ID, while ProviderIdFromRID throws.
            Assert.Equal("p1", ResourceUtils.ProviderIdFromRID("p1@@a@@b"));
            Assert.Equal("a@@b", ResourceUtils.IdWithinProviderFromRID("p1@@a@@b"));
            Assert.Equal("plain", ResourceUtils.IdWithinProviderFromRID("plain"));
            Assert.Equal("p1@@a@@b", ResourceUtils.RIDFromParts("p1", "a@@b"));
            Assert.Throws<ArgumentOutOfRangeException>(() => ResourceUtils.ProviderIdFromRID("plain"));
        }

        [Fact]
        public void CopyToTempImageFile_CopiesToNewFileWithSameExtension()
        {
            string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
            string copy = ResourceUtils.CopyToTempImageFile(image);
            try
            {
                Assert.NotEqual(image, copy);
                Assert.Equal(".png", Path.GetExtension(copy));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(copy));
            }
            finally
            {
                File.Delete(image);
                File.Delete(copy);
            }

            // Once the source file is gone, the given path comes back unchanged and no copy is
            // made.
            Assert.Equal(image, ResourceUtils.CopyToTempImageFile(image));
        }

        [Fact]
        public void ShortcutName_FillsMarkers()
        {
            ProviderSettings settings = new ProviderSettings();
            // {0} is the resource name, {1} the store name, {2} the first category with '\' turned
            // into '-', and {3} its last segment.
            Assert.Equal("Word (Store) Office-Tools Tools", ResourceUtils.ShortcutName(Resource(settings, "Office\\Tools"), "{0} ({1}) {2} {3}"));
            // Without categories, {2} and {3} are empty; an empty format gives just the resource
            // name.
            Assert.Equal("Word-", ResourceUtils.ShortcutName(Resource(settings), "{0}-{2}{3}"));
            Assert.Equal("Word", ResourceUtils.ShortcutName(Resource(settings, "Office"), ""));
        }
    }
}
