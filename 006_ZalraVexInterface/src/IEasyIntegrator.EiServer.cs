using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;

namespace ZalraVex.Interface
{
    // The members the EI server (013) uses: its listener, setup window and screens, and the POS
    // commands its EiManager dispatches.
    public partial interface IEasyIntegrator
    {
        /// <summary>The port the EI server listens on.</summary>
        int Port { get; set; }
        /// <summary>The POS proxy's version, as sent with each request.</summary>
        string ProxyVersion { get; }
        /// <summary>The connection of the request being served; closed when the server shuts down.</summary>
        Socket EiSocket { get; }
        /// <summary>True while the test-mode password (not the setup password) is being asked for.</summary>
        bool IsTestModeSecurity { get; set; }
        /// <summary>The transaction goes to the gateway, not to the card device.</summary>
        bool IgnoreDevice { get; set; }
        /// <summary>Work to run once the transaction screen has closed; it clears itself.</summary>
        Action PostAction { get; set; }
        /// <summary>One line telling the setup at a glance, shown at the foot of screens and dialogs.</summary>
        string SetupQuickInfo { get; }
        /// <summary>Programs Setup's Verify Install runs (each only when its file exists).</summary>
        IEnumerable<ProcessStartInfo> InstallVerificationProcesses { get; }
        /// <summary>The certificate of the Local Server processor.</summary>
        ICertificateFields CertificateFields { get; }

        // The merchant of the location, as the gateway knows it.
        string CompanyName { get; set; }
        string CompanyLocation { get; set; }
        string CompanyAddress1 { get; set; }
        string CompanyAddress2 { get; set; }
        string CompanyCity { get; set; }
        string CompanyState { get; set; }
        string CompanyZip { get; set; }
        DateTime? CompanyClosingTime { get; set; }

        void SetSocket(Socket socket);
        void SetProxyVersion(string proxyVersion);
        /// <summary>True when the request's result is approved.</summary>
        bool IsApproved();
        /// <summary>Writes the log grabber's settings for this computer.</summary>
        void CreateLogGrabberConfig(string locationId, string computerId, bool isTest);

        /// <summary>Reads a swipe (or a keyed number) into TransFields; false when it holds no card number.</summary>
        bool ParseSwipe(string swipe);

        // POS commands.
        string Setup(string xml);
        string SetDevices(string xml);
        void ResetPinpad();
        void ResetDevices();
        bool PinpadLoaded();
        bool RequestSignature();
        void CloseDevices();
        void AccountActive();
        void CreditSale();
        void CreditAddTip();
        void CreditAuth();
        void CreditForce();
        void CreditReturn();
        /// <summary>Saves the card of TransFields; the saved token (ResultsFields.UniqueTransID), or "" when the save failed.</summary>
        string CreditSaveCard();
        void DebitSale();
        void DebitReturn();
        bool GenericVoid();
        void CloseBatch();
        void AchSale();
        void AchReturn();
        void GiftAddValue();
        void GiftBalance();
        void GiftRedeem();
        void GiftRedeemMax();
        void GiftVoid();
        void DisplayText(string text);
        bool ShowForm();
        void ShowProcessingDialog();

        // Steps the transaction screens run.
        void PrepareDevice();
        void PrepareDevices();
        bool ProcessIt(string accountData, string authCode, bool isVoiceAuth);
        bool ProcessItOnEmergePay();
        void ProcessGift();
        decimal GetGiftBalance();
        bool IsDuplicate();
        bool NeedSignature();
        bool AskManualImprint();
    }
}
