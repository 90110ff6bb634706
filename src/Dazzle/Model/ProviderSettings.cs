using System;
using System.Linq;

namespace Dazzle.Model
{
    /// <summary>
    /// Where a store's shortcuts go in the Start menu and on the desktop.
    /// </summary>
    public class ProviderSettings
    {
        // Characters that a Windows folder name may not hold; control characters are dropped too.
        private const string InvalidFolderCharacters = "<>:\"/|?*";

        public string StartMenuRootUnderPrograms { get; set; }
        public bool UseCategoryAsStartMenuPath { get; set; }
        public bool EnableStartMenuFolder { get; set; }
        public string DesktopRoot { get; set; }
        public bool UseDifferentPathsforStartmenuAndDesktop { get; set; }
        public bool UseCategoryAsDesktopPath { get; set; }

        /// <summary>
        /// A path under Programs whose first segment is Startup loses that segment, so no
        /// shortcut lands in the Startup folder and runs at logon. Other paths come back unchanged.
        /// </summary>
        public static string EnsureDirectoryIsNotUnderStartup(string folder)
        {
            string[] segments = folder.Split(new char[] { '\\' }, 2);
            if (String.Equals(segments[0], "Startup", StringComparison.OrdinalIgnoreCase))
            {
                return segments.Length > 1 ? segments[1] : "";
            }
            return folder;
        }

        /// <summary>
        /// Drops the characters that a Windows folder name may not hold, keeping the '\' separators.
        /// </summary>
        public static string RemoveSpecialCharacters(string folder)
        {
            return new string(folder.Where(c => !Char.IsControl(c) && InvalidFolderCharacters.IndexOf(c) < 0).ToArray());
        }
    }
}
