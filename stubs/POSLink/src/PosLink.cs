// Stand-in for the PAX POSLink SDK's PosLink class. There is no device here: ProcessTrans hands
// the request last set to an in-process pretend terminal (Terminal.cs), chosen by CommSetting,
// and answers from its records. Nothing is sent over a port or the network.
using System.Threading;

namespace POSLink
{
    public class PosLink
    {
        private enum Kind { None, Manage, Payment, Report, Batch }

        private Kind _lastSet = Kind.None;
        private ManageRequest _manageRequest;
        private PaymentRequest _paymentRequest;
        private ReportRequest _reportRequest;
        private BatchRequest _batchRequest;

        private readonly object _processLock = new object();
        private readonly ManualResetEvent _cancel = new ManualResetEvent(false);
        private volatile bool _busy;
        private volatile int _status = -1;

        public CommSetting CommSetting { get; set; }
        public LogManagement LogManageMent { get; set; }

        // ProcessTrans runs the request of the kind that was set last.
        public ManageRequest ManageRequest { get => _manageRequest; set { _manageRequest = value; _lastSet = Kind.Manage; } }
        public PaymentRequest PaymentRequest { get => _paymentRequest; set { _paymentRequest = value; _lastSet = Kind.Payment; } }
        public ReportRequest ReportRequest { get => _reportRequest; set { _reportRequest = value; _lastSet = Kind.Report; } }
        public BatchRequest BatchRequest { get => _batchRequest; set { _batchRequest = value; _lastSet = Kind.Batch; } }

        /// <summary>The answer to the last exchange of each kind; null when that exchange failed.</summary>
        public ManageResponse ManageResponse { get; private set; }
        public PaymentResponse PaymentResponse { get; private set; }
        public ReportResponse ReportResponse { get; private set; }
        public BatchResponse BatchResponse { get; private set; }

        /// <summary>
        /// Sends the request set last to the terminal and waits for its answer (a customer step
        /// takes a short moment). ERROR with a null response when CommSetting names no terminal.
        /// </summary>
        public ProcessTransResult ProcessTrans()
        {
            lock (_processLock)
            {
                var kind = _lastSet;
                var terminal = Terminal.Find(CommSetting);
                if (terminal == null || kind == Kind.None || RequestOf(kind) == null)
                {
                    SetResponse(kind, null);
                    var msg = terminal == null ? "connect error" : "no request";
                    LogManageMent?.Write($"{kind}: {msg}");
                    return new ProcessTransResult { Code = ProcessTransResultCode.ERROR, Msg = msg };
                }

                _cancel.Reset();
                _busy = true;
                string answer;
                try
                {
                    switch (kind)
                    {
                        case Kind.Manage:
                            ManageResponse = terminal.Manage(_manageRequest, this);
                            answer = $"{ManageResponse.ResultCode} {ManageResponse.ResultTxt}";
                            break;
                        case Kind.Payment:
                            PaymentResponse = terminal.Pay(_paymentRequest, this);
                            answer = $"{PaymentResponse.ResultCode} {PaymentResponse.ResultTxt} ref {PaymentResponse.RefNum}";
                            break;
                        case Kind.Report:
                            ReportResponse = terminal.Report(_reportRequest, this);
                            answer = $"{ReportResponse.ResultCode} {ReportResponse.ResultTxt} records {ReportResponse.TotalRecord}";
                            break;
                        default:
                            BatchResponse = terminal.Batch(_batchRequest, this);
                            answer = $"{BatchResponse.ResultCode} {BatchResponse.ResultTxt}";
                            break;
                    }
                }
                finally
                {
                    _busy = false;
                    _status = -1;
                }

                LogManageMent?.Write($"{kind} to terminal {terminal.Serial}: {answer}");
                return new ProcessTransResult { Code = ProcessTransResultCode.OK, Msg = "OK" };
            }
        }

        /// <summary>Cancels the exchange ProcessTrans is waiting on (from any thread); it then answers 100002 ABORTED.</summary>
        public void CancelTrans()
        {
            if (_busy) _cancel.Set();
        }

        /// <summary>The status the terminal last reported for the running payment; -1 when none.</summary>
        public int GetReportedStatus() => _status;

        /// <summary>Waits while the terminal's customer acts; true when CancelTrans came meanwhile.</summary>
        internal bool Wait(int milliseconds) => _cancel.WaitOne(milliseconds);

        internal void ReportStatus(int status) => _status = status;

        private object RequestOf(Kind kind)
        {
            switch (kind)
            {
                case Kind.Manage: return _manageRequest;
                case Kind.Payment: return _paymentRequest;
                case Kind.Report: return _reportRequest;
                case Kind.Batch: return _batchRequest;
                default: return null;
            }
        }

        private void SetResponse(Kind kind, object response)
        {
            switch (kind)
            {
                case Kind.Manage: ManageResponse = (ManageResponse)response; break;
                case Kind.Payment: PaymentResponse = (PaymentResponse)response; break;
                case Kind.Report: ReportResponse = (ReportResponse)response; break;
                case Kind.Batch: BatchResponse = (BatchResponse)response; break;
            }
        }
    }
}
