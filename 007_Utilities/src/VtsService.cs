/*
 * Reports this machine's state to the VTS web service through VtsTools. Each report builds a
 * TransactionLog from a SysInfo snapshot and the AutoUpdate flag read from UpdaterSettings, posts
 * it, and returns the log the service sends back. ReportAssemblies then attaches assembly versions
 * to such a posted log through its TransactionLogId. The methods differ in error handling:
 * GetComputer returns null on any exception, GetTransactionLog returns null only on
 * WebServiceException, and the others let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SystemInformation;
using VTS.Client;
using VTS.Client.DTOs;
using ServiceStack.ServiceClient.Web;

namespace Utilities
{
    public class VtsService
    {
        public static Dictionary<string, TransactionLog> ReportSystemVersion(IEnumerable<string> lids)
        {
            Dictionary<string, TransactionLog> transactionLogs = new Dictionary<string, TransactionLog>();
            // System information is gathered once and reused for every location id.
            SysInfo sysInfo = new Utils().GetSysInfo();
            
            foreach (var id in lids)
            {
                // Ids whose computer id is null, empty or whitespace are skipped and get no entry
                // in the result.
                string computerId = FileHelper.GetComputerId(id);

                if(string.IsNullOrWhiteSpace(computerId))
                {
                    continue;
                }

                // A new instance is built for each location, so Settings.xml is read again on each
                // pass, or created with defaults if it is missing.
                UpdaterSettings settings = new UpdaterSettings();

                TransactionLog log = new TransactionLog()
                {
                    ComputerId = computerId,
                    AutoupdateDisabled = !settings.AutoUpdate,
                    CreatedOn = DateTime.Now,
                    TotalPhysicalMemory = sysInfo.TotalPhysicalMemory,
                    ServicePack = sysInfo.ServicePack,
                    OSVersion = sysInfo.OSVersion,
                    OSPlatform = sysInfo.OSPlatform,
                    OSFullName = sysInfo.OSFullName,
                    Name = sysInfo.Name,
                    AvailablePhysicalMemory = sysInfo.AvailablePhysicalMemory
                };

                VtsTools vtsTools = new VtsTools(computerId);
                // Post failures are not caught here, so one failing location aborts the loop and
                // discards the entries already collected.
                TransactionLog postedLog = vtsTools.PostTransactionLog(log);

                // A repeated location id keeps the last posted log: for ids ["A", "A"] the result
                // has one entry, holding the second post's result.
                if(!transactionLogs.ContainsKey(id))
                {
                    transactionLogs.Add(id, postedLog);
                }
                else
                {
                    transactionLogs[id] = postedLog;
                }
            }

            return transactionLogs;
        }

        public static Result ReportAssemblies( TransactionLog log, string locationId, List<BritetecAssembly> currentAssemblies )
        {
            // Every assembly is tagged with the same locationId, and the Select runs only when
            // ToList is called below.
            IEnumerable<CurrentAssembly> assemblies = currentAssemblies.Select(c => new CurrentAssembly { CurrentVersion = c.CurrentVersion, LID = locationId, SoftwareName = c.Name });

            VtsTools vtsTools = new VtsTools(log.ComputerId);
            // The computer id and the transaction log id both come from the log passed in.
            Result result = vtsTools.PostAssemblyLogDetails(assemblies.ToList(), log.TransactionLogId);

            return result;
        }

        public static TransactionLog GetTransactionLog(string computerId)
        {
            UpdaterSettings settings = new UpdaterSettings();

            SysInfo sysInfo = new Utils().GetSysInfo();

            TransactionLog log = new TransactionLog()
            {
                ComputerId = computerId,
                AutoupdateDisabled = !settings.AutoUpdate,
                CreatedOn = DateTime.Now,
                TotalPhysicalMemory = sysInfo.TotalPhysicalMemory,
                ServicePack = sysInfo.ServicePack,
                OSVersion = sysInfo.OSVersion,
                OSPlatform = sysInfo.OSPlatform,
                OSFullName = sysInfo.OSFullName,
                Name = sysInfo.Name,
                AvailablePhysicalMemory = sysInfo.AvailablePhysicalMemory
            };

            VtsTools vtsTools = new VtsTools(computerId);

            try
            {
                return vtsTools.PostTransactionLog(log);
            }
            catch(WebServiceException e)
            {
                Log.Instance.WriteLog(e, Verbosity.Error);
                // Only web service errors become null; other exceptions still reach the caller.
                return null;
            }
        }

        public static IList<SoftwareResponse> GetSoftwareForComputer(string computerId)
        {
            VtsTools vtsTools = new VtsTools(computerId);
            // There is no error handling here, so service exceptions propagate.
            return vtsTools.GetSoftwareForComputer(computerId);
        }

        public static Computer GetComputer(string computerId)
        {
            try
            {
                VtsTools vtsTools = new VtsTools(computerId);
                return vtsTools.GetComputer(computerId);
            }
            catch(Exception e)
            {
                Log.Instance.WriteLog(e, Verbosity.Error);
                return null;
            }
        }
    }
}
