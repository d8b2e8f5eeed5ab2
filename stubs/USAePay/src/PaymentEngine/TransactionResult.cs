// Stand-in (not the vendor's SDK): the terminal's answer to a TransactionRequest. ResultCode is
// "A" approved or "E" error (then Error says why).
namespace PaymentEngine
{
    public class TransactionResult
    {
        public string ResultCode { get; internal set; }
        public string Result { get; internal set; }
        public string Error { get; internal set; }
        public string AuthCode { get; internal set; }
        public string AuthAmount { get; internal set; }
        public string IsDuplicate { get; internal set; }
        public string ProcRefNum { get; internal set; }
        public string RefNum { get; internal set; }
        public string TransactionKey { get; internal set; }
        /// <summary>Null when no billing address was sent.</summary>
        public CheckResult AVS { get; internal set; }
        /// <summary>Null: a card read on the terminal carries no security code.</summary>
        public CheckResult CVC { get; internal set; }
        /// <summary>Null when no card was read.</summary>
        public CreditCard CreditCard { get; internal set; }
    }

    public class CheckResult
    {
        public string ResultCode { get; internal set; }
        public string Result { get; internal set; }
    }

    public class CreditCard
    {
        /// <summary>Masked: only the last four digits show.</summary>
        public string Number { get; internal set; }
        public string Type { get; internal set; }
        public string EntryMode { get; internal set; }
    }
}
