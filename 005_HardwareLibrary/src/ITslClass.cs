/*
 * Declares what a TSL transaction record exposes: its identifiers and start date, the transaction
 * fields it carries, calls to begin, send, recover and report it, and lookups of a transaction or
 * its token by reference or result id.
 */
using System;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>One transaction's record at the TSL reporting service (HardwareLibrary.TSLClass).</summary>
    public interface ITslClass
    {
        Guid TransactionId { get; set; }
        string ExternalTransactionId { get; set; }
        DateTime InitialDate { get; set; }
        ITransFields transFields { get; set; }

        void BeginTransaction();
        void SendData();
        void SendRecoveredTransaction();
        bool GetReport();
        void UnRegisterSubscriptions();
        TransactionTokenInfo GetTransactionToken(IEasyIntegrator ei, string uniqueTransRef);
        TransactionDetails GetTransaction(string transRef);
        TransactionDetails GetTransactionByTransactionResultId(string transResultId);
    }
}
