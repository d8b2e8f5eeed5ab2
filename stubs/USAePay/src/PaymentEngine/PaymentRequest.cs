// Stand-in (not the vendor's SDK): one request pending on a stand-in terminal. The "customer"
// presents the terminal's card CustomerDelayMs after the request arrives; the request is then
// authorized from its command and amount, booked in the gateway Ledger (so the gateway client can
// void, capture, refund or adjust it by RefNum), and onComplete gets the result on a pool thread.
// A cancel that comes first ends the request instead; onComplete is then never called.
using System;
using System.Threading;
using USAePayAPI;

namespace PaymentEngine
{
    public class PaymentRequest
    {
        private const int CustomerDelayMs = 500;
        // The card the stand-in terminal reads.
        private const string TerminalCard = "4111111111111111";

        private readonly object _sync = new object();
        private readonly TransactionRequest _request;
        private readonly Action<string, TransactionResult> _onComplete;
        private readonly Action<string> _onUpdate;

        internal PaymentRequest(TransactionRequest request, Action<string, TransactionResult> onComplete, Action<string> onUpdate)
        {
            _request = request;
            _onComplete = onComplete;
            _onUpdate = onUpdate;
        }

        /// <summary>Null while the request is pending; then its outcome (approved, error or cancelled).</summary>
        public TransactionResult Result { get; private set; }

        internal void Start() => ThreadPool.QueueUserWorkItem(_ => Run());

        /// <summary>
        /// Cancels a pending request: onCancelled is called, and onComplete never is. A request that
        /// has already finished gets onError instead. The callback runs on a pool thread.
        /// </summary>
        public void CancelTransaction(Action<string> onCancelled, Action<MiddlewareException> onError)
        {
            bool cancelled;
            lock (_sync)
            {
                cancelled = Result == null;
                if (cancelled) Result = Failed("Transaction cancelled");
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (cancelled) onCancelled?.Invoke("Transaction cancelled");
                else onError?.Invoke(new MiddlewareException("Transaction already finished"));
            });
        }

        private void Run()
        {
            Thread.Sleep(CustomerDelayMs);
            lock (_sync)
                if (Result != null) return;
            _onUpdate?.Invoke("Card read, authorizing");
            TransactionResult result;
            lock (_sync)
            {
                if (Result != null) return;
                Result = result = Authorize();
            }
            _onComplete?.Invoke("Transaction complete", result);
        }

        private TransactionResult Authorize()
        {
            EntryKind kind;
            if (_request.Command == "cc:sale") kind = EntryKind.Sale;
            else if (_request.Command == "cc:authonly") kind = EntryKind.AuthOnly;
            else return Failed("Unsupported command: " + _request.Command);
            if (!Ledger.TryParseAmount(_request.Amount, out var amount) || amount <= 0)
                return Failed("Invalid amount");

            var entry = Ledger.Add(kind, amount, TerminalCard, null);
            CheckResult avs = null;
            var address = _request.BillingAddress;
            if (!string.IsNullOrWhiteSpace(address?.Street) || !string.IsNullOrWhiteSpace(address?.PostalCode))
            {
                Ledger.CheckAddress(address.Street, address.PostalCode, out var code, out var text);
                avs = new CheckResult { ResultCode = code, Result = text };
            }
            return new TransactionResult
            {
                ResultCode = "A",
                Result = "Approved",
                AuthCode = entry.AuthCode,
                AuthAmount = Ledger.FormatAmount(amount),
                IsDuplicate = bool.FalseString,
                ProcRefNum = entry.ProcRefNum,
                RefNum = entry.RefNum,
                TransactionKey = "tk" + entry.RefNum,
                AVS = avs,
                CreditCard = new CreditCard
                {
                    Number = new string('X', TerminalCard.Length - 4) + TerminalCard.Substring(TerminalCard.Length - 4),
                    Type = "Visa",
                    EntryMode = "Chip"
                }
            };
        }

        private static TransactionResult Failed(string error) => new TransactionResult
        {
            ResultCode = "E",
            Result = "Error",
            Error = error,
            AuthAmount = Ledger.FormatAmount(0)
        };
    }
}
