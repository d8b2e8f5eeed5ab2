/*
 * Payloads the client posts to the service. They cover a transaction log describing the machine,
 * its operating system and its merchant, detail rows marking a start or an end for a software id,
 * the list of reported assemblies, and exception reports. Each payload sits inside a request
 * class, and that property's name becomes the JSON field the service reads. Detail rows and
 * assembly posts point back to a transaction log through TransactionLogId.
 */
using System;
using System.Collections.Generic;

namespace VTS.Client.DTOs
{
    /// <summary>
    /// Holds the exception object itself in ReportedException, next to the separate text fields
    /// Stack, Message and ShortMessage. ExceptionDate is nullable, so it may be left unset.
    /// </summary>
    public class ExceptionLog
	{
        public Exception ReportedException { get; set; }
        public DateTime? ExceptionDate { get; set; }
        public string Stack { get; set; }
        public string Message { get; set; }
        public string ShortMessage { get; set; }
        public string ComputerId { get; set; }
        public string LocationId { get; set; }
        public int ErrorId { get; set; }
        public string VersionInfo { get; set; }
    }

    public class GeneralExceptionLogRequest
	{
		public ExceptionLog Log { get; set; }
	}

    public class Level1ExceptionLogRequest
    {
        public ExceptionLog Log { get; set; }
    }

    public class TransactionLog
    {
        /// <summary>
        /// PostTransactionLog returns the service's reply as this type, so the returned object, not
        /// the one sent, is where this id is read from.
        /// </summary>
        public long TransactionLogId { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string IpAddress { get; set; }
        public string ComputerId { get; set; }
        public string ComputerKey { get; set; }
        public string OSFullName { get; set; }
        public string OSVersion { get; set; }
        public string OSPlatform { get; set; }
        public string Name { get; set; }
        public string TotalPhysicalMemory { get; set; }
        public string AvailablePhysicalMemory { get; set; }
        public string ServicePack { get; set; }
        public bool AutoupdateDisabled { get; set; }
        public string MerchantName { get; set; }
        public string MerchantAddress { get; set; }
        public string MerchantCity { get; set; }
        public string MerchantState { get; set; }
        public string MerchantZip { get; set; }
    }

    public class TransactionLogDetail
    {
        public long TransactionLogDetailId { get; set; }
        public long TransactionLogId { get; set; }
        public string ReportedVersionString { get; set; }
        public long SoftwareId { get; set; }
        /// <summary>
        /// Marks whether this detail row records a start or an end for SoftwareId.
        /// </summary>
        public LogEvent Event { get; set; }
        public DateTime? CreatedOn { get; set; }
    }

    public class TransactionLogRequest
    {
        public TransactionLog Log { get; set; }
    }

    public class TransactionLogDetailRequest
    {
        public IList<TransactionLogDetail> LogDetails { get; set; }
    }

    public enum LogEvent
    {
        Start = 0,
        End = 1
    }

    public class PostAssemblies
    {
        public long TransactionLogId { get; set; }
        /// <summary>
        /// Sent by PostAssemblyLogDetails. Its JSON field is CurrentAssemblies, not the Assemblies
        /// field that CurrentAssemblyRequest uses.
        /// </summary>
        public IList<CurrentAssembly> CurrentAssemblies { get; set; }
    }
}
