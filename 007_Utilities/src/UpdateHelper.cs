/*
 * Drives an update run in two steps that callers take in order. CheckForUpdates asks VtsService
 * for the computer, its updates and an assembly report, and returns a list only when there is
 * something to install. RunUpdates downloads that list and stops the matching processes. It then
 * backs up each target and runs its downloaded installer, restoring the backup on a non-zero exit
 * code, and finally deletes the download and backup folders. Progress is reported through
 * MessageBus messages and the log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Messaging;
using VTS.Client.DTOs;
using Process = System.Diagnostics.Process;

namespace Utilities
{
    public static class UpdateHelper
    {

        /// <summary>
        ///     Checks to see if there are updates available.
        /// </summary>
        /// <param name="locationId">The location id to get updates on.</param>
        /// <param name="currentAssemblies">Current assemblies on the local computer.</param>
        /// <returns>Null if no updates connection to VTS is unavailable.</returns>
        public static IList<SoftwareUpdate> CheckForUpdates(string locationId, List<BritetecAssembly> currentAssemblies)
        {
            //GET COMPUTER
            var computerId = FileHelper.GetComputerId(locationId);
            var computer = VtsService.GetComputer(computerId);

            // A frozen computer stops here with a message, before any transaction log or report is
            // requested.
            if (ComputerHelper.IsFrozen(computer))
            {
                MessageBus.Send(new ShowMessage {Message = string.Format("Computer {0} is frozen.", computerId)});
                Log.WriteLog(string.Format("Computer {0} is frozen", computerId));
                return null;
            }

            // A null computer passes the frozen check and gets here, where reading ComputerId
            // throws and the catch returns null.
            try
            {
                var transactionLog = VtsService.GetTransactionLog(computer.ComputerId);
                var updates = SoftwareUpdate.CheckForUpdates(computer, currentAssemblies);
                // Assemblies are reported even when updates were found, and a null result discards
                // those updates.
                var result = VtsService.ReportAssemblies(transactionLog, computer.LocationId, currentAssemblies);
                if(result == null)
                    return null;

                // A quarantined result suppresses the updates, even a non-empty list.
                if (result.IsQuarantined)
                {
                    MessageBus.Send(new ErrorMessage {Error = string.Format("Computer {0} is in Group 10", computerId)});
                    return null;
                }

                // Null is returned both for errors and when no updates exist, so callers cannot
                // tell these cases apart by the value.
                if (updates != null && updates.Count != 0)
                    return updates;


                MessageBus.Send(new BalloonMessage {Message = "No Updates Found"});
                return null;
            }
            catch (System.Exception e)
            {
                Log.Instance.WriteLog(e, Verbosity.Error);
                return null;
            }
        }

        /// <summary>
        ///     Downloads and runs update files.
        /// </summary>
        /// <param name="updates">List of Software Updates.</param>
        public static void RunUpdates(IList<SoftwareUpdate> updates)
        {
            // Downloads come first, so the framework check below only decides whether they are run
            // or deleted.
            FileHelper.DownloadUpdates(updates);
            Log.WriteLog("Updates downloaded.");
            MessageBus.Send(new BalloonMessage {Message = "Beginning update process."});
            var version = Prerequisites.GetFrameworkVersion();

            // Only NotFourFive blocks the run; Unknown, from a missing registry key, lets it
            // continue.
            if (version == FrameworkVersion.NotFourFive)
            {
                Log.WriteLog(string.Format("Unable to update, unsupported .NET Framework version: {0}", version));
                MessageBus.Send(new BalloonMessage {Message = "Unable to update."});
                FileHelper.DeleteDownloadsFolder();
                return;
            }

            //Stop source application.
            foreach (var update in updates)
            {
                // Only the first process with the software's name is killed and awaited; any
                // others keep running.
                var process = Process.GetProcessesByName(update.Software).FirstOrDefault();
                if (process == null)
                    continue;

                Log.WriteLog(string.Format("Stopping running process - {0}", update.Software));
                process.Kill();
                process.WaitForExit();
            }

            var updaterProcess = Process.GetProcessesByName("MivoNoUpdater2").FirstOrDefault();
            if (updaterProcess != null)
            {
                updaterProcess.Kill();
                updaterProcess.WaitForExit();
            }

            //Run Updates.
            var files = Directory.GetFiles(Strings.DownloadFolder);
            for (var i = 0; i < files.Length; i++)
            {
                var file = files[i];
                // Files are matched to updates by the same last-URL-segment name that
                // DownloadUpdates used, and files deleted for a bad hash are no longer present, so
                // their updates never run.
                var update = updates.FirstOrDefault(u => u.DownloadUrl.Split('/').Last().Equals(Path.GetFileName(file)));
                if (update == null)
                {
                    Log.WriteLog(string.Format("Unable to match update with file {0}", file));
                    continue;
                }

                // Software whose name contains eiserver is skipped if any file under its install
                // location is locked.
                if (update.Software.ToLower().Contains("eiserver"))
                {
                    if (FileHelper.CheckForLockedFiles(update.AssemblyToUpdate.Location))
                    {
                        MessageBus.Send(new BalloonMessage {Message = string.Format("Unable to update {0}", update.Software)});
                        Thread.Sleep(2000);
                        Log.WriteLog(string.Format("Unable to update {0} - Locked file found.", update.Software));
                        continue;
                        
                    }
                }

                // Names containing updater are never run here, though they were downloaded and
                // their processes stopped.
                if (update.Software.ToLower().Contains("updater"))
                    continue;

                MessageBus.Send(new BalloonMessage {Message = string.Format("Updating {0}", update.Software)});

                //Copy existing applicaton to backup folder.
                FileHelper.CopyFolder(update.AssemblyToUpdate.Location, Strings.BackupDirectory+update.Software);

                // Each installer runs to completion before the next file; exit code 0 counts as
                // success, and any other code restores the backup taken just above.
                var process = Process.Start(file);
                process.WaitForExit();
                
                if(process.ExitCode == 0)
                    continue;

                Log.WriteLog(string.Format("Process {0} did not finish correctly. Rolling back update {1}.", file, update.Software));
                // CopyFolder deletes the install location first, then copies the backup over it.
                FileHelper.CopyFolder(Strings.BackupDirectory + update.Software, update.AssemblyToUpdate.Location);
            }

            Log.WriteLog("Deleting downloaded files.");
            // Both folders are removed after the loop, including the backups of updates that were
            // rolled back.
            FileHelper.DeleteDownloadsFolder();
            Log.WriteLog("Deleting backup folders.");
            FileHelper.DeleteBackupFolder();
            MessageBus.Send(new BalloonMessage { Message = "Update complete." });
            Log.WriteLog("Update process completed.");
        }
    }
}
