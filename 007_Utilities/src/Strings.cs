/*
 * Holds fixed names and the updater's folder paths. Each path property is rebuilt on every read
 * under the common application data folder and ends in a backslash, so callers append names
 * directly.
 */
using System;

namespace Utilities
{
    public static class Strings
    {
        public const Char TAB = '\t';
        public const string SettingsFile = "Settings.xml";
        public const string EnableAutoUpdate = "AutoUpdate";
        public const string WakeupTime = "WakeupTime";
        public const string DisableNotifications = "DisableNotifications";
        public const string Title = "MivoNo Updater2";
        public const string LocationId = "LocationId";

        public static string LogPath
        {
            get
            {
                // The log folder lies outside the updater folder, so deleting the download or
                // backup folders never touches logs.
                return string.Format("{0}\\GalriNex\\Log\\Updater\\",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            }
        }

        public static string UpdaterDirectory
        {
            get
            {
                return string.Format("{0}\\GalriNex\\Updater\\",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            }
        }

        /// <summary>
        /// Backup and Downloads sit inside the updater folder, so GetLocationIds sees them too but
        /// lists them only if they hold a Computer.txt.
        /// </summary>
        public static string BackupDirectory
        {
            get
            {
                return string.Format("{0}\\GalriNex\\Updater\\Backup\\",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            }
        }

        public static string DownloadFolder
        {
            get
            {
                return string.Format("{0}\\GalriNex\\Updater\\Downloads\\",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            }
        }
    }
}
