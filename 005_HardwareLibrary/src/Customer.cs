using System;
using System.Collections.Generic;
using System.Linq;
using Messaging;
using Messaging.Messages;
using RentaLia.Interfaces;
using SimpleInjector.Lifestyles;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;
using ThreadGuard = RentaLia.Interfaces.Utilities.ThreadGuard;

namespace HardwareLibrary
{
    /// <summary>
    /// The customer vault (ICustomer) over the vault web service (IUsaEpayService). The POS's
    /// CustomerRef is the vault's customer number. The service is loaded from the Devices folder
    /// (UsaEpayService.dll) the first time it is needed and connected with the setup's gateway
    /// credentials; the POS commands report their outcome in the hub's ResultsFields.
    /// </summary>
    public class Customer : ICustomer
    {
        public const string SERVICE_DLL = "UsaEpayService.dll";
        public const string SERVICE_TYPE = "UsaEpayService.UsaEpayVault";
        /// <summary>The amount authorised to check a card before it is saved.</summary>
        private const decimal PRE_AUTH_AMOUNT = 0.05m;
        private const string AUTH_ONLY = "AuthOnly";
        private const string APPROVED = "A";

        private readonly IEasyIntegrator _easyIntegrator;
        private IUsaEpayService _service;
        /// <summary>The credentials and mode the service was connected with; null before Connect.</summary>
        private string _connectedAs;

        /// <summary>The request's customer: its CustomerFields element's CustomerRef.</summary>
        public string CustomerRef { get => customerFields.CustomerRef ?? ""; set => customerFields.CustomerRef = value; }
        /// <summary>The request's payment method: its CustomerFields element's PaymentID.</summary>
        public string PaymentID { get => customerFields.PaymentID ?? ""; set => customerFields.PaymentID = value; }
        public CustomerObject CustomerObject { get; private set; }
        public CustomerFields customerFields { get; set; } = new CustomerFields();
        public SecurityFields securityFields { get; } = new SecurityFields();
        public bool IsFake { get; private set; }
        public string METHODTYPE_ACH => "ACH";
        public string METHODTYPE_CREDITCARD => "CreditCard";

        public Customer(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
        }

        /// <summary>The vault service; loaded (BritetecHal.LoadService) on first use unless one is set.</summary>
        public IUsaEpayService Service
        {
            get => _service ?? (_service = BritetecHAL.BritetecHal.LoadService(SERVICE_DLL, SERVICE_TYPE));
            set { _service = value; _connectedAs = null; }
        }

        /// <summary>The service, connected with the hub's credentials (again when the request's setup brings others).</summary>
        private IUsaEpayService Vault
        {
            get
            {
                if (_connectedAs != Account(_easyIntegrator.CommunicationFields)) setConnectionParams(_easyIntegrator.CommunicationFields);
                return Service;
            }
        }

        #region Setup

        /// <summary>Connects with the gateway source key and PIN of the setup (kept Hatzfana-encoded) and its test mode.</summary>
        public void setConnectionParams(ICommunicationFields communicationFields)
        {
            Service.Connect(Hatzfana.iHatzfen(communicationFields.UserName), Hatzfana.iHatzfen(communicationFields.UserPassword), communicationFields.InTestMode);
            _connectedAs = Account(communicationFields);
        }

        private static string Account(ICommunicationFields fields) => fields.UserName + "|" + fields.UserPassword + "|" + fields.InTestMode;

        /// <summary>
        /// True when the vault takes the setup's credentials (Connect refuses unknown ones).
        /// Unless quietly, a failure is shown.
        /// </summary>
        public bool TestAccount(bool quietly)
        {
            try
            {
                setConnectionParams(_easyIntegrator.CommunicationFields);
                return true;
            }
            catch (Exception e)
            {
                _easyIntegrator.Log.log("Customer.TestAccount : " + e.Message, Verbosity.Exceptions);
                if (!quietly) MessageBus.Send(new ShowAlertMessage { Message = "The customer vault refused the account: " + e.Message });
                return false;
            }
        }

        #endregion

        #region POS commands

        public void UpdatePayments(string customerRef)
        {
            if (!Load(customerRef)) return;
            ShowScreen();
            _easyIntegrator.ResultsFields.ResultStatus = true;
        }

        public void AddCheckPayment(string customerRef)
        {
            if (!Load(customerRef)) return;
            _easyIntegrator.ResultsFields.ResultStatus = ShowScreen();
        }

        public void AddCreditPayment(string customerRef)
        {
            if (!Load(customerRef)) return;
            _easyIntegrator.ResultsFields.ResultStatus = ShowScreen();
        }

        /// <summary>
        /// Writes the request's customer fields that are filled in (name, company, address, phone,
        /// e-mail) to the vault; with recurring billing on in the setup, the recurring-payments
        /// window follows and its answer is the result.
        /// </summary>
        public bool UpdateCustomer(string customerRef)
        {
            if (!Load(customerRef)) return false;
            return Run(() =>
            {
                var fields = new List<FieldValue>();
                void Add(string field, string value)
                {
                    if (!string.IsNullOrWhiteSpace(value)) fields.Add(new FieldValue { Field = field, Value = value });
                }
                Add("FirstName", customerFields.FirstName);
                Add("LastName", customerFields.LastName);
                Add("Company", customerFields.Company);
                Add("Address", customerFields.Street);
                Add("City", customerFields.City);
                Add("State", customerFields.State);
                Add("Zip", customerFields.Zip);
                Add("Phone", customerFields.Phone);
                Add("Email", customerFields.Email);
                if (fields.Count > 0) quickUpdate(fields, customerRef);

                var saved = true;
                if (_easyIntegrator.ConfigFields.Recurring)
                {
                    MessageBus.Send(new CloseProgressWindow());
                    ThreadGuard.RunSta(() =>
                    {
                        using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                        using (var window = IOC.Kernel.Container.GetInstance<IRecurringPayments>())
                            saved = window.ShowDialog() == true;
                    });
                }
                return Result(saved, saved ? "Customer Updated" : "Customer Not Updated");
            });
        }

        public bool DeleteCustomer(string customerRef)
        {
            CustomerRef = customerRef;
            return Run(() =>
            {
                var deleted = Vault.deleteCustomer(customerRef);
                if (deleted) CustomerObject = null;
                return Result(deleted, deleted ? "Customer Deleted" : "Customer Not Deleted");
            });
        }

        public bool DeletePayment(string customerRef, string paymentId)
        {
            CustomerRef = customerRef;
            return Run(() =>
            {
                var deleted = Vault.deleteCustomerPaymentMethod(customerRef, paymentId);
                return Result(deleted, deleted ? "Payment " + paymentId + " Deleted" : "Payment Not Deleted");
            });
        }

        /// <summary>
        /// Asks for the card's new expiry date (MMYY) in the expiration-date dialog and stores it
        /// on the payment method. False when the dialog is cancelled or the method is not the
        /// customer's card.
        /// </summary>
        public bool UpdateExpirationDate(string customerRef, string paymentId)
        {
            if (!Load(customerRef)) return false;
            return Run(() =>
            {
                var method = CustomerObject.PaymentMethods.FirstOrDefault(m => m.MethodID == paymentId);
                if (method == null) return Result(false, "Payment " + paymentId + " Not Found");

                string expiration = null;
                MessageBus.Send(new CloseProgressWindow());
                ThreadGuard.RunSta(() =>
                {
                    using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                    using (var dialog = IOC.Kernel.Container.GetInstance<IBritetecDialog>())
                    {
                        var viewModel = dialog.SetViewModel<IUpdateExpirationDateDialogViewModel>();
                        if (dialog.ShowDialog() == true) expiration = viewModel.ExpirationDate;
                    }
                });
                if (string.IsNullOrWhiteSpace(expiration)) return Result(false, "Cancelled");

                method.CardExpiration = ToGatewayExpiration(expiration);
                var updated = updatePaymentMethod(method, false);
                if (updated) _easyIntegrator.ResultsFields.AccountExpiryDate = expiration;
                return Result(updated, updated ? "Expiration Date Updated" : "Expiration Date Not Updated");
            });
        }

        #endregion

        #region Vault operations

        /// <summary>Loads the customer into CustomerObject (null when the vault has none) and returns it.</summary>
        public CustomerObject getCustomerObject(string customerRef)
        {
            CustomerObject = Vault.getCustomer(customerRef);
            return CustomerObject;
        }

        /// <summary>Adds the method to the current customer; a card's MMYY expiry is sent as the vault's yyyy-MM.</summary>
        public string addCustomerPaymentMethod(PaymentMethod paymentMethod, bool makeDefault, bool verify)
        {
            if (!string.IsNullOrEmpty(paymentMethod.CardExpiration))
                paymentMethod.CardExpiration = ToGatewayExpiration(paymentMethod.CardExpiration);
            return Vault.addCustomerPaymentMethod(CustomerRef, paymentMethod, makeDefault, verify);
        }

        public bool updatePaymentMethod(PaymentMethod paymentMethod, bool verify)
        {
            return Vault.updateCustomerPaymentMethod(paymentMethod, verify);
        }

        public void deletePaymentMethod(string methodId)
        {
            Vault.deleteCustomerPaymentMethod(CustomerRef, methodId);
            getCustomerObject(CustomerRef);
        }

        /// <summary>Makes the method the customer's default (SecondarySort "0") and the request's PaymentID.</summary>
        public void setAsDefault(string methodId)
        {
            var method = CustomerObject?.PaymentMethods.FirstOrDefault(m => m.MethodID == methodId);
            if (method == null) return;
            method.SecondarySort = "0";
            if (Vault.updateCustomerPaymentMethod(method, false)) PaymentID = methodId;
            getCustomerObject(CustomerRef);
        }

        /// <summary>
        /// The default method of the loaded customer (SecondarySort "0", else the first): its id,
        /// card type (CK for a bank account) and masked number, also kept as the result's
        /// safeMaskedAccount. The values stay as given when the customer has no method.
        /// </summary>
        public void getDefaultPayment(ref string paymentId, ref string cardType, ref string paymentInfo)
        {
            var methods = CustomerObject?.PaymentMethods ?? new PaymentMethod[0];
            var method = methods.FirstOrDefault(m => m.SecondarySort == "0") ?? methods.FirstOrDefault();
            if (method == null) return;
            var isAch = !string.IsNullOrWhiteSpace(method.Account);
            paymentId = method.MethodID;
            cardType = isAch ? "CK" : StaticMethods.CustomerCardType(method.CardType);
            paymentInfo = StaticMethods.MaskAndTruncate(isAch ? method.Account : method.CardNumber);
            _easyIntegrator.ResultsFields.safeMaskedAccount = paymentInfo;
        }

        public void quickUpdate(List<FieldValue> fields, string customerRef)
        {
            if (!Vault.quickUpdateCustomer(customerRef, fields.ToArray()))
                throw new InvalidOperationException("The customer vault did not update customer " + customerRef);
            getCustomerObject(customerRef);
        }

        public TransactionResponse runCustomerTransaction(string custNum, CustomerTransactionRequest request, string command, string methodId)
        {
            request.Command = command;
            return Vault.runCustomerTransaction(custNum, methodId, request);
        }

        /// <summary>
        /// Authorises a small amount on the card to check it, the answer going to ResultsFields
        /// (reference, approval, AVS and CVV); the caller voids it. IsFake is set when the gateway
        /// approved without a transaction reference, so nothing real was authorised.
        /// </summary>
        public bool preAuth(string account, string expiration, string street, string zip, string cvv, string name)
        {
            IsFake = false;
            var results = _easyIntegrator.ResultsFields;
            try
            {
                var response = Vault.runTransaction(AUTH_ONLY,
                    new CreditCardData { CardNumber = account, CardExpiration = expiration, CardCode = cvv, AvsStreet = street, AvsZip = zip, CardHolder = name },
                    new TransactionDetail { Amount = PRE_AUTH_AMOUNT, AmountSpecified = true, Description = "Card check" });
                var approved = response.ResultCode == APPROVED;
                results.ResultStatus = approved;
                results.ResultMessage = approved ? response.Result : string.IsNullOrWhiteSpace(response.Error) ? response.Result : response.Error;
                results.UniqueTransID = response.RefNum;
                results.ApprovalNumberResult = response.AuthCode;
                results.AVSResponseCode = response.AvsResultCode;
                results.AVSResponseText = response.AvsResult;
                results.CVVResponseCode = response.CardCodeResultCode;
                results.CVVResponseText = response.CardCodeResult;
                IsFake = approved && (string.IsNullOrWhiteSpace(response.RefNum) || response.RefNum == "0");
                return approved;
            }
            catch (Exception e)
            {
                results.setException(e);
                return false;
            }
        }

        public CreditCardToken saveCard(string expiration, string cardNumber, string cvv, string zip, string street)
        {
            return Vault.saveCard(new CreditCardData { CardNumber = cardNumber, CardExpiration = expiration, CardCode = cvv, AvsZip = zip, AvsStreet = street });
        }

        #endregion

        /// <summary>The vault's expiry form yyyy-MM of MMYY (or MM/YY); other text is kept.</summary>
        public static string ToGatewayExpiration(string expiration)
        {
            var digits = new string((expiration ?? "").Where(char.IsDigit).ToArray());
            return digits.Length == 4 && expiration.Length <= 5 ? "20" + digits.Substring(2, 2) + "-" + digits.Substring(0, 2) : expiration;
        }

        /// <summary>Loads the customer of the request; false, with the reason in ResultsFields, when it cannot.</summary>
        private bool Load(string customerRef)
        {
            CustomerRef = customerRef;
            return Run(() => getCustomerObject(customerRef) != null || Result(false, "Customer " + customerRef + " Not Found"));
        }

        /// <summary>Opens the transaction screen of the request's TransType and returns its answer.</summary>
        internal static bool ShowScreen()
        {
            var answer = false;
            MessageBus.Send(new CloseProgressWindow());
            ThreadGuard.RunSta(() =>
            {
                using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                {
                    var screen = IOC.Kernel.Container.GetInstance<IBritetecScreen>();
                    screen.ShowDialog();
                    answer = screen.DialogResult == true;
                }
            });
            return answer;
        }

        private bool Result(bool status, string message)
        {
            _easyIntegrator.ResultsFields.ResultStatus = status;
            _easyIntegrator.ResultsFields.ResultMessage = message;
            return status;
        }

        private bool Run(Func<bool> operation)
        {
            try
            {
                return operation();
            }
            catch (Exception e)
            {
                _easyIntegrator.Log.log("Exception in Customer : " + e.Message, Verbosity.Exceptions);
                _easyIntegrator.ResultsFields.setException(e);
                return false;
            }
        }
    }
}
