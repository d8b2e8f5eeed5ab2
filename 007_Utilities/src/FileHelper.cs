/*
 * Manages the updater's folders on disk. It finds location folders that hold a Computer.txt, reads
 * the computer id and the assembly XML files from them, and downloads update files, checking each
 * against its expected SHA1 hash. It also copies, deletes and probes folders for the install and
 * rollback steps. Paths come from the Strings folder properties, which end in a backslash, so
 * names are appended to them directly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using VTS.Client.DTOs;
using System.IO;
using System.Net;
using System.Threading;

namespace Utilities
{
    public static class FileHelper
    {
        /// <summary>
        ///     Gets a list of locations and computers on the local computer.
        /// </summary>
        /// <returns>List of Location Id's</returns>
        public static List<string> GetLocationIds()
        {
            if (!Directory.Exists(Strings.UpdaterDirectory))
                return new List<string>();

            // Keeps only subfolders that hold a Computer.txt; for a folder named 42 the checked
            // path is the updater folder followed by 42\Computer.txt.
            var directories =
                Directory.GetDirectories(Strings.UpdaterDirectory)
                    .Where(
                        directory =>
                            File.Exists(string.Format("{0}{1}\\{2}", Strings.UpdaterDirectory, Path.GetFileName(directory),
                                "Computer.txt"))).ToList();

            // Returns just the folder names, which serve as the location ids passed to
            // GetComputerId and GetAssemblies.
            return directories.Select(d => Path.GetFileName(d)).ToList();
        }

        /// <summary>
        ///     Gets the assemblies on the local computer.
        /// </summary>
        /// <param name="locationId">The location folder to search in.</param>
        /// <returns>List of BritetecAssembly Objects</returns>
        public static List<BritetecAssembly> GetAssemblies(string locationId)
        {
            var directory = string.Format("{0}\\{1}", Strings.UpdaterDirectory, locationId);

            if (!Directory.Exists(directory))
                return new List<BritetecAssembly>();

            var assemblies = new List<BritetecAssembly>();
            // Each .xml file in the location folder becomes one BritetecAssembly built from the
            // file's full text; other file types are ignored.
            foreach (var file in Directory.GetFiles(directory, "*.xml"))
            {
                assemblies.Add(new BritetecAssembly(File.ReadAllText(file)));
            }

            return assemblies;
        }

        /// <summary>
        ///     Gets the computer id for the provided location id.
        /// </summary>
        /// <param name="locationId">The location folder to search in.</param>
        /// <returns>String of 36 characters.</returns>
        public static string GetComputerId(string locationId)
        {
            var computerFile = string.Format("{0}{1}\\{2}", Strings.UpdaterDirectory, locationId, "Computer.txt");

            // Trim removes surrounding whitespace and line breaks; a missing file gives an empty
            // string.
            return !File.Exists(computerFile) ? string.Empty : File.ReadAllText(computerFile).Trim();
        }

        /// <summary>
        ///     Downloads the updated files from VTS.
        /// </summary>
        /// <param name="updates">The updates to download.</param>
        public static void DownloadUpdates(IList<SoftwareUpdate> updates)
        {
            // Deleting and recreating the folder means files from an earlier run never remain to
            // be matched by RunUpdates.
            DeleteDownloadsFolder();
            Directory.CreateDirectory(Strings.DownloadFolder);
            using (var client = new WebClient())
            {
                var downloads = updates.Where(update => !string.IsNullOrWhiteSpace(update.DownloadUrl));

                foreach (var softwareUpdate in downloads)
                {
                    // The local name is the text after the last '/' in the URL, so a URL ending in
                    // /Setup.exe is saved as Setup.exe in the download folder, and RunUpdates
                    // later finds the update again by that same name.
                    var fileName = string.Format("{0}{1}", Strings.DownloadFolder,
                        softwareUpdate.DownloadUrl.Split('/').Last());
                    // A last segment such as ..\x is not split on '/' and would resolve outside
                    // the download folder, so it is logged and not downloaded.
                    if (!IsInsideFolder(fileName, Strings.DownloadFolder))
                    {
                        Log.WriteLog(string.Format("File name {0} is outside the download folder...Skipping download.", fileName));
                        continue;
                    }

                    client.DownloadFile(softwareUpdate.DownloadUrl, fileName);

                    // A read failure makes GenerateSha1ForFile return an empty string, which fails
                    // against any non-empty expected hash. The comparison is case-sensitive and
                    // ToHex yields uppercase hex, so SoftwareHash must be uppercase to match.
                    var hash = Cipher.GenerateSha1ForFile(fileName);
                    if (!softwareUpdate.SoftwareHash.Equals(hash))
                    {
                        Log.WriteLog(string.Format("--- INVALID HASH SIGNATURE --- File {0} has invalid hash signature...Deleting file.", fileName));
                        // Only files still in the download folder are run later, so deleting this
                        // file keeps it from being installed.
                        File.Delete(fileName);
                    }

                }
            }
        }

        /// <summary>
        /// Compares full, normalised paths, and the added trailing separator stops a sibling such
        /// as DownloadsOther from passing as inside Downloads. Any path error counts as outside.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            try
            {
                var fullFolder = Path.GetFullPath(folder);
                if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    fullFolder += Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        ///     Deletes the downloads folder.
        /// </summary>
        public static void DeleteDownloadsFolder()
        {
            if (Directory.Exists(Strings.DownloadFolder))
                Directory.Delete(Strings.DownloadFolder, true);
        }

        /// <summary>
        ///     Deletes the backup folder.
        /// </summary>
        public static void DeleteBackupFolder()
        {
            if (Directory.Exists(Strings.BackupDirectory))
                Directory.Delete(Strings.BackupDirectory, true);
        }

        /// <summary>
        ///     Copies a folder and its files to another location.
        /// </summary>
        /// <param name="source">Source Directory</param>
        /// <param name="destination">Destination Directory</param>
        public static void CopyFolder(string source, string destination)
        {
            // A missing source copies nothing and leaves any existing destination untouched.
            if (!Directory.Exists(source))
                return;

            if (Directory.Exists(destination))
            {
                // The destination is removed first so no files outside the source survive, and a
                // 2000 ms pause follows before it is recreated.
                Directory.Delete(destination, true);
                Thread.Sleep(2000);
            }
            

            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, destination + "\\" + new FileInfo(file).Name, true);
            }

            foreach (var subFolder in Directory.GetDirectories(source))
            {
                // The recursive call repeats the delete-and-copy for each subfolder.
                CopyFolder(subFolder, Path.Combine(destination, new DirectoryInfo(subFolder).Name));
            }
        }
        
        /// <summary>
        /// Walks the folder tree depth-first and stops at the first locked file; a missing location
        /// makes GetFiles throw.
        /// </summary>
        public static bool CheckForLockedFiles(string location)
        {
            return Directory.GetFiles(location).Any(IsFileLocked) ||
                Directory.GetDirectories(location).Any(CheckForLockedFiles);
        }

        public static bool IsFileLocked(string file)
        {
            FileStream stream = null;

            try
            {
                var fileInfo = new FileInfo(file);
                // Opening for read and write with no sharing fails if another process holds the
                // file open, and that failure is taken as locked.
                stream = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                // FileNotFoundException derives from IOException, so a file that vanished since it
                // was listed also counts as locked.
                Log.WriteLog(string.Format("Locked file found - {0}", file));
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                Log.WriteLog(string.Format("Locked file found - {0}", file));
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return false;
        }
    }
}
