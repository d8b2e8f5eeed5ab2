/*
 * Pairs each locally installed assembly with the service's record for the same software name and
 * keeps the pairs whose versions differ. CheckForUpdates first requires a transaction log from
 * VtsService. For a frozen computer it builds entries whose next version equals the current one,
 * so nothing needs updating; otherwise it asks the service for the computer's software and passes
 * that to GetUpdateList. Callers get null on failure, an empty list when there is nothing to
 * compare, and otherwise the updates found.
 */
using System.Collections.Generic;
using System.Linq;
using VTS.Client.DTOs;

namespace Utilities
{
    public class SoftwareUpdate
    {
        public BritetecAssembly AssemblyToUpdate { get; set; }
        public string Software { get; set; }
        public string CurrentVersion { get; set; }
        public string NextVersion { get; set; }

        public bool NeedsUpdate
        {
            // The comparison ignores case, so 1.2A and 1.2a count as the same version.
            get { return !NextVersion.ToUpper().Equals(CurrentVersion.ToUpper()); }
        }

        public string SoftwareHash { get; set; }
        public string DownloadUrl { get; set; }

        public SoftwareUpdate()
        {
            
        }

        public SoftwareUpdate(BritetecAssembly assembly, SoftwareResponse softwareResponse)
        {
            AssemblyToUpdate = assembly;
            Software = assembly.Name;
            // The response's CurrentVersion is the version on offer, so it becomes NextVersion
            // here.
            NextVersion = softwareResponse.CurrentVersion;
            SoftwareHash = softwareResponse.SoftwareHash;
            DownloadUrl = softwareResponse.DownloadUrl;
            CurrentVersion = assembly.CurrentVersion;
        }


        /// <summary>
        ///     Create a list of SoftwareUpdate items from provided parameters.
        /// </summary>
        /// <param name="assemblies">List of current assemblies.</param>
        /// <param name="softwareResponses">List of available software.</param>
        /// <returns>List literal of updates.</returns>
        public static List<SoftwareUpdate> GetUpdateList(IList<BritetecAssembly> assemblies,
            IList<SoftwareResponse> softwareResponses)
        {
            var updates = new List<SoftwareUpdate>();

            if (assemblies == null || assemblies.Count == 0)
            {
                // No local assemblies returns null, not an empty list, unlike the case of no
                // responses below.
                return null;
            }

            var missing = softwareResponses == null || softwareResponses.Count == 0;
            if (missing)
                return new List<SoftwareUpdate>();
            {
                var assemblyName = "";
                try
                {
                    foreach (var assembly in assemblies)
                    {
                        // Names are matched without regard to case and the first matching response
                        // is used; assemblies with no match are left out.
                        var response = softwareResponses.FirstOrDefault(r =>
                            r.SoftwareName.ToUpper().Equals(assembly.Name.ToUpper()));
                        if (response == null)
                            continue;
                        // Set only after a match, so an error message names the last assembly that
                        // found a response.
                        assemblyName = assembly.Name;
                        var update = new SoftwareUpdate(assembly, response);
                        // Only version mismatches, compared without regard to case, are added;
                        // equal versions produce no entry.
                        if (!update.CurrentVersion.ToLower().Equals(update.NextVersion.ToLower().ToLower()))
                            updates.Add(update);
                    }
                }
                catch (System.Exception ex)
                {
                    Log.WriteLog("Update List Error on " + assemblyName + ": " + ex.Message);
                    // Any failure discards the partly built list.
                    return null;
                }

                return updates;
            }
        }

        /// <summary>
        ///     Checks VTS for available updates.
        /// </summary>
        /// <param name="computer">The computer to check updates for.</param>
        /// <param name="currentAssemblies">Current assemblies on the local computer.</param>
        /// <returns>List of updates, or null if VTS is unavailable.</returns>
        public static IList<SoftwareUpdate> CheckForUpdates(Computer computer, List<BritetecAssembly> currentAssemblies)
        {
            if (computer == null)
                return new List<SoftwareUpdate>();

            var transactionLog = VtsService.GetTransactionLog(computer.ComputerId);
            if (transactionLog == null)
            {
                return null;
            }

            IList<SoftwareUpdate> updates;
            if (computer.Frozen)
            {
                // For a frozen computer every assembly gets NextVersion equal to its current
                // version, so NeedsUpdate is false, and DownloadUrl holds the assembly's Location
                // instead of a URL.
                updates =
                    currentAssemblies.Select(
                        x =>
                            new SoftwareUpdate
                            {
                                CurrentVersion = x.CurrentVersion,
                                NextVersion = x.CurrentVersion,
                                Software = x.Name,
                                DownloadUrl = x.Location
                            }).ToList();
            }
            else
            {
                var software = VtsService.GetSoftwareForComputer(computer.ComputerId);

                updates = GetUpdateList(currentAssemblies, software);
            }

            return updates;
        }
    }
}
