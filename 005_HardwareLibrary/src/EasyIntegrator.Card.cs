using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Messaging;
using Messaging.Messages;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using SimpleInjector;
using SimpleInjector.Lifestyles;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;
using ThreadGuard = RentaLia.Interfaces.Utilities.ThreadGuard;

namespace HardwareLibrary
{
    // The POS's card commands (credit, debit, void, save card, close batch) and the steps the
    // transaction screens run on the hub. A command opens its screen: the EMV screen (IProcessEMV)
    // when the processor authorises on the card device (MivoNoGateway), the customer screen
    // (ICustomerTransaction) for a known customer on MivoNo.net, else the card screen
    // (IBritetecScreen). The screens call back ProcessIt (the USAePay service plug-in, or the card
    // device when one is loaded) or ProcessItOnEmergePay, and the result is left in ResultsFields,
    // which the EI server's reply and TSL report are made from.
    public partial class EasyIntegrator
    {
        private const string CARD_APPROVED = "A";
        /// <summary>Emergepay's transaction ids are kept with this prefix, which tells them apart (Emergepay strips it again).</summary>
        private const string CARD_EMERGEPAY_PREFIX = "EP_";
        /// <summary>How long an approved card transaction is remembered for the duplicate check.</summary>
        private static readonly TimeSpan CardDuplicateWindow = TimeSpan.FromMinutes(5);

        private IUsaEpayService _cardGateway;
        private (string TransType, string Account, decimal Amount, DateTime At)? _lastApprovedCard;

        #region POS commands

        /// <summary>With the setup's credit/debit request (UseCreditDebit) the customer is asked first; debit runs as a DebitSale.</summary>
        public void CreditSale() => CardCommand(ConfigFields.UseCreditDebit && CardDebitChosen() ? "DebitSale" : "CreditSale");
        public void CreditAuth() => CardCommand("CreditAuth");
        public void CreditForce() => CardCommand("CreditForce");
        public void CreditReturn() => CardCommand("CreditReturn");
        public void DebitSale() => CardCommand("DebitSale");
        public void DebitReturn() => CardCommand("DebitReturn");

        /// <summary>
        /// Adds TransFields.AmountTip to the transaction OriginalUniqueTransRef. Only the card
        /// device adjusts a tip (on the EMV screen); the gateways here have no tip adjustment.
        /// </summary>
        public void CreditAddTip()
        {
            TransFields.TransType = "CreditAddTip";
            if (!ConfigFields.IsRapidConnect())
            {
                CardResult(false, "Adding a tip needs the card device of the MivoNoGateway processor.");
                return;
            }
            ShowEmvScreen();
            FinishCardCommand();
        }

        /// <summary>
        /// Saves the card of TransFields as a token; the answer is the token (the result's
        /// UniqueTransID), "" when nothing was saved. From the POS the save-card screen takes the
        /// card; with IgnoreDevice (the EMV screen's Save Card after a sale) the card of
        /// TransFields goes to the gateway at once.
        /// </summary>
        public string CreditSaveCard()
        {
            TransFields.TransType = "CreditSaveCard";
            if (!IgnoreDevice)
                ShowCardScreen(c => c.GetInstance<IBritetecScreen>().ShowDialog());
            else if (string.IsNullOrWhiteSpace(TransFields.AccountData))
                CardResult(false, "No card to save.");
            else if (ConfigFields.UseEmergepayForManualTransactions)
                ProcessItOnEmergePay();
            else
                SaveCardOnCardGateway();
            ResultsFields.TransactionType = "CreditSaveCard";
            return ResultsFields.ResultStatus ? ResultsFields.UniqueTransID : "";
        }

        /// <summary>
        /// Voids TransFields.UniqueTransRef (the EI server has turned the POS's reference into the
        /// processor's): an Emergepay transaction (EP_ id) on Emergepay; for MivoNoGateway on the
        /// EMV screen; else on the setup's card device (unless IgnoreDevice), else on the USAePay
        /// gateway. No card screen opens; the processing dialog shows unless dontShowProcessing.
        /// </summary>
        public bool GenericVoid()
        {
            var fields = TransFields;
            var transType = fields.TransType;
            fields.TransType = "Void";
            try
            {
                if (string.IsNullOrWhiteSpace(fields.UniqueTransRef))
                    return CardResult(false, "The transaction to void (UniqueTransRef) is missing.");
                if (fields.UniqueTransRef.StartsWith(CARD_EMERGEPAY_PREFIX))
                {
                    ShowProcessingDialog();
                    return ProcessItOnEmergePay();
                }
                if (!IgnoreDevice && ConfigFields.IsRapidConnect())
                {
                    ShowEmvScreen();
                    FinishCardCommand();
                    return ResultsFields.ResultStatus;
                }
                ShowProcessingDialog();
                return CardDeviceReady() ? RunOnCardDevice() : RunOnCardGateway();
            }
            finally
            {
                fields.TransType = transType;
            }
        }

        /// <summary>
        /// Closes the open batch on the request's card device (the setup's pad, see PrepareDevice); its totals go to
        /// CloseBatchFields. Closed when the device handed in totals; the summary dialog follows
        /// when the setup shows result screens.
        /// </summary>
        public void CloseBatch()
        {
            TransFields.TransType = "CloseBatch";
            ResultsFields.Clear();
            ResultsFields.TransactionType = "CloseBatch";
            var before = CloseBatchFields = new CloseBatchFields();
            if (!CardDeviceReady())
            {
                CardResult(false, "No card device to close the batch on.");
                return;
            }
            ShowProcessingDialog();
            try
            {
                TheDevice.CloseBatch();
            }
            catch (Exception e)
            {
                Log.log("Exception in EasyIntegrator.CloseBatch : " + e.Message, Verbosity.Exceptions);
                ResultsFields.setException(e);
                return;
            }
            var closed = !ReferenceEquals(CloseBatchFields, before);
            ResultsFields.ResultStatus = closed;
            ResultsFields.TransactionType = "CloseBatch";
            if (string.IsNullOrWhiteSpace(ResultsFields.ResultMessage))
                ResultsFields.ResultMessage = closed ? "Batch Closed" : "The device did not close the batch.";
            if (!closed || !ConfigFields.DisplayResultScreen) return;
            var summary = new Thread(() => ShowCardScreen(c =>
            {
                using (var dialog = c.GetInstance<IBritetecDialog>())
                {
                    dialog.SetViewModel<IBatchDetailInfoViewModel>();
                    dialog.ShowDialog();
                }
            })) { IsBackground = true };
            summary.Start();
        }

        #endregion

        #region Steps of the transaction screens

        /// <summary>
        /// Runs the card screen's transaction of TransFields with the card read (accountData, a
        /// swipe or keyed number). A voice authorisation turns a sale into a force with its code.
        /// With a card device loaded (and not IgnoreDevice) the device runs it; otherwise the
        /// USAePay gateway of MivoNo.net does. True when approved.
        /// </summary>
        public bool ProcessIt(string accountData, string authCode, bool isVoiceAuth)
        {
            var fields = TransFields;
            if (!string.IsNullOrWhiteSpace(accountData))
            {
                fields.AccountData = accountData;
                if (string.IsNullOrEmpty(fields.acct)) fields.processSwipe(accountData);
            }
            if (isVoiceAuth)
            {
                fields.ApprovalNumber = authCode;
                if (fields.TransType == "CreditSale") fields.TransType = "CreditForce";
            }
            if (fields.TransType == "CreditForce" && string.IsNullOrWhiteSpace(fields.ApprovalNumber))
                return CardResult(false, "Approval code required for force transactions.");
            return TheDevice != null && !IgnoreDevice ? RunOnCardDevice() : RunOnCardGateway();
        }

        /// <summary>
        /// Runs TransFields on Emergepay (IEmergepay from the container) and copies its answer into
        /// ResultsFields; Emergepay's id is kept as "EP_" + id. True when approved.
        /// </summary>
        public bool ProcessItOnEmergePay()
        {
            IEmergepayPaymentResponse response;
            try
            {
                response = IOC.Kernel.Container.GetInstance<IEmergepay>().RunTransaction().Result;
            }
            catch (Exception e)
            {
                Log.log("Exception in EasyIntegrator.ProcessItOnEmergePay : " + e.GetBaseException().Message, Verbosity.Exceptions);
                return CardResult(false, e.GetBaseException().Message);
            }
            var fields = TransFields;
            var approved = response.ResultStatus;
            return SetCardResults(new ResultsFields(this)
            {
                ResultStatus = approved,
                ResultMessage = response.ResultMessage ?? "",
                TransactionType = fields.TransType,
                UniqueTransID = approved && !string.IsNullOrWhiteSpace(response.UniqueTransId) ? CARD_EMERGEPAY_PREFIX + response.UniqueTransId : "",
                BatchNumber = response.BatchNumber ?? "",
                ApprovalNumberResult = response.ApprovalNumberResult ?? "",
                AmountProcessed = StaticMethods.ParseDecimal(response.AmountProcessed),
                AmountTipped = StaticMethods.ParseDecimal(response.AmountTipped),
                AmountBalance = StaticMethods.ParseDecimal(response.AmountBalance),
                AVSResponseCode = response.AvsResponseCode ?? "",
                AVSResponseText = response.AvsResponseText ?? "",
                CVVResponseCode = response.CvvResponseCode ?? "",
                CVVResponseText = response.CvvResponseText ?? "",
                AccountCardType = response.AccountCardType ?? "",
                AccountExpiryDate = response.AccountExpiryDate ?? "",
                AccountEntryMethod = response.AccountEntryMethod ?? "",
                BillingName = response.BillingName ?? "",
                MaskedAccount = response.MaskedAccount ?? "",
                ComputerDateTime = DateTime.UtcNow
            });
        }

        /// <summary>
        /// True when the same card was approved for the same type and amount in the last five
        /// minutes and the cashier, asked, does not want it processed again; the result then says
        /// so and nothing is sent.
        /// </summary>
        public bool IsDuplicate()
        {
            var fields = TransFields;
            var last = _lastApprovedCard;
            if (last == null || string.IsNullOrEmpty(fields.acct) || last.Value.Account != fields.acct ||
                last.Value.TransType != fields.TransType || last.Value.Amount != fields.AmountTotal ||
                DateTime.Now - last.Value.At > CardDuplicateWindow)
                return false;
            var processAgain = false;
            MessageBus.Send(new ShowMyQuestion
            {
                Message = string.Format(CultureInfo.InvariantCulture, "A {0} of {1:0.00} on the card ending {2} was approved at {3:t}. Process it again?",
                    Trans.getTransCaption(fields.TransType), fields.AmountTotal, CardLast4(fields.acct), last.Value.At),
                Title = "Duplicate Transaction",
                Icon = MessageBoxIcon.Warning,
                NoAsDefaultButton = true,
                Callback = () => processAgain = true
            });
            if (processAgain) return false;
            CardResult(false, "Duplicate transaction not processed.");
            return true;
        }

        /// <summary>
        /// True when the approved credit sale, authorisation or force still needs the customer's
        /// signature from the card device (one that shows signatures, none captured yet). The
        /// device is then asked for it in the background; its SignatureStarted/SignatureCaptured
        /// messages move the screen on (an empty capture when it gives none).
        /// </summary>
        public bool NeedSignature()
        {
            if (!CardSignatureDue()) return false;
            var device = TheDevice;
            var results = ResultsFields;
            new Thread(() =>
            {
                try
                {
                    if (!device.RequestSignature() && string.IsNullOrEmpty(results.Signature))
                        MessageBus.Send(new SignatureCaptured { Signature = "" });
                }
                catch (Exception e)
                {
                    Log.log("Exception in EasyIntegrator.NeedSignature : " + e.Message, Verbosity.Exceptions);
                    MessageBus.Send(new SignatureCaptured { Signature = "" });
                }
            }) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// True when the setup asks for card alerts (CardAlert) and an approved credit sale,
        /// authorisation or force was keyed: the cashier should take a manual imprint.
        /// </summary>
        public bool AskManualImprint()
        {
            return ConfigFields.CardAlert && ResultsFields.ResultStatus && IsSignedCardCredit(ResultsFields.TransactionType) &&
                   ResultsFields.AccountEntryMethod == "Keyed";
        }

        #endregion

        #region Legacy request path (eiserver's BritetecController, the ACH screens)

        /// <summary>
        /// Readies TransFields for a request of the type: the type set, a card's number read from
        /// its swipe or keyed number, a fresh result. On MivoNo.net in test mode a debit sale runs
        /// as a credit sale (wasTestDebit), which BritetecController turns back afterwards.
        /// </summary>
        public void PrepareCcRequest(string transType)
        {
            var fields = TransFields;
            fields.TransType = transType;
            ResultsFields.Clear();
            ResultsFields.TransactionType = transType;
            if (!IsCardTransType(transType)) return;
            fields.processSwipe(fields.AccountData);
            if (transType == "DebitSale" && CommunicationFields.InTestMode && ConfigFields.isMivoNoNet())
            {
                fields.TransType = "CreditSale";
                fields.wasTestDebit = true;
            }
        }

        /// <summary>
        /// Sends the prepared card request (a void by UniqueTransRef) and returns the result as a
        /// Results element. A check (ACH) goes to the gateway and its result text comes back;
        /// a gift, run by ProcessGift, is returned as it stands.
        /// </summary>
        public string GetXmlRequest(string transType)
        {
            if (Trans.isACH(transType)) return ServicesRunCheck(transType);
            if (transType == "Void") GenericVoid();
            else if (IsCardTransType(transType)) ProcessIt(TransFields.AccountData, TransFields.ApprovalNumber, false);

            var doc = new XmlDocument();
            var results = doc.CreateElement("Results");
            doc.AppendChild(results);
            var r = ResultsFields;
            results.SetAttribute("ResultStatus", r.ResultStatus ? "true" : "false");
            results.SetAttribute("ResultMessage", r.ResultMessage);
            results.SetAttribute("TransactionType", r.TransactionType);
            results.SetAttribute("UniqueTransID", r.UniqueTransID);
            results.SetAttribute("ApprovalNumberResult", r.ApprovalNumberResult);
            results.SetAttribute("AmountProcessed", r.AmountProcessed.FormatAsAmount());
            return doc.OuterXml;
        }

        /// <summary>
        /// After the transaction: asks the card device for the signature an approved credit
        /// needs (and waits for it); true when one was captured. isProcessing ends false.
        /// </summary>
        public bool GetSignatureAfterTransaction(ref bool isProcessing)
        {
            try
            {
                return CardSignatureDue() && TheDevice.RequestSignature();
            }
            finally
            {
                isProcessing = false;
            }
        }

        #endregion

        #region Card transaction helpers

        private void CardCommand(string transType)
        {
            TransFields.TransType = transType;
            if (ConfigFields.IsRapidConnect())
                ShowEmvScreen();
            else if (ConfigFields.isMivoNoNet() && !Trans.isDebit(transType) && !string.IsNullOrWhiteSpace(Customer.CustomerRef))
                ChargeCustomerCard();
            else
                ShowCardScreen(c => c.GetInstance<IBritetecScreen>().ShowDialog());
            FinishCardCommand();
        }

        /// <summary>The work left once the screen closed (PostAction, e.g. saving the card) and a result that says what ran.</summary>
        private void FinishCardCommand()
        {
            var postAction = PostAction;
            PostAction = null;
            postAction?.Invoke();
            if (string.IsNullOrWhiteSpace(ResultsFields.TransactionType)) ResultsFields.TransactionType = TransFields.TransType;
            if (!ResultsFields.ResultStatus && string.IsNullOrWhiteSpace(ResultsFields.ResultMessage)) ResultsFields.ResultMessage = "Cancelled";
        }

        /// <summary>The credit-or-debit dialog (IDebitCreditSelectionViewModel); true when the customer chose debit.</summary>
        private static bool CardDebitChosen()
        {
            var debit = false;
            ShowCardScreen(c =>
            {
                using (var dialog = c.GetInstance<IBritetecDialog>())
                {
                    var selection = dialog.SetViewModel<IDebitCreditSelectionViewModel>();
                    dialog.ShowDialog();
                    debit = selection.TransactionType == TransactionType.DebitSale;
                }
            });
            return debit;
        }

        /// <summary>The EMV screen, after the setup's pad is loaded: its view model decides its steps from the pad as it is built.</summary>
        private void ShowEmvScreen()
        {
            PrepareDevice();
            ShowCardScreen(c => c.GetInstance<IProcessEMV>().ShowDialog());
        }

        /// <summary>Shows a window resolved in its own container scope, on an STA thread, until it closes; a failure is logged.</summary>
        private static void ShowCardScreen(Action<Container> show)
        {
            ThreadGuard.RunSta(() =>
            {
                using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                    show(IOC.Kernel.Container);
            });
        }

        /// <summary>
        /// A known customer: the customer screen offers the saved payment methods. The one chosen
        /// is charged in the vault; a one-time transaction goes to the card screen; a cancelled
        /// screen leaves the result cancelled.
        /// </summary>
        private void ChargeCustomerCard()
        {
            PaymentMethod method = null;
            var oneTime = false;
            ShowCardScreen(c =>
            {
                c.GetInstance<ICustomerTransaction>().ShowDialog();
                var choice = c.GetInstance<CustomerTransactionModel>();
                method = choice.SelectedPaymentMethod;
                oneTime = choice.IsOneTimeTransaction;
            });
            if (oneTime)
            {
                ShowCardScreen(c => c.GetInstance<IBritetecScreen>().ShowDialog());
                return;
            }
            if (method == null) return;
            var isAch = !string.IsNullOrWhiteSpace(method.Account);
            var command = CardGatewayCommand(TransFields.TransType, false, isAch);
            if (command == null)
            {
                CardResult(false, TransFields.TransType + " cannot be run on a saved payment method.");
                return;
            }
            try
            {
                var response = Customer.runCustomerTransaction(Customer.CustomerRef, new CustomerTransactionRequest { Details = CardGatewayDetails(false) }, command, method.MethodID);
                Customer.PaymentID = method.MethodID;
                CardGatewayResult(response, isAch ? method.Account : method.CardNumber, "Token");
            }
            catch (Exception e)
            {
                ResultsFields.setException(e);
            }
        }

        /// <summary>The USAePay service plug-in, connected with the setup's source key and PIN (Hatzfana-encoded) and test mode.</summary>
        private IUsaEpayService CardGateway()
        {
            if (_cardGateway == null)
                _cardGateway = BritetecHAL.BritetecHal.LoadService(HardwareLibrary.Customer.SERVICE_DLL, HardwareLibrary.Customer.SERVICE_TYPE);
            _cardGateway.Connect(Hatzfana.iHatzfen(CommunicationFields.UserName), Hatzfana.iHatzfen(CommunicationFields.UserPassword), CommunicationFields.InTestMode);
            return _cardGateway;
        }

        /// <summary>The gateway command of a type; a return or void with a reference and no card runs on that reference. Null when the gateway has none.</summary>
        private static string CardGatewayCommand(string transType, bool byReference, bool isAch = false)
        {
            switch (transType)
            {
                case "CreditSale":
                case "DebitSale":
                    return isAch ? "check:sale" : "cc:sale";
                case "CreditAuth":
                    return isAch ? null : "cc:authonly";
                case "CreditReturn":
                case "DebitReturn":
                    return isAch ? "check:credit" : byReference ? "cc:refund" : "cc:credit";
                case "Void":
                    return "cc:void";
                default:
                    return null;
            }
        }

        private TransactionDetail CardGatewayDetails(bool byReference)
        {
            var fields = TransFields;
            return new TransactionDetail
            {
                Amount = fields.AmountTotal,
                AmountSpecified = fields.AmountTotal > 0,
                Description = fields.TransType,
                Invoice = fields.TransactionReference,
                RefNum = byReference ? fields.UniqueTransRef : null
            };
        }

        /// <summary>MivoNo.net's gateway: the USAePay service runs the card (or the reference of a void or card-less return).</summary>
        private bool RunOnCardGateway()
        {
            var fields = TransFields;
            if (!ConfigFields.isMivoNoNet())
                return CardResult(false, "The " + ConfigFields.Processor + " processor does not run card transactions here.");
            var cardNumber = string.IsNullOrEmpty(fields.acct) ? fields.AccountData : fields.acct;
            var byReference = fields.TransType == "Void" || (string.IsNullOrWhiteSpace(cardNumber) && !string.IsNullOrWhiteSpace(fields.UniqueTransRef));
            var command = CardGatewayCommand(fields.TransType, byReference);
            if (command == null) return CardResult(false, fields.TransType + " is not available on the gateway.");
            var card = byReference ? null : new CreditCardData
            {
                CardNumber = cardNumber,
                CardExpiration = fields.AccountExpirationDate,
                CardCode = fields.CVVNumber,
                AvsStreet = fields.BillingStreetAddress,
                AvsZip = fields.BillingZip,
                CardHolder = fields.BillingName
            };
            try
            {
                var response = CardGateway().runTransaction(command, card, CardGatewayDetails(byReference));
                return CardGatewayResult(response, card?.CardNumber, byReference ? "Token" : fields.isSwipe ? "Swiped" : "Keyed");
            }
            catch (Exception e)
            {
                Log.log("Exception in EasyIntegrator.RunOnCardGateway : " + e.Message, Verbosity.Exceptions);
                ResultsFields.setException(e);
                return false;
            }
        }

        private void SaveCardOnCardGateway()
        {
            var fields = TransFields;
            if (string.IsNullOrEmpty(fields.acct)) fields.processSwipe(fields.AccountData);
            try
            {
                var token = CardGateway().saveCard(new CreditCardData
                {
                    CardNumber = fields.acct, CardExpiration = fields.AccountExpirationDate, CardCode = fields.CVVNumber,
                    AvsStreet = fields.BillingStreetAddress, AvsZip = fields.BillingZip, CardHolder = fields.BillingName
                });
                var saved = !string.IsNullOrEmpty(token?.CardRef);
                SetCardResults(new ResultsFields(this)
                {
                    ResultStatus = saved,
                    ResultMessage = saved ? "Success" : "Failed",
                    TransactionType = "CreditSaveCard",
                    UniqueTransID = token?.CardRef ?? "",
                    AccountCardType = CardTypeParser.ParseUsaEpayCardType(token?.CardType),
                    MaskedAccount = fields.acct.MaskAccountNumber(),
                    AccountExpiryDate = fields.AccountExpirationDate,
                    BillingName = fields.BillingName,
                    AccountEntryMethod = "Keyed"
                });
            }
            catch (Exception e)
            {
                ResultsFields.setException(e);
            }
        }

        /// <summary>The gateway's answer as the result (the account masked); a declined or failed one carries no reference.</summary>
        private bool CardGatewayResult(TransactionResponse response, string account, string entryMethod)
        {
            var fields = TransFields;
            var approved = response.ResultCode == CARD_APPROVED;
            return SetCardResults(new ResultsFields(this)
            {
                ResultStatus = approved,
                ResultMessage = approved || string.IsNullOrWhiteSpace(response.Error) ? response.Result : response.Error,
                TransactionType = fields.TransType,
                UniqueTransID = approved ? response.RefNum : "",
                ApprovalNumberResult = response.AuthCode ?? "",
                AmountProcessed = approved ? fields.AmountTotal : 0m,
                AmountTipped = approved ? fields.AmountTip : 0m,
                AVSResponseCode = response.AvsResultCode ?? "",
                AVSResponseText = response.AvsResult ?? "",
                CVVResponseCode = response.CardCodeResultCode ?? "",
                CVVResponseText = response.CardCodeResult ?? "",
                MaskedAccount = account.MaskAccountNumber() ?? "",
                AccountCardType = string.IsNullOrEmpty(account) ? fields.AccountCardType : account.GetCardType(true),
                AccountExpiryDate = fields.AccountExpirationDate,
                AccountEntryMethod = entryMethod,
                BillingName = fields.BillingName,
                ComputerDateTime = DateTime.UtcNow
            });
        }

        /// <summary>
        /// The card device runs TransFields (DoTransaction); its payment response (MP200, PAX,
        /// Clover) becomes the result, as the EMV screen takes it. Waits up to the setup's EI
        /// timeout.
        /// </summary>
        private bool RunOnCardDevice()
        {
            var key = new object();
            using (var done = new ManualResetEventSlim())
            {
                void Take(Action fill)
                {
                    if (done.IsSet) return;
                    fill();
                    done.Set();
                }
                MessageBus.Receive<Mp200PaymentResponse>(key, r => Take(() => CardDeviceResult(r)));
                MessageBus.Receive<PosLinkPaymentResponse>(key, r => Take(() => CardDeviceResult(r)));
                MessageBus.Receive<CloverPaymentResponse>(key, r => Take(() => CardDeviceResult(r)));
                try
                {
                    TheDevice.DoTransaction();
                    if (!done.Wait(TimeSpan.FromSeconds(Math.Max(1, CommunicationFields.EiTimeout))))
                        return CardResult(false, "No response from device");
                }
                catch (Exception e)
                {
                    Log.log("Exception in EasyIntegrator.RunOnCardDevice : " + e.Message, Verbosity.Exceptions);
                    ResultsFields.setException(e);
                    return false;
                }
                finally
                {
                    MessageBus.UnRegister(key);
                }
            }
            return ResultsFields.ResultStatus;
        }

        private void CardDeviceResult(Mp200PaymentResponse response)
        {
            var approved = response.ResultStatus;
            SetCardResults(new ResultsFields(this)
            {
                AccountCardType = response.CardType ?? "",
                MaskedAccount = response.MaskedAccountNum ?? "",
                AmountProcessed = StaticMethods.ParseDecimal(response.AuthAmount) / 100m,
                ApprovalNumberResult = response.AuthCode ?? "",
                AVSResponseCode = response.AvsResponseCode ?? "",
                AVSResponseText = response.AvsResponseText ?? "",
                CVVResponseCode = response.CvResponseCode ?? "",
                CVVResponseText = response.CvResponseText ?? "",
                ResultStatus = approved,
                ResultMessage = response.ResultText ?? "",
                TransactionType = TransFields.TransType,
                ComputerDateTime = DateTime.UtcNow,
                Route = RouteInformation.Device.ToString(),
                AccountEntryMethod = response.CardEntryMode ?? "",
                UniqueTransID = approved ? response.RefNum ?? "" : "",
                BatchNumber = response.BatchNumber ?? "",
                AmountTipped = StaticMethods.ParseDecimal(response.TipAmount)
            });
            TransFields.TransactionReference = response.RefNum;
        }

        private void CardDeviceResult(PosLinkPaymentResponse response)
        {
            var extData = response.ExtData.ParseExtData();
            var approved = (response.ResultCode == "000000" || response.ResultCode == "000002") && (response.ResultTxt ?? "").ToLower().Contains("approved")
                           || response.ResultTxt == "OK-PAX" || response.DuplicateTransaction;
            SetCardResults(new ResultsFields(this)
            {
                AccountCardType = CardTypeParser.ParseS80CardType(response.CardType),
                MaskedAccount = string.IsNullOrWhiteSpace(response.BogusAccountNum) ? "" : "************" + response.BogusAccountNum,
                AmountProcessed = StaticMethods.ParseDecimal(response.ApprovedAmount) / 100m,
                ApprovalNumberResult = response.AuthCode ?? "",
                AVSResponseCode = response.AvsResponse ?? "",
                AVSResponseText = AvsMapper.GetAvsMessage(response.AvsResponse),
                CVVResponseCode = response.CvResponse ?? "",
                CVVResponseText = CvsMapper.GetCvsMessage(response.CvResponse),
                ResultStatus = approved,
                ResultMessage = string.IsNullOrWhiteSpace(response.Message) ? response.ResultTxt ?? "" : response.Message,
                BillingName = extData.BillingName ?? "",
                UniqueTransID = !approved ? "" : string.IsNullOrWhiteSpace(extData.Token) || !response.UseShortToken ? response.RefNum : $"PAX_{response.RefNum}|TA_{extData.Token}",
                AccountExpiryDate = extData.ExpDate ?? "",
                AmountCashBack = extData.CashBackAmount / 100m,
                AmountBalance = extData.AmountDue / 100m,
                AmountTipped = extData.TipAmount / 100m,
                AID = extData.AID,
                TVR = extData.TVR,
                TSI = extData.TSI,
                CVMCode = extData.CVM,
                CardHolderVerificationMethod = extData.CVM.GetFriendlyCVM(),
                Signature = response.Signature ?? "",
                TransactionType = (response.IsFsa ? "Fsa" : "") + TransFields.TransType,
                AccountEntryMethod = response.IsTokenTransaction || TransFields.TransType == "Void" || TransFields.TransType == "CreditAddTip" ? "Token"
                    : extData.EntryMethod == 1 ? "Swiped" : extData.EntryMethod == 2 ? "Contactless" : extData.EntryMethod == 4 ? "Chipped" : extData.EntryMethod == 5 ? "EMVFallback" : "Keyed",
                DeviceBatchNumber = response.DeviceBatchNumber,
                ComputerDateTime = DateTime.UtcNow,
                Route = RouteInformation.Device.ToString(),
                MerchantId = response.MerchantId,
                TokenSaved = response.TokenSaved,
                DuplicateTransaction = response.DuplicateTransaction,
                DeviceIPAddress = response.IPAddress,
                PaxGlobalUID = response.PaxGlobalUID,
                First6Digits = response.First6Digits
            });
        }

        private void CardDeviceResult(CloverPaymentResponse response)
        {
            var approved = (response.ResultTxt ?? "").Contains("APPROVED") || response.ResultTxt == "ALREADY VOIDED";
            string entry;
            switch (response.EntryMethod)
            {
                case 1: case 5: case 9: entry = "Keyed"; break;
                case 2: entry = "Voice"; break;
                case 3: entry = "Token"; break;
                case 6: entry = "Chipped"; break;
                case 7: case 8: entry = "Contactless"; break;
                case 0: case 4: entry = "Swiped"; break;
                default: entry = ""; break;
            }
            SerialNumberDeviceInfo.SerialNumber = response.SerialNumber;
            SetCardResults(new ResultsFields(this)
            {
                AccountCardType = CardTypeParser.ParseCloverCardType(response.CardType),
                MaskedAccount = string.IsNullOrWhiteSpace(response.Last4DigitsAccountNumber) ? "" : "************" + response.Last4DigitsAccountNumber,
                AmountProcessed = StaticMethods.ParseDecimal(response.ApprovedAmount) / 100m,
                ApprovalNumberResult = response.AuthCode ?? "",
                AVSResponseCode = response.AvsResponse ?? "",
                AVSResponseText = response.AvsResponse ?? "",
                CVVResponseCode = response.CvResponse ?? "",
                CVVResponseText = CvsMapper.GetCvsMessage(response.CvResponse),
                ResultStatus = approved,
                ResultMessage = string.IsNullOrWhiteSpace(response.Message) ? response.ResultTxt ?? "" : response.Message,
                BillingName = response.BillingName ?? "",
                UniqueTransID = !approved ? "" : string.IsNullOrWhiteSpace(response.Token) ? "CLOVER_" + response.RefNum + "|" + response.SerialNumber : $"CLOVER_{response.RefNum}|TA_{response.Token}",
                AccountExpiryDate = response.AccountExpiryDate ?? "",
                AmountCashBack = response.CashbackAmount / 100m,
                AmountBalance = response.AmountDue / 100m,
                Signature = response.Signature ?? "",
                TransactionType = TransFields.TransType,
                AccountEntryMethod = response.IsTokenTransaction ? "Token" : entry,
                DeviceBatchNumber = response.DeviceBatchNumber ?? "",
                TokenSaved = response.TokenSaved,
                DeviceIPAddress = response.IPAddress ?? "",
                Route = RouteInformation.Device.ToString(),
                AmountTipped = StaticMethods.ParseDecimal(response.TipAmount) / 100m,
                First6Digits = response.First6DigitsAccountNumber ?? "",
                CloverPaymentID = response.CloverPaymentID ?? "",
                AID = response.AID,
                DuplicateTransaction = response.DuplicateTransaction,
                CardHolderVerificationMethod = response.CVM
            });
        }

        /// <summary>
        /// Fills the request's result with r, in place (the screens keep the result object they
        /// read before a step), and remembers an approved card for the duplicate check.
        /// </summary>
        private bool SetCardResults(ResultsFields r)
        {
            foreach (var property in typeof(IResultsFields).GetProperties())
                property.SetValue(ResultsFields, property.GetValue(r));
            var fields = TransFields;
            if (r.ResultStatus && !string.IsNullOrEmpty(fields.acct))
                _lastApprovedCard = (fields.TransType, fields.acct, fields.AmountTotal, DateTime.Now);
            return r.ResultStatus;
        }

        /// <summary>True when a card device is there for the transaction: not IgnoreDevice, and the pad the request's setup selects loaded (PrepareDevice keeps an unchanged one, drops another).</summary>
        private bool CardDeviceReady()
        {
            if (IgnoreDevice) return false;
            PrepareDevice();
            return TheDevice != null;
        }

        private bool CardResult(bool status, string message)
        {
            ResultsFields.ResultStatus = status;
            ResultsFields.ResultMessage = message;
            ResultsFields.TransactionType = TransFields.TransType;
            return status;
        }

        private bool CardSignatureDue()
        {
            return ResultsFields.ResultStatus && TheDevice != null && !IgnoreDevice && !SilentDevice && TheDevice.DisplaySignature &&
                   IsSignedCardCredit(ResultsFields.TransactionType) && string.IsNullOrEmpty(ResultsFields.Signature);
        }

        private static bool IsSignedCardCredit(string transType) =>
            transType == "CreditSale" || transType == "CreditAuth" || transType == "CreditForce";

        private static bool IsCardTransType(string transType) =>
            transType == "Void" || Trans.isCredit(transType) || Trans.isDebit(transType);

        private static string CardLast4(string account) => account.Length > 4 ? account.Substring(account.Length - 4) : account;

        #endregion
    }
}
