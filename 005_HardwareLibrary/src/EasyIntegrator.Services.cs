using System;
using Messaging;
using ServerlessGiftIntegration;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;

namespace HardwareLibrary
{
    // The hub's service commands: gift cards (the serverless gift service), checks (ACH, through the
    // USAePay plug-in) and the step of the ACH screen that sends the check. The customer-vault
    // commands are the Customer's (EasyIntegrator.Customer), the reports to file ReportsFields'.
    public partial class EasyIntegrator
    {
        private const string ACH_SALE = "ACHSale";
        private const string ACH_RETURN = "ACHReturn";
        private const string CHECK_SALE = "check:sale";
        private const string CHECK_CREDIT = "check:credit";
        private const string GATEWAY_APPROVED = "A";

        private IUsaEpayService _checkGateway;

        #region POS commands (each opens the transaction screen of its type)

        public void AchSale() => ServicesShowScreen(ACH_SALE);
        public void AchReturn() => ServicesShowScreen(ACH_RETURN);
        public void GiftAddValue() => ServicesShowScreen("GiftAddValue");
        public void GiftBalance() => ServicesShowScreen("GiftBalance");
        public void GiftRedeem() => ServicesShowScreen("GiftRedeem");
        public void GiftRedeemMax() => ServicesShowScreen("GiftRedeemMax");
        public void GiftVoid() => ServicesShowScreen("GiftVoid");

        /// <summary>
        /// The screen (IBritetecScreen) picks its view model by TransType: the gift screens read the
        /// card and call ProcessGift, the ACH screens take the check and call PrepareCcRequest and
        /// GetXmlRequest. The result stays in ResultsFields.
        /// </summary>
        private void ServicesShowScreen(string transType)
        {
            TransFields.TransType = transType;
            ResultsFields.TransactionType = transType;
            HardwareLibrary.Customer.ShowScreen();
        }

        #endregion

        #region Gift

        /// <summary>
        /// Runs the gift transaction of TransType (GiftRedeem, GiftRedeemMax, GiftAddValue,
        /// GiftBalance, GiftVoid) on the card in AccountData (swiped or keyed) through the serverless
        /// gift service, and puts its answer in ResultsFields. With the legacy gift server chosen
        /// (LegacyGift) the screen sends the request with GetXmlRequest instead; this build has no
        /// client for that server, so the result says so.
        /// </summary>
        public void ProcessGift()
        {
            var trans = TransFields;
            var results = ResultsFields;
            if (CommunicationFields.LegacyGiftToggle)
            {
                results.setException("The legacy gift server is not supported; clear Legacy Gift in Setup to use the gift service.");
                return;
            }

            trans.processSwipe(trans.AccountData);
            var card = trans.acct;
            var gift = IOC.Kernel.Container.GetInstance<IServerlessGift>();
            ServerlessGiftResult answer;
            switch (trans.TransType)
            {
                case "GiftRedeem":
                case "GiftRedeemMax":
                    answer = gift.Redeem(card, trans.AmountTotal, trans.TransactionReference);
                    break;
                case "GiftAddValue":
                    answer = gift.AddValue(card, trans.AmountTotal, trans.TransactionReference);
                    break;
                case "GiftBalance":
                    answer = gift.Balance(card);
                    break;
                case "GiftVoid":
                    answer = gift.Void(trans.UniqueTransRef);
                    break;
                default:
                    results.setException("Invalid gift transaction: " + trans.TransType);
                    return;
            }

            results.ResultStatus = answer.Success;
            results.ResultMessage = answer.Message;
            results.AmountBalance = answer.Balance;
            results.AmountProcessed = answer.Success ? answer.Amount : 0m;
            results.UniqueTransID = answer.Success ? answer.TransactionId : "";
            results.ApprovalNumberResult = answer.Success ? answer.ApprovalCode : "";
            results.MaskedAccount = card;
            results.AccountEntryMethod = ZalraVex.Interface.Swipe.isManualEntry(trans.AccountData) ? "Keyed" : "Swiped";
            Log.log("Gift " + trans.TransType + " " + card.MaskAccountNumber() + ": " + answer.Message, Verbosity.Info);
        }

        /// <summary>The card's balance (a GiftBalance through ProcessGift); ResultsFields tells whether it was had.</summary>
        public decimal GetGiftBalance()
        {
            var transType = TransFields.TransType;
            TransFields.TransType = "GiftBalance";
            try
            {
                ProcessGift();
            }
            finally
            {
                TransFields.TransType = transType;
            }
            return ResultsFields.ResultStatus ? ResultsFields.AmountBalance : 0m;
        }

        #endregion

        #region Gateway requests

        /// <summary>
        /// Sends the check of TransFields (ACHSale as check:sale, ACHReturn as check:credit) to the
        /// USAePay plug-in, connected with the setup's credentials, and puts its answer in
        /// ResultsFields; returns the gateway's result text.
        /// </summary>
        private string ServicesRunCheck(string transType)
        {
            var trans = TransFields;
            var results = ResultsFields;
            var command = transType == ACH_RETURN ? CHECK_CREDIT : CHECK_SALE;
            try
            {
                var check = new CheckData
                {
                    Account = trans.AccountData,
                    Routing = trans.Routing,
                    AccountType = trans.ACHType,
                    RecordType = trans.ACHFormat,
                    CheckNumber = trans.CheckNumber,
                    DriversLicense = trans.DriversLicense,
                    DriversLicenseState = trans.DriversLicenseState,
                    AccountHolder = trans.BillingName
                };
                var details = new TransactionDetail { Amount = trans.AmountTotal, AmountSpecified = true, Description = Trans.getTransCaption(transType) };
                var gateway = _checkGateway ?? (_checkGateway = BritetecHAL.BritetecHal.LoadService(HardwareLibrary.Customer.SERVICE_DLL, HardwareLibrary.Customer.SERVICE_TYPE));
                gateway.Connect(Hatzfana.iHatzfen(CommunicationFields.UserName), Hatzfana.iHatzfen(CommunicationFields.UserPassword), CommunicationFields.InTestMode);
                var response = gateway.runCheckTransaction(command, check, details);
                var approved = response.ResultCode == GATEWAY_APPROVED;
                results.ResultStatus = approved;
                results.ResultMessage = approved || string.IsNullOrWhiteSpace(response.Error) ? response.Result : response.Error;
                results.UniqueTransID = approved ? response.RefNum : "";
                results.ApprovalNumberResult = approved ? response.AuthCode : "";
                results.AmountProcessed = approved ? details.Amount : 0m;
                results.AccountCardType = "CK";
                results.AccountEntryMethod = "Keyed";
                results.MaskedAccount = check.Account;
                results.BillingName = check.AccountHolder;
                return response.Result;
            }
            catch (Exception e)
            {
                Log.log("Exception in EasyIntegrator." + command + " : " + e.Message, Verbosity.Exceptions);
                results.setException(e);
                return e.Message;
            }
        }

        #endregion
    }
}
