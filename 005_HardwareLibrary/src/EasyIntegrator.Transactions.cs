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
        public string Setup(string xml) => throw new NotImplementedException("issue 10");
        public string SetDevices(string xml) => throw new NotImplementedException("issue 10");
        public void ResetPinpad() => throw new NotImplementedException("issue 10");
        public void ResetDevices() => throw new NotImplementedException("issue 10");
        public bool PinpadLoaded() => throw new NotImplementedException("issue 10");
        public bool RequestSignature() => throw new NotImplementedException("issue 10");
        public void CloseDevices() => throw new NotImplementedException("issue 10");
        public void AccountActive() => throw new NotImplementedException("issue 10");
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
        public void DisplayText(string text) => throw new NotImplementedException("issue 10");
        public bool ShowForm() => throw new NotImplementedException("issue 10");
        public void PrepareDevice() => throw new NotImplementedException("issue 10");
        public void PrepareDevices() => throw new NotImplementedException("issue 10");
        public bool ProcessIt(string accountData, string authCode, bool isVoiceAuth) => throw new NotImplementedException("issue 10");
        public bool ProcessItOnEmergePay() => throw new NotImplementedException("issue 10");
        public bool IsDuplicate() => throw new NotImplementedException("issue 10");
        public bool NeedSignature() => throw new NotImplementedException("issue 10");
        public bool AskManualImprint() => throw new NotImplementedException("issue 10");
    }
}
