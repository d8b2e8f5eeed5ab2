using System;

namespace HardwareLibrary
{
    // The hub's transaction commands (gateway requests and the signature after a transaction) come
    // with the transaction work; until then they refuse to run.
    public partial class EasyIntegrator
    {
        public bool GetSignatureAfterTransaction(ref bool isProcessing)
        {
            throw new NotImplementedException("EasyIntegrator.GetSignatureAfterTransaction: the transaction commands are not in this build yet.");
        }

        // The POS commands, the device handling and the transaction steps of the screens are the
        // transaction work of issue 10; the EI server compiles against them meanwhile.
        public void CreditSale() => throw new NotImplementedException("issue 10");
        public void CreditAddTip() => throw new NotImplementedException("issue 10");
        public void CreditAuth() => throw new NotImplementedException("issue 10");
        public void CreditForce() => throw new NotImplementedException("issue 10");
        public void CreditReturn() => throw new NotImplementedException("issue 10");
        public string CreditSaveCard() => throw new NotImplementedException("issue 10");
        public void DebitSale() => throw new NotImplementedException("issue 10");
        public void DebitReturn() => throw new NotImplementedException("issue 10");
        public bool GenericVoid() => throw new NotImplementedException("issue 10");
        public void CloseBatch() => throw new NotImplementedException("issue 10");
        public bool ProcessIt(string accountData, string authCode, bool isVoiceAuth) => throw new NotImplementedException("issue 10");
        public bool ProcessItOnEmergePay() => throw new NotImplementedException("issue 10");
        public bool IsDuplicate() => throw new NotImplementedException("issue 10");
        public bool NeedSignature() => throw new NotImplementedException("issue 10");
        public bool AskManualImprint() => throw new NotImplementedException("issue 10");
    }
}
