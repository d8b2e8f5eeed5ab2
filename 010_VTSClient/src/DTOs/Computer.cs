/*
 * Request and reply shapes for the computer and software endpoints, which ServiceStack serializes
 * as JSON. Request types marked IReturn<T> tell the client which type to deserialize the reply
 * into. Each registration request wraps a Computer, with its lookup key (MID or SourceKey)
 * alongside it.
 */
using System.Collections.Generic;

namespace VTS.Client.DTOs
{
    public class Computer: ObjectBase
    {
        public string ComputerId { get; set; }
        public string ComputerName { get; set; }
        public string LocationId { get; set; }
        public bool Frozen { get; set; }
    }

    /// <summary>
    /// Inherits every Computer field, so one type serves both a lookup by ComputerId and a
    /// registration by ComputerName and LocationId.
    /// </summary>
    public class ComputerRequest : Computer, ServiceStack.IReturn<Computer>
    {

    }

    public class ComputerRequestByMid : ServiceStack.IReturn<Computer>
    {
        public string MID { get; set; }
        public Computer Computer { get; set; }
    }

    public class ComputerRequestBySourceKey : ServiceStack.IReturn<Computer>
    {
        public string SourceKey { get; set; }
        public Computer Computer { get; set; }
    }

    /// <summary>
    /// Id holds a transaction id, not a computer id: VtsTools fills it from its transactionId
    /// argument.
    /// </summary>
    public class ComputerSoftwareRequest
    {
        public long Id { get; set; }
    }

    public class ComputerResponse
    {
        public Computer Computer { get; set; }
    }

    public class SoftwareResponse
    {
        public string SoftwareName { get; set; }
        public string CurrentVersion { get; set; }
        public string DownloadUrl { get; set; }
        public long SoftwareId { get; set; }
        public string SoftwareHash { get; set; }
        public long CurrentSoftwareVersionId { get; set; }
    }

    public class CurrentAssembly
    {
        public string SoftwareName { get; set; }
        public string CurrentVersion { get; set; }
        public string LID { get; set; }
    }

    public class CurrentAssemblyRequest
    {
        public long TransactionLogId { get; set; }
        public IList<CurrentAssembly> Assemblies { get; set; }
    }

    /// <summary>
    /// The string Id here is a computer id, which is what separates it from
    /// ComputerSoftwareRequest.
    /// </summary>
    public class ComputerSoftwareRequestByComputer : ServiceStack.IReturn<IList<SoftwareResponse>>
    {
        public string Id { get; set; }
    }
}
