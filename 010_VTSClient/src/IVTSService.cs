/*
 * Contract for the remote service calls: look up a computer or register it in three ways, fetch
 * its location and its software list, and post transaction logs, assembly lists and exceptions.
 * VtsTools implements it, so callers that depend on the interface can be given a different
 * implementation.
 */
using System.Collections.Generic;
using VTS.Client.DTOs;

namespace VTS.Client
{
    public interface IVTSService
    {
        Computer GetComputer(string computerId);
        Computer RegisterComputer(string locationId, string computerName);
        Computer RegisterComputerByMid(string mid, string computerName);
        Computer RegisterComputerBySourceKey(string sourceKey, string computerName);
        Location GetLocation(string locationId);
        IList<SoftwareResponse> GetSoftwareForComputer(long transactionLogId);
        IList<SoftwareResponse> GetSoftwareForComputer(string computerID);        
        void PostTransationLogDetails(IList<TransactionLogDetail> logs);
        TransactionLog PostTransactionLog(TransactionLog log);
        Result PostAssemblyLogDetails(IList<CurrentAssembly> currentAssemblies, long transactionLogId);
        void PostGeneralException(ExceptionLog exceptionLog);
    }
}
