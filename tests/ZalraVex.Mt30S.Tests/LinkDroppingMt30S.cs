using POSLink;
using ZalraVex.Interface;

namespace ZalraVex.Mt30S.Tests
{
    // The driver whose link to the terminal breaks while a payment runs: the terminal takes the
    // payment, and its answer never comes back (POSLink reports a comm error).
    public class LinkDroppingMt30S : Mt30S
    {
        public LinkDroppingMt30S(IEasyIntegrator easyIntegrator) : base(easyIntegrator) { }

        protected override ProcessTransResult SendPaymentRequestToDevice(PaymentRequest request, out PaymentResponse response)
        {
            base.SendPaymentRequestToDevice(request, out _);
            response = null;
            return new ProcessTransResult { Code = ProcessTransResultCode.ERROR, Msg = "comm error" };
        }
    }
}
