// Part of the terminal SDK stand-in (not the vendor's SDK): the card terminal itself, kept in
// memory for the life of the process, one per address (host:port, or USB device). It reads its test
// card, takes payments (sale, auth, pre-auth) from the amounts in each request, asks the POS to
// confirm likely duplicates and offline payments and to check signatures, and keeps what it did so
// that lookups, voids, refunds, tip adjusts and captures find the payments later.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using com.clover.remotepay.sdk;
using com.clover.remotepay.transport;
using com.clover.sdk.v3.base_;
using com.clover.sdk.v3.payments;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloverSdk.StandIn
{
    /// <summary>
    /// Terminals are kept in a static dictionary keyed by address, and each one guards its own
    /// state with _gate. At most one payment is under way at a time: StartPayment builds it, and
    /// Advance moves it through POS confirmation and signature checking to approval. The POS
    /// answers through AcceptPayment, RejectPayment and the signature callbacks, which call Advance
    /// again. Approved payments go into a list that the void, refund, tip adjust and capture
    /// methods search newest first. Every answer goes out through Notify after _gate is released.
    /// </summary>
    internal enum PaymentKind
    {
        Sale,
        Auth,
        PreAuth
    }

    /// <summary>A payment the terminal holds, with what was done to it since.</summary>
    internal sealed class StoredPayment
    {
        public Payment Payment;
        public PaymentKind Kind;
        public long Refunded;
        public bool Captured;
    }

    /// <summary>A payment under way that waits for the POS (confirmation or signature check).</summary>
    internal sealed class PendingPayment
    {
        public StandInConnector Origin;
        public PaymentKind Kind;
        public TransactionRequest Options;
        public Payment Payment;
        public List<Challenge> Challenges;
        public bool Confirmed;
        public bool SignatureWanted;
        public Signature2 Signature;
        public bool SignatureChecked;
        public bool AwaitingConfirmation;
        public bool AwaitingSignature;
    }

    internal sealed class Terminal
    {
        private static readonly Dictionary<string, Terminal> Terminals = new Dictionary<string, Terminal>();

        private readonly object _gate = new object();
        private readonly List<StoredPayment> _payments = new List<StoredPayment>();
        private readonly Dictionary<string, Card> _vault = new Dictionary<string, Card>();
        private readonly Dictionary<string, PendingPayment> _rejected = new Dictionary<string, PendingPayment>();
        private readonly Random _random = new Random();
        private PendingPayment _pending;
        private string _pairingCode;
        private int _stan;
        private int _batch = 1;
        private int _logLevel;
        private string _screen = string.Empty;

        private Terminal(string key, string serial)
        {
            var digest = Sha256Hex("terminal|" + key);
            Serial = string.IsNullOrEmpty(serial) ? "C" + digest.Substring(0, 10) : serial;
            MerchantId = "MID" + digest.Substring(10, 9);
        }

        public string Serial { get; }
        public string MerchantId { get; }

        /// <summary>The terminal at that address, made on first contact.</summary>
        public static Terminal For(string key, string serial)
        {
            lock (Terminals)
            {
                if (!Terminals.TryGetValue(key, out var terminal))
                {
                    terminal = new Terminal(key, serial);
                    Terminals[key] = terminal;
                }
                return terminal;
            }
        }

        #region Pairing

        /// <summary>The token this terminal issues to a POS (derived from its serial, so it holds
        /// across restarts); the given token when it is that one, else null.</summary>
        public string CheckPairing(string token, string posName, string applicationId)
        {
            return token == IssuedToken(posName, applicationId) ? token : null;
        }

        public string StartPairing()
        {
            lock (_gate)
            {
                _pairingCode = _random.Next(0, 1000000).ToString("000000");
                return _pairingCode;
            }
        }

        /// <summary>The clerk typed the code on the terminal: a matching code gets the token.</summary>
        public string FinishPairing(string code, string posName, string applicationId)
        {
            lock (_gate)
            {
                if (code == null || code != _pairingCode) return null;
                _pairingCode = null;
            }
            return IssuedToken(posName, applicationId);
        }

        private string IssuedToken(string posName, string applicationId)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Sha256Hex("pair|" + Serial + "|" + posName + "|" + applicationId).Substring(0, 32)));
        }

        #endregion

        #region Payments

        /// <summary>Starts a sale, auth or pre-auth: reads the card, works out tip and challenges,
        /// then goes on as far as it can without the POS.</summary>
        public void StartPayment(StandInConnector from, PaymentKind kind, BaseTransactionRequest request)
        {
            PendingPayment pending;
            string refusal = null;
            var options = request as TransactionRequest;
            lock (_gate)
            {
                if (_pending != null) refusal = "The device is busy with another transaction";
                else if (request.Amount <= 0) refusal = "The amount must be above zero";
                else if (string.IsNullOrEmpty(request.ExternalId)) refusal = "An external id is required";
                else if (options?.VaultedCard != null && string.IsNullOrEmpty(options.VaultedCard.token)) refusal = "The saved card has no token";

                if (refusal != null)
                {
                    pending = new PendingPayment { Origin = from, Kind = kind };
                }
                else
                {
                    pending = NewPayment(from, kind, request, options);
                    _pending = pending;
                }
            }

            if (refusal != null)
            {
                Deliver(pending, Failure(PaymentResponseFor(kind), ResponseCode.FAIL, refusal));
                return;
            }
            Advance(pending);
        }

        private PendingPayment NewPayment(StandInConnector from, PaymentKind kind, BaseTransactionRequest request, TransactionRequest options)
        {
            Card card;
            CardEntryType entry;
            var offline = options?.ForceOfflinePayment == true;
            if (options?.VaultedCard != null)
            {
                card = _vault.TryGetValue(options.VaultedCard.token, out var saved) ? saved : Card.FromVaulted(options.VaultedCard);
                entry = CardEntryType.VAULTED;
            }
            else
            {
                card = Card.TestCard();
                entry = request.CardNotPresent == true
                    ? (offline ? CardEntryType.OFFLINE_KEYED : CardEntryType.KEYED)
                    : CardEntryType.EMV_CONTACT;
            }

            // Tip: given by the POS, or picked by the customer on screen (the first suggestion, as
            // a percentage of the tippable amount). An auth takes its tip later; a pre-auth at capture.
            long? tip = null;
            if (kind == PaymentKind.Auth) tip = 0;
            if (request is SaleRequest sale)
            {
                if (sale.TipMode == TipMode.ON_SCREEN_BEFORE_PAYMENT)
                {
                    var suggestion = sale.TipSuggestions?.FirstOrDefault();
                    tip = suggestion == null ? 0 : (long)Math.Round((sale.TippableAmount ?? sale.Amount) * suggestion.percentage / 100m);
                }
                else
                {
                    tip = sale.TipAmount ?? 0;
                }
            }

            var payment = new Payment
            {
                id = ExternalIDUtil.GenerateRandomString(13),
                externalPaymentId = request.ExternalId,
                order = new Reference { id = ExternalIDUtil.GenerateRandomString(13) },
                amount = request.Amount,
                tipAmount = tip,
                result = Result.SUCCESS,
                cardTransaction = Describe(card, entry, kind == PaymentKind.PreAuth ? CardTransactionType.PREAUTH : CardTransactionType.AUTH),
                transactionInfo = new TransactionInfo
                {
                    accountSelection = AccountType.CREDIT,
                    reversalStan = ++_stan,
                    merchantIdentifier = MerchantId,
                    batchNumber = _batch.ToString(CultureInfo.InvariantCulture)
                }
            };

            var challenges = new List<Challenge>();
            if (request.DisableDuplicateChecking != true)
            {
                var earlier = _payments.LastOrDefault(s => s.Kind == kind && s.Payment.result == Result.SUCCESS &&
                                                           s.Payment.amount == payment.amount &&
                                                           s.Payment.cardTransaction.last4 == card.Last4 &&
                                                           s.Payment.cardTransaction.cardType == card.Type &&
                                                           LocalTime(s.Payment.createdTime).Date == DateTime.Now.Date);
                if (earlier != null)
                {
                    challenges.Add(new Challenge
                    {
                        type = ChallengeType.DUPLICATE_CHALLENGE,
                        message = string.Format(CultureInfo.InvariantCulture, "A payment of {0:0.00} on the card ending {1} was taken at {2:HH:mm:ss}",
                            earlier.Payment.amount / 100m, card.Last4, LocalTime(earlier.Payment.createdTime))
                    });
                }
            }
            if (offline)
            {
                challenges.Add(new Challenge { type = ChallengeType.OFFLINE_CHALLENGE, message = "The payment is stored offline and sent to the processor later" });
            }

            // A customer who is present signs for a sale or auth above the threshold: on screen (the
            // strokes come with the response) or on paper (the POS checks the paper slip).
            var signatureWanted = options != null && entry == CardEntryType.EMV_CONTACT &&
                                  (options.SignatureEntryLocation == DataEntryLocation.ON_SCREEN || options.SignatureEntryLocation == DataEntryLocation.ON_PAPER) &&
                                  request.Amount + (tip ?? 0) > (options.SignatureThreshold ?? 0);

            return new PendingPayment
            {
                Origin = from,
                Kind = kind,
                Options = options,
                Payment = payment,
                Challenges = challenges,
                Confirmed = challenges.Count == 0 || request.AutoAcceptPaymentConfirmations == true,
                SignatureWanted = signatureWanted,
                Signature = signatureWanted && options.SignatureEntryLocation == DataEntryLocation.ON_SCREEN ? SignaturePad.Sign(payment.id) : null
            };
        }

        /// <summary>Moves a payment on: asks the POS to confirm it, then to check the signature,
        /// then approves it and answers.</summary>
        private void Advance(PendingPayment p)
        {
            Action next;
            lock (_gate)
            {
                if (_pending != p) return;
                p.AwaitingConfirmation = p.AwaitingSignature = false;
                if (!p.Confirmed)
                {
                    p.AwaitingConfirmation = true;
                    var question = new ConfirmPaymentRequest { Payment = p.Payment, Challenges = new List<Challenge>(p.Challenges) };
                    next = () => p.Origin.Notify(l => l.OnConfirmPaymentRequest(question));
                }
                else if (p.SignatureWanted && !p.SignatureChecked && p.Options.AutoAcceptSignature != true)
                {
                    p.AwaitingSignature = true;
                    var question = new VerifySignatureRequest(p.Signature, () => SignatureChecked(p, true), () => SignatureChecked(p, false));
                    next = () => p.Origin.Notify(l => l.OnVerifySignatureRequest(question));
                }
                else
                {
                    _pending = null;
                    p.Payment.createdTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    p.Payment.cardTransaction.extra["cvmResult"] = p.SignatureWanted ? "SIGNATURE" : "NO_CVM";
                    _payments.Add(new StoredPayment { Payment = p.Payment, Kind = p.Kind });
                    var response = PaymentResponseFor(p.Kind);
                    response.Success = true;
                    response.Result = ResponseCode.SUCCESS;
                    response.Message = "Approved";
                    response.Payment = p.Payment;
                    response.Signature = p.Signature;
                    next = () => Deliver(p, response);
                }
            }
            next();
        }

        public void AcceptPayment(Payment payment)
        {
            PendingPayment p;
            lock (_gate)
            {
                p = _pending;
                if (p == null || !p.AwaitingConfirmation || p.Payment.id != payment?.id) return;
                p.Confirmed = true;
            }
            Advance(p);
        }

        /// <summary>The POS turned the payment down; each rejection is answered with a failed
        /// response, also for further challenges of a payment already rejected.</summary>
        public void RejectPayment(Payment payment, Challenge challenge)
        {
            PendingPayment p;
            lock (_gate)
            {
                var id = payment?.id ?? string.Empty;
                if (_pending != null && _pending.AwaitingConfirmation && _pending.Payment.id == id)
                {
                    p = _pending;
                    _pending = null;
                    _rejected[id] = p;
                }
                else if (!_rejected.TryGetValue(id, out p))
                {
                    return;
                }
            }
            Deliver(p, Failure(PaymentResponseFor(p.Kind), ResponseCode.CANCEL, "Payment rejected: " + (challenge?.message ?? string.Empty)));
        }

        private void SignatureChecked(PendingPayment p, bool accepted)
        {
            lock (_gate)
            {
                if (_pending != p || !p.AwaitingSignature) return;
                if (accepted) p.SignatureChecked = true;
                else _pending = null;
            }
            if (accepted) Advance(p);
            else Deliver(p, Failure(PaymentResponseFor(p.Kind), ResponseCode.FAIL, "Signature rejected"));
        }

        /// <summary>Ends the payment waiting for the POS, if any, with a cancelled response.</summary>
        public void Cancel(string reason)
        {
            PendingPayment p;
            lock (_gate)
            {
                p = _pending;
                _pending = null;
            }
            if (p != null) Deliver(p, Failure(PaymentResponseFor(p.Kind), ResponseCode.CANCEL, reason));
        }

        /// <summary>The POS that started the waiting payment went away: the payment is dropped.</summary>
        public void SessionEnded(StandInConnector session)
        {
            lock (_gate)
            {
                if (_pending?.Origin == session) _pending = null;
            }
        }

        public void RetrievePayment(StandInConnector from, string externalPaymentId)
        {
            StoredPayment found;
            lock (_gate)
            {
                found = Find(s => s.Payment.externalPaymentId == externalPaymentId);
            }
            var response = found == null
                ? Failure(new RetrievePaymentResponse(), ResponseCode.FAIL, "No payment with external id " + externalPaymentId)
                : new RetrievePaymentResponse { Success = true, Result = ResponseCode.SUCCESS, Payment = found.Payment };
            from.Notify(l => l.OnRetrievePaymentResponse(response));
        }

        public void VoidPayment(StandInConnector from, VoidPaymentRequest request)
        {
            VoidPaymentResponse response;
            lock (_gate)
            {
                var stored = Find(s => s.Payment.id == request.PaymentId);
                var refusal = Refusal(stored, request.OrderId);
                if (refusal == null && stored.Refunded > 0) refusal = "The payment has refunds";
                if (refusal == null)
                {
                    stored.Payment.result = Result.VOIDED;
                    response = new VoidPaymentResponse { Success = true, Result = ResponseCode.SUCCESS, Message = "Voided", Payment = stored.Payment };
                }
                else
                {
                    response = Failure(new VoidPaymentResponse(), ResponseCode.FAIL, refusal);
                }
            }
            from.Notify(l => l.OnVoidPaymentResponse(response));
        }

        public void RefundPayment(StandInConnector from, RefundPaymentRequest request)
        {
            RefundPaymentResponse response;
            lock (_gate)
            {
                var stored = Find(s => s.Payment.id == request.PaymentId);
                var refusal = Refusal(stored, request.OrderId);
                long amount = 0;
                if (refusal == null)
                {
                    var left = stored.Payment.amount + (stored.Payment.tipAmount ?? 0) - stored.Refunded;
                    amount = request.FullRefund ? left : request.Amount;
                    if (amount <= 0 || amount > left) refusal = "The refund must be above zero and at most the " + left + " cents left on the payment";
                }
                if (refusal == null)
                {
                    stored.Refunded += amount;
                    var refund = new Refund { id = ExternalIDUtil.GenerateRandomString(13), amount = amount, createdTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
                    response = new RefundPaymentResponse { Success = true, Result = ResponseCode.SUCCESS, Message = "Approved", Refund = refund };
                }
                else
                {
                    response = Failure(new RefundPaymentResponse(), ResponseCode.FAIL, refusal);
                }
            }
            from.Notify(l => l.OnRefundPaymentResponse(response));
        }

        public void TipAdjustAuth(StandInConnector from, TipAdjustAuthRequest request)
        {
            TipAdjustAuthResponse response;
            lock (_gate)
            {
                var stored = Find(s => s.Payment.id == request.PaymentID);
                var refusal = Refusal(stored, request.OrderID);
                if (refusal == null && stored.Kind != PaymentKind.Auth) refusal = "Only an auth takes a tip afterwards";
                if (refusal == null && (request.TipAmount ?? -1) < 0) refusal = "The tip must not be negative";
                if (refusal == null)
                {
                    stored.Payment.tipAmount = request.TipAmount;
                    response = new TipAdjustAuthResponse { Success = true, Result = ResponseCode.SUCCESS, Message = "Approved", TipAmount = request.TipAmount };
                }
                else
                {
                    response = Failure(new TipAdjustAuthResponse(), ResponseCode.FAIL, refusal);
                }
            }
            from.Notify(l => l.OnTipAdjustAuthResponse(response));
        }

        public void CapturePreAuth(StandInConnector from, CapturePreAuthRequest request)
        {
            CapturePreAuthResponse response;
            lock (_gate)
            {
                var stored = Find(s => s.Payment.id == request.PaymentID);
                var refusal = Refusal(stored, null);
                if (refusal == null && stored.Kind != PaymentKind.PreAuth) refusal = "Only a pre-auth can be captured";
                if (refusal == null && stored.Captured) refusal = "The pre-auth is already captured";
                if (refusal == null && (request.Amount <= 0 || request.TipAmount < 0)) refusal = "The amount must be above zero and the tip not negative";
                if (refusal == null)
                {
                    stored.Captured = true;
                    stored.Payment.amount = request.Amount;
                    stored.Payment.tipAmount = request.TipAmount;
                    stored.Payment.cardTransaction.type = CardTransactionType.CAPTURE;
                    response = new CapturePreAuthResponse { Success = true, Result = ResponseCode.SUCCESS, Message = "Approved", Amount = request.Amount, TipAmount = request.TipAmount };
                }
                else
                {
                    response = Failure(new CapturePreAuthResponse(), ResponseCode.FAIL, refusal);
                }
            }
            from.Notify(l => l.OnCapturePreAuthResponse(response));
        }

        public void ManualRefund(StandInConnector from, ManualRefundRequest request)
        {
            ManualRefundResponse response;
            lock (_gate)
            {
                if (_pending != null) response = Failure(new ManualRefundResponse(), ResponseCode.FAIL, "The device is busy with another transaction");
                else if (request.Amount <= 0) response = Failure(new ManualRefundResponse(), ResponseCode.FAIL, "The amount must be above zero");
                else
                {
                    var entry = request.CardNotPresent == true ? CardEntryType.KEYED : CardEntryType.EMV_CONTACT;
                    var credit = new Credit
                    {
                        id = ExternalIDUtil.GenerateRandomString(13),
                        amount = request.Amount,
                        createdTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        cardTransaction = Describe(Card.TestCard(), entry, CardTransactionType.RETURN)
                    };
                    response = new ManualRefundResponse { Success = true, Result = ResponseCode.SUCCESS, Message = "Approved", Credit = credit };
                }
            }
            from.Notify(l => l.OnManualRefundResponse(response));
        }

        /// <summary>Reads the card and saves it: the token stands for it in later payments.</summary>
        public void VaultCard(StandInConnector from)
        {
            VaultCardResponse response;
            lock (_gate)
            {
                if (_pending != null)
                {
                    response = Failure(new VaultCardResponse(), ResponseCode.FAIL, "The device is busy with another transaction");
                }
                else
                {
                    var card = Card.TestCard();
                    card.Token = ExternalIDUtil.GenerateRandomString(16);
                    _vault[card.Token] = card;
                    response = new VaultCardResponse
                    {
                        Success = true,
                        Result = ResponseCode.SUCCESS,
                        Card = new VaultedCard { cardholderName = card.Name, first6 = card.First6, last4 = card.Last4, expirationDate = card.ExpiryMmYy, token = card.Token }
                    };
                }
            }
            from.Notify(l => l.OnVaultCardResponse(response));
        }

        private StoredPayment Find(Func<StoredPayment, bool> match) => _payments.LastOrDefault(match);

        /// <summary>Why a stored payment cannot be changed, or null (a null order id is not checked).</summary>
        private static string Refusal(StoredPayment stored, string orderId)
        {
            if (stored == null) return "No such payment";
            if (orderId != null && stored.Payment.order.id != orderId) return "The payment belongs to another order";
            if (stored.Payment.result == Result.VOIDED) return "The payment is voided";
            return null;
        }

        private CardTransaction Describe(Card card, CardEntryType entry, CardTransactionType type)
        {
            var transaction = new CardTransaction
            {
                cardType = card.Type,
                entryType = entry,
                type = type,
                first6 = card.First6,
                last4 = card.Last4,
                authCode = _random.Next(0, 1000000).ToString("000000"),
                cardholderName = card.Name,
                token = card.Token,
                avsResult = AVSResult.SUCCESS
            };
            transaction.extra["routingIndicator"] = "C";
            transaction.extra["authorizingNetworkName"] = card.Type.ToString();
            if (card.ExpiryYyyyMm.Length == 6) transaction.extra["exp"] = card.ExpiryYyyyMm;
            if (entry == CardEntryType.EMV_CONTACT)
            {
                transaction.extra["applicationIdentifier"] = card.Type == CardType.VISA ? "A0000000031010" : string.Empty;
                transaction.extra["applicationLabel"] = card.Type + " CREDIT";
            }
            if (card.Token != null)
            {
                transaction.vaultedCard = new VaultedCard { cardholderName = card.Name, first6 = card.First6, last4 = card.Last4, expirationDate = card.ExpiryMmYy, token = card.Token };
            }
            return transaction;
        }

        private static PaymentResponse PaymentResponseFor(PaymentKind kind)
        {
            switch (kind)
            {
                case PaymentKind.Sale: return new SaleResponse();
                case PaymentKind.Auth: return new AuthResponse();
                default: return new PreAuthResponse();
            }
        }

        private static void Deliver(PendingPayment p, PaymentResponse response)
        {
            p.Origin.Notify(l =>
            {
                switch (response)
                {
                    case SaleResponse sale: l.OnSaleResponse(sale); break;
                    case AuthResponse auth: l.OnAuthResponse(auth); break;
                    case PreAuthResponse preAuth: l.OnPreAuthResponse(preAuth); break;
                }
            });
        }

        private static T Failure<T>(T response, ResponseCode code, string reason) where T : BaseResponse
        {
            response.Success = false;
            response.Result = code;
            response.Reason = reason;
            response.Message = reason;
            return response;
        }

        #endregion

        #region Device

        public void RetrieveDeviceStatus(StandInConnector from)
        {
            CloverDeviceState state;
            lock (_gate)
            {
                state = _pending == null ? CloverDeviceState.IDLE : CloverDeviceState.WAITING_FOR_POS;
            }
            from.Notify(l => l.OnRetrieveDeviceStatusResponse(new RetrieveDeviceStatusResponse { Success = true, Result = ResponseCode.SUCCESS, State = state }));
        }

        /// <summary>Cancels what is waiting and goes back to idle.</summary>
        public void Reset(StandInConnector from)
        {
            Cancel("Transaction cancelled by a device reset");
            lock (_gate)
            {
                _screen = string.Empty;
            }
            from.Notify(l => l.OnResetDeviceResponse(new ResetDeviceResponse { Success = true, Result = ResponseCode.SUCCESS, State = CloverDeviceState.IDLE }));
        }

        public void ReadCardData(StandInConnector from)
        {
            ReadCardDataResponse response;
            lock (_gate)
            {
                response = _pending != null
                    ? Failure(new ReadCardDataResponse(), ResponseCode.FAIL, "The device is busy with another transaction")
                    : new ReadCardDataResponse { Success = true, Result = ResponseCode.SUCCESS, CardData = Card.TestCard().Swipe() };
            }
            from.Notify(l => l.OnReadCardDataResponse(response));
        }

        /// <summary>Runs the one app installed on the terminal, a signature pad: the customer signs
        /// and the app answers with the external id it was given and the signature as a PNG.</summary>
        public void StartCustomActivity(StandInConnector from, CustomActivityRequest request)
        {
            string externalId = null;
            try
            {
                externalId = (string)JObject.Parse(request.Payload ?? "{}")["external_tran_id"];
            }
            catch (JsonException)
            {
                // A payload that is not JSON carries no id.
            }

            var reply = new JObject
            {
                ["externalTransactionId"] = externalId,
                ["UTCTimestampMillis"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["signaturePNG"] = SignaturePad.SignPng(externalId ?? request.Action),
                ["result"] = "SUCCESS",
                ["message"] = "Signature captured",
                ["success"] = true
            };
            var response = new CustomActivityResponse { Success = true, Result = ResponseCode.SUCCESS, Payload = reply.ToString(Formatting.None) };
            from.Notify(l => l.OnCustomActivityResponse(response));
        }

        /// <summary>
        /// The text is only stored in _screen and nothing is displayed, unlike a real Clover
        /// device, which shows the message on its screen.
        /// </summary>
        public void Show(string screen)
        {
            lock (_gate)
            {
                _screen = screen;
            }
        }

        public void SetLogLevel(int level)
        {
            lock (_gate)
            {
                _logLevel = level;
            }
        }

        #endregion

        private static DateTime LocalTime(long epochMs) => DateTimeOffset.FromUnixTimeMilliseconds(epochMs).LocalDateTime;

        private static string Sha256Hex(string text)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
            }
        }
    }
}
