using System;

namespace HardwareLibrary
{
    public partial class EasyIntegrator
    {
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
        public void AchSale() => throw new NotImplementedException("issue 10");
        public void AchReturn() => throw new NotImplementedException("issue 10");
        public void GiftAddValue() => throw new NotImplementedException("issue 10");
        public void GiftBalance() => throw new NotImplementedException("issue 10");
        public void GiftRedeem() => throw new NotImplementedException("issue 10");
        public void GiftRedeemMax() => throw new NotImplementedException("issue 10");
        public void DisplayText(string text) => throw new NotImplementedException("issue 10");
        public bool ShowForm() => throw new NotImplementedException("issue 10");
        public void PrepareDevice() => throw new NotImplementedException("issue 10");
        public void PrepareDevices() => throw new NotImplementedException("issue 10");
        public void ProcessGift() => throw new NotImplementedException("issue 10");
        public decimal GetGiftBalance() => throw new NotImplementedException("issue 10");
    }
}
