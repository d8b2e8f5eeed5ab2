// Stand-in for the PAX terminal behind the POSLink SDK: an in-process pretend MT30 that keeps its
// records in memory. It answers every request from the request itself and those records: the
// card it "reads" is a fixed test card (a gift test card for gift input), keyed accounts and
// stored tokens come from the request, and its pretend customer always presents the card, signs
// and presses the first button within a short moment. One terminal per CommSetting destination.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace POSLink
{
    internal sealed class Terminal
    {
        // Result codes. The driver reads 000000 as success, 100000/OK from card detection as "no
        // card in the reader", and 100002 as a cancel; 100010 and 100012 are this stand-in's own
        // codes for a request it cannot take and one it refuses (unknown record, already voided).
        internal const string Ok = "000000";
        internal const string NoCardInReader = "100000";
        internal const string Aborted = "100002";
        internal const string Invalid = "100010";
        internal const string Refused = "100012";

        // Statuses GetReportedStatus gives while a payment runs.
        internal const int ReadyForCardInput = 0;
        internal const int Processing = 1;

        private const int CustomerMs = 300; // the pretend customer: present a card, sign, press a button
        private const int HostMs = 30;      // the pretend host and terminal answering

        private const string Model = "MT30";
        private const string AppName = "PosLinkStandIn";
        private const string AppVersion = "1.00";

        private static readonly Dictionary<string, Terminal> Terminals = new Dictionary<string, Terminal>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Card> Tokens = new Dictionary<string, Card>();

        private readonly object _lock = new object();
        private readonly List<Record> _records = new List<Record>();
        private readonly Dictionary<string, string> _vars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private int _batch = 1;
        private TimeSpan _clockOffset = TimeSpan.Zero;
        private string _display = string.Empty;
        private string _signature = string.Empty;
        private int _signatureCount;

        internal readonly string Serial;

        private Terminal(string destination)
        {
            // The serial number and the MID built from it come from a hash of the CommSetting
            // destination, so each port or address keeps the same serial for the life of the
            // process. A real terminal reports the serial and merchant ID it was built and set up
            // with, whatever port or address reaches it.
            Serial = "53" + (Hash(destination) % 100000000).ToString("D8");
            _vars["MID"] = "1000" + Serial.Substring(2);
        }

        /// <summary>The terminal CommSetting points at, or null when it names none.</summary>
        internal static Terminal Find(CommSetting setting)
        {
            if (setting == null) return null;
            string destination;
            switch ((setting.CommType ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "UART":
                    if (string.IsNullOrWhiteSpace(setting.SerialPort)) return null;
                    destination = "UART:" + setting.SerialPort.Trim();
                    break;
                case "TCP":
                case "SSL":
                    if (string.IsNullOrWhiteSpace(setting.DestIP) || string.IsNullOrWhiteSpace(setting.DestPort)) return null;
                    destination = setting.DestIP.Trim() + ":" + setting.DestPort.Trim();
                    break;
                default:
                    return null;
            }

            lock (Terminals)
            {
                if (!Terminals.TryGetValue(destination, out var terminal))
                    Terminals[destination] = terminal = new Terminal(destination);
                return terminal;
            }
        }

        private DateTime Now => DateTime.Now + _clockOffset;

        // ---------------------------------------------------------------- manage

        internal ManageResponse Manage(ManageRequest request, PosLink link)
        {
            lock (_lock)
            {
                var response = new ManageResponse();
                switch (Codes.Name(Codes.ManageTrans, request.TransType))
                {
                    case "INIT":
                        // INIT only waits a fixed 30 ms and clears the display. A real terminal's
                        // initialize exchange takes as long as the device and its link need.
                        Thread.Sleep(HostMs);
                        _display = string.Empty;
                        response.ModelName = Model;
                        response.SN = Serial;
                        response.ExtData = $"<AppName>{AppName}</AppName><AppVersion>{AppVersion}</AppVersion><SN>{Serial}</SN>";
                        return Answer(response, Ok, "OK");
                    case "CARDINSERTDETECTION":
                        // The pretend card never stays in the reader.
                        return Answer(response, NoCardInReader, "OK");
                    case "INPUTACCOUNT":
                        _display = "SWIPE CARD";
                        if (link.Wait(CustomerMs)) return Answer(response, Aborted, "ABORTED");
                        var card = Codes.Name(Codes.Edc, request.EDCType) == "GIFT" ? Card.GiftTest : Card.Test;
                        response.Track1Data = card.Track1;
                        response.Track2Data = card.Track2;
                        response.PAN = card.Pan;
                        response.ExpiryDate = card.Exp;
                        response.EntryMode = "1"; // swiped
                        _display = string.Empty;
                        return Answer(response, Ok, "OK");
                    case "SHOWMESSAGE":
                        _display = request.DisplayMessage ?? string.Empty;
                        return Answer(response, Ok, "OK");
                    case "CLEARMESSAGE":
                        _display = string.Empty;
                        return Answer(response, Ok, "OK");
                    case "SHOWDIALOG":
                    case "SHOWTEXTBOX":
                        _display = request.Title + " " + request.Text;
                        if (link.Wait(CustomerMs)) return Answer(response, Aborted, "ABORTED");
                        // The customer presses the first button offered (none offered: Enter).
                        var buttons = new[] { request.Button1, request.Button2, request.Button3 };
                        var pressed = Array.FindIndex(buttons, b => !string.IsNullOrWhiteSpace(b));
                        response.ButtonNum = pressed < 0 ? string.Empty : (pressed + 1).ToString();
                        _display = string.Empty;
                        return Answer(response, Ok, "OK");
                    // REBOOT only waits 30 ms and clears the display; the terminal stays reachable
                    // and keeps its records, batch and variables. A real terminal restarts and
                    // cannot be reached until it is back up.
                    case "REBOOT":
                        Thread.Sleep(HostMs);
                        _display = string.Empty;
                        return Answer(response, Ok, "OK");
                    case "UPDATEIMAGE":
                        // UPDATEIMAGE only checks that the file exists; the image is neither read
                        // nor sent, and nothing changes on the pretend display. A real terminal
                        // receives the file and stores it.
                        if (string.IsNullOrWhiteSpace(request.ImagePath) || !File.Exists(request.ImagePath))
                            return Answer(response, Refused, "FILE NOT FOUND");
                        Thread.Sleep(HostMs);
                        return Answer(response, Ok, "OK");
                    case "DOSIGNATURE":
                        _display = "PLEASE SIGN";
                        if (link.Wait(CustomerMs)) return Answer(response, Aborted, "ABORTED");
                        _signature = Signature.Points(++_signatureCount);
                        _display = string.Empty;
                        return Answer(response, Ok, "OK");
                    case "GETSIGNATURE":
                        if (string.IsNullOrEmpty(_signature)) return Answer(response, Refused, "NO SIGNATURE");
                        if (string.IsNullOrWhiteSpace(request.SigSavePath)) return Answer(response, Invalid, "NO SAVE PATH");
                        var fileName = $"SIG{Serial}_{Now:yyyyMMddHHmmssfff}.txt";
                        // Joined with '\' as on the Windows host, the form the driver reads the file back by.
                        File.WriteAllText(request.SigSavePath.TrimEnd('\\', '/') + "\\" + fileName, _signature);
                        response.SigFileName = fileName;
                        return Answer(response, Ok, "OK");
                    case "GETVAR":
                        if (string.Equals(request.VarName, "dateTime", StringComparison.OrdinalIgnoreCase))
                            response.VarValue = Now.ToString("yyyyMMddHHmmss");
                        else
                            response.VarValue = _vars.TryGetValue(request.VarName ?? string.Empty, out var value) ? value : string.Empty;
                        return Answer(response, Ok, "OK");
                    case "SETVAR":
                        if (string.IsNullOrWhiteSpace(request.VarName)) return Answer(response, Invalid, "NO VARIABLE NAME");
                        if (string.Equals(request.VarName, "dateTime", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!DateTime.TryParseExact(request.VarValue, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var clock))
                                return Answer(response, Invalid, "INVALID DATE TIME");
                            _clockOffset = clock - DateTime.Now;
                        }
                        else
                            _vars[request.VarName] = request.VarValue ?? string.Empty;
                        return Answer(response, Ok, "OK");
                    default:
                        return Answer(response, Invalid, "UNSUPPORTED TRANS TYPE");
                }
            }
        }

        private static ManageResponse Answer(ManageResponse response, string code, string text)
        {
            response.ResultCode = code;
            response.ResultTxt = text;
            return response;
        }

        // ---------------------------------------------------------------- payment

        internal PaymentResponse Pay(PaymentRequest request, PosLink link)
        {
            lock (_lock)
            {
                var tender = Codes.Name(Codes.Tender, request.TenderType);
                var trans = Codes.Name(Codes.PaymentTrans, request.TransType);
                var tags = Tags(request.ExtData);
                if (tender == null || trans == null) return Refusal(Invalid, "UNSUPPORTED TRANS TYPE");
                if (!Cents(request.Amount, out long amount) || !Cents(request.TipAmt, out long tip))
                    return Refusal(Invalid, "INVALID AMOUNT");

                switch (trans)
                {
                    case "SALE":
                    case "AUTH":
                    case "FORCEAUTH":
                    case "TOKENIZE":
                        return Charge(trans, tender, request, tags, amount, tip, link);
                    case "RETURN":
                        return HasReference(request, tags)
                            ? ReturnOf(request, tags, amount + tip, link)
                            : Charge(trans, tender, request, tags, amount, tip, link);
                    case "POSTAUTH":
                        return Complete(request, tags, amount, tip, link);
                    case "VOID":
                        return Void(request, tags, link);
                    default: // ADJUST
                        return Adjust(request, tags, amount, link);
                }
            }
        }

        /// <summary>A new charge on a card: read from the customer, keyed, or from a stored token.</summary>
        private PaymentResponse Charge(string trans, string tender, PaymentRequest request, Dictionary<string, string> tags, long amount, long tip, PosLink link)
        {
            // There is no decline path. Every charge whose card ObtainCard returns is approved for
            // the full amount plus tip. A real host can decline a charge or approve only part of
            // it.
            if (trans != "TOKENIZE" && amount + tip <= 0) return Refusal(Invalid, "INVALID AMOUNT");

            var card = ObtainCard(tags, link, out var code, out var text);
            if (card == null) return Refusal(code, text);

            link.ReportStatus(Processing);
            Thread.Sleep(HostMs);

            var record = Add(trans, tender, card);
            record.Base = amount;
            record.Tip = tip;
            record.Requested = amount + tip;
            record.Approved = trans == "TOKENIZE" ? 0 : amount + tip;
            record.AuthCode = trans == "FORCEAUTH" && !string.IsNullOrWhiteSpace(request.AuthCode) ? request.AuthCode.Trim() : NewAuthCode(record);
            record.Ecr = request.ECRRefNum ?? string.Empty;
            record.Avs = string.IsNullOrWhiteSpace(request.Zip) && string.IsNullOrWhiteSpace(request.Street) ? string.Empty : "Y";
            record.Cv = tags.TryGetValue("CVV", out var cvv) && cvv.Length > 0 ? "M" : string.Empty;
            record.Fsa = tags.TryGetValue("PassthruData", out var passthru) && passthru.StartsWith("FSA:");
            if (trans == "TOKENIZE" || card.FromToken || Flag(tags, "TokenRequest"))
                record.Token = TokenFor(card);

            // The customer signs on the pad when the request asks for it on a credit sale or auth.
            if (Flag(tags, "SignatureCapture") && tender == "CREDIT" && (trans == "SALE" || trans == "AUTH"))
            {
                _signature = Signature.Points(++_signatureCount);
                record.Signed = true;
            }

            return Approved(record);
        }

        private Card ObtainCard(Dictionary<string, string> tags, PosLink link, out string code, out string text)
        {
            code = text = null;
            if (tags.TryGetValue("Token", out var token) && token.Length > 0)
            {
                lock (Tokens)
                {
                    if (Tokens.TryGetValue(token, out var stored)) return stored;
                }
                code = Refused;
                text = "TOKEN NOT FOUND";
                return null;
            }

            if (tags.TryGetValue("Account", out var account) && account.Length > 0)
            {
                tags.TryGetValue("ExpDate", out var exp);
                // A keyed account only needs 12 to 19 digits and a four-digit expiry; it is
                // accepted even if the number fails the card number check or the card has expired.
                // A real host declines such a card.
                if (!Regex.IsMatch(account, @"^\d{12,19}$") || exp == null || !Regex.IsMatch(exp, @"^\d{4}$"))
                {
                    code = Invalid;
                    text = "INVALID ACCOUNT";
                    return null;
                }
                return Card.Keyed(account, exp);
            }

            link.ReportStatus(ReadyForCardInput);
            _display = "INSERT, TAP OR SWIPE CARD";
            var cancelled = link.Wait(CustomerMs);
            _display = string.Empty;
            if (cancelled)
            {
                code = Aborted;
                text = "ABORTED";
                return null;
            }
            return Card.Test;
        }

        private PaymentResponse ReturnOf(PaymentRequest request, Dictionary<string, string> tags, long amount, PosLink link)
        {
            link.ReportStatus(Processing);
            Thread.Sleep(HostMs);
            var original = FindRecord(request, tags);
            if (original == null || !IsCharge(original)) return Refusal(Refused, "TRANS NOT FOUND");
            if (original.Voided) return Refusal(Refused, "ALREADY VOIDED");
            if (amount == 0) amount = original.Approved;
            if (amount > original.Approved) return Refusal(Invalid, "AMOUNT EXCEEDS ORIGINAL");

            var record = Add("RETURN", original.Edc, original.Card);
            record.Base = record.Requested = record.Approved = amount;
            record.AuthCode = NewAuthCode(record);
            record.Ecr = request.ECRRefNum ?? string.Empty;
            record.Token = original.Token;
            return Approved(record);
        }

        private PaymentResponse Complete(PaymentRequest request, Dictionary<string, string> tags, long amount, long tip, PosLink link)
        {
            link.ReportStatus(Processing);
            Thread.Sleep(HostMs);
            var auth = FindRecord(request, tags);
            if (auth == null || auth.Trans != "AUTH") return Refusal(Refused, "TRANS NOT FOUND");
            if (auth.Voided) return Refusal(Refused, "ALREADY VOIDED");
            if (auth.Completed) return Refusal(Refused, "ALREADY COMPLETED");

            var record = Add("POSTAUTH", auth.Edc, auth.Card);
            record.Base = amount + tip == 0 ? auth.Base : amount;
            record.Tip = amount + tip == 0 ? auth.Tip : tip;
            record.Requested = record.Approved = record.Base + record.Tip;
            record.AuthCode = auth.AuthCode;
            record.Ecr = request.ECRRefNum ?? string.Empty;
            record.Token = auth.Token;
            auth.Completed = true;
            return Approved(record);
        }

        private PaymentResponse Void(PaymentRequest request, Dictionary<string, string> tags, PosLink link)
        {
            link.ReportStatus(Processing);
            Thread.Sleep(HostMs);
            // The amount comes from the original record; any Amount in the request is not used.
            var original = FindRecord(request, tags);
            if (original == null || original.Trans == "VOID" || original.Trans == "TOKENIZE") return Refusal(Refused, "TRANS NOT FOUND");
            if (original.Voided) return Refusal(Refused, "ALREADY VOIDED");

            original.Voided = true;
            var record = Add("VOID", original.Edc, original.Card);
            record.Base = record.Requested = record.Approved = original.Approved;
            record.AuthCode = original.AuthCode;
            record.Ecr = request.ECRRefNum ?? string.Empty;
            record.Token = original.Token;
            return Approved(record);
        }

        /// <summary>Sets the tip of a sale to Amount (cents); the record keeps its reference number.</summary>
        private PaymentResponse Adjust(PaymentRequest request, Dictionary<string, string> tags, long newTip, PosLink link)
        {
            link.ReportStatus(Processing);
            Thread.Sleep(HostMs);
            var original = FindRecord(request, tags);
            if (original == null || !IsCharge(original) || original.Trans == "RETURN") return Refusal(Refused, "TRANS NOT FOUND");
            if (original.Voided) return Refusal(Refused, "ALREADY VOIDED");

            original.Tip = newTip;
            original.Approved = original.Base + newTip;
            return Approved(original);
        }

        private static bool HasReference(PaymentRequest request, Dictionary<string, string> tags) =>
            !string.IsNullOrWhiteSpace(request.OrigRefNum) || tags.ContainsKey("GlobalUID");

        /// <summary>The record a request names by global UID or by reference number (and auth code when given).</summary>
        private Record FindRecord(PaymentRequest request, Dictionary<string, string> tags)
        {
            if (tags.TryGetValue("GlobalUID", out var uid) && uid.Length > 0)
                return _records.FirstOrDefault(r => r.GlobalUID == uid);

            if (!int.TryParse((request.OrigRefNum ?? string.Empty).Trim(), out int refNum) || refNum < 1 || refNum > _records.Count)
                return null;
            var record = _records[refNum - 1];
            if (!string.IsNullOrWhiteSpace(request.AuthCode) && record.AuthCode != request.AuthCode.Trim())
                return null;
            return record;
        }

        private static bool IsCharge(Record r) =>
            r.Trans == "SALE" || r.Trans == "AUTH" || r.Trans == "POSTAUTH" || r.Trans == "FORCEAUTH" || r.Trans == "RETURN";

        private Record Add(string trans, string edc, Card card)
        {
            var record = new Record
            {
                Ref = _records.Count + 1,
                Batch = _batch,
                Trans = trans,
                Edc = edc,
                Card = card,
                Time = Now
            };
            record.GlobalUID = $"{Serial}{_batch:D4}{record.Ref:D6}";
            record.HostCode = $"{_batch:D3}{record.Ref:D6}";
            _records.Add(record);
            return record;
        }

        private string NewAuthCode(Record record) =>
            (100000 + (Hash(Serial) + (uint)(record.Batch * 7919 + record.Ref * 104729)) % 900000).ToString();

        private PaymentResponse Approved(Record record)
        {
            var response = new PaymentResponse
            {
                ResultCode = Ok,
                ResultTxt = "OK",
                Message = "APPROVED",
                HostCode = record.HostCode,
                HostResponse = "APPROVAL",
                ApprovedAmount = record.Approved.ToString(),
                RequestedAmount = record.Requested.ToString(),
                AuthCode = record.AuthCode,
                AvsResponse = record.Avs,
                CvResponse = record.Cv,
                CardType = record.Card.CardType,
                RefNum = record.Ref.ToString(),
                Timestamp = Now.ToString("yyyyMMddHHmmss"),
                ExtData = ExtDataOf(record),
                BogusAccountNum = record.Card.Last4
            };
            response.RawResponse = string.Join("|", response.ResultCode, response.ResultTxt, response.RefNum, response.AuthCode, response.ApprovedAmount);
            return response;
        }

        private static PaymentResponse Refusal(string code, string text) => new PaymentResponse
        {
            ResultCode = code,
            ResultTxt = text,
            Message = text,
            ApprovedAmount = "0",
            RawResponse = code + "|" + text
        };

        // ---------------------------------------------------------------- report

        internal ReportResponse Report(ReportRequest request, PosLink link)
        {
            lock (_lock)
            {
                Thread.Sleep(HostMs);
                var edc = Codes.Name(Codes.Edc, request.EDCType);
                var records = _records.Where(r => edc == null || edc == "ALL" || r.Edc == edc).ToList();
                var response = new ReportResponse();
                switch (Codes.Name(Codes.ReportTrans, request.TransType))
                {
                    case "LOCALTOTALREPORT":
                        var counted = records.Where(Settles).ToList();
                        response.TotalRecord = counted.Count.ToString();
                        response.TransTotal = counted.Sum(Net).ToString();
                        response.BatchNum = _batch.ToString();
                        return Answer(response, Ok, "OK");
                    case "LOCALDETAILREPORT":
                        var tags = Tags(request.ExtData);
                        bool askedForOne = true;
                        if (tags.TryGetValue("GlobalUID", out var uid) && uid.Length > 0)
                            records = records.Where(r => r.GlobalUID == uid).ToList();
                        else if (!string.IsNullOrWhiteSpace(request.RefNum))
                            records = int.TryParse(request.RefNum.Trim(), out int refNum) ? records.Where(r => r.Ref == refNum).ToList() : new List<Record>();
                        else
                            askedForOne = false;

                        response.TotalRecord = records.Count.ToString();
                        if (records.Count == 0)
                            return Answer(response, askedForOne ? Refused : Ok, askedForOne ? "TRANS NOT FOUND" : "OK");

                        // One record asked for: that record; the whole batch: its latest record.
                        var record = records[records.Count - 1];
                        response.RefNum = record.Ref.ToString();
                        response.AuthCode = record.AuthCode;
                        response.ApprovedAmount = record.Approved.ToString();
                        response.ECRRefNum = record.Ecr;
                        response.ExtData = ExtDataOf(record);
                        response.BogusAccountNum = record.Card.Last4;
                        response.BatchNum = record.Batch.ToString();
                        response.CardType = record.Card.CardType;
                        response.CvResponse = record.Cv;
                        response.HostCode = record.HostCode;
                        response.HostResponse = "APPROVAL";
                        response.Message = record.Voided ? "VOIDED" : "APPROVED";
                        response.Timestamp = record.Time.ToString("yyyyMMddHHmmss");
                        return Answer(response, Ok, "OK");
                    default:
                        return Answer(response, Invalid, "UNSUPPORTED TRANS TYPE");
                }
            }
        }

        private static ReportResponse Answer(ReportResponse response, string code, string text)
        {
            response.ResultCode = code;
            response.ResultTxt = text;
            return response;
        }

        // ---------------------------------------------------------------- batch

        /// <summary>Closes the open batch (all EDC types): totals the settling records, then starts a new batch at reference 1.</summary>
        internal BatchResponse Batch(BatchRequest request, PosLink link)
        {
            lock (_lock)
            {
                var response = new BatchResponse();
                if (Codes.Name(Codes.BatchTrans, request.TransType) != "BATCHCLOSE")
                {
                    response.ResultCode = Invalid;
                    response.ResultTxt = "UNSUPPORTED TRANS TYPE";
                    return response;
                }

                // Batch close only totals the local records after a fixed 30 ms wait; nothing goes
                // to a host, so no settlement and no host-side result can come back. A real batch
                // close settles the batch with the host.
                Thread.Sleep(HostMs);
                var credit = _records.Where(r => Settles(r) && r.Edc == "CREDIT").ToList();
                var debit = _records.Where(r => Settles(r) && r.Edc == "DEBIT").ToList();
                response.CreditCount = credit.Count.ToString();
                response.CreditAmount = credit.Sum(Net).ToString();
                response.DebitCount = debit.Count.ToString();
                response.DebitAmount = debit.Sum(Net).ToString();
                response.ResultCode = Ok;
                response.ResultTxt = "OK";
                response.Message = $"BATCH {_batch} CLOSED";

                // Clearing the records also makes every earlier reference number and GlobalUID
                // unfindable for void, return, completion and report. Reference numbers restart at
                // 1 in the new batch.
                _records.Clear();
                _batch++;
                return response;
            }
        }

        /// <summary>Records that go to settlement: captured charges and returns that were not voided.</summary>
        private static bool Settles(Record r) =>
            !r.Voided && (r.Trans == "SALE" || r.Trans == "POSTAUTH" || r.Trans == "FORCEAUTH" || r.Trans == "RETURN");

        private static long Net(Record r) => r.Trans == "RETURN" ? -r.Approved : r.Approved;

        // ---------------------------------------------------------------- helpers

        /// <summary>The record's extended data, one tag per field.</summary>
        private string ExtDataOf(Record record)
        {
            var card = record.Card;
            var ext = new StringBuilder();
            if (!string.IsNullOrEmpty(card.Name)) ext.Append($"<PLNameOnCard>{card.Name}</PLNameOnCard>");
            ext.Append($"<SN>{Serial}</SN>");
            ext.Append($"<EDCType>{record.Edc}</EDCType>");
            ext.Append($"<CardBin>{card.Pan.Substring(0, 6)}</CardBin>");
            ext.Append($"<ExpDate>{card.Exp}</ExpDate>");
            ext.Append($"<EntryMethod>{card.Entry}</EntryMethod>");
            ext.Append($"<BatchNum>{record.Batch}</BatchNum>");
            ext.Append($"<GlobalUID>{record.GlobalUID}</GlobalUID>");
            ext.Append($"<TipAmount>{record.Tip}</TipAmount>");
            if (!string.IsNullOrEmpty(record.Token)) ext.Append($"<Token>{record.Token}</Token>");
            if (record.Signed) ext.Append("<SignatureStatusNum>1</SignatureStatusNum>");
            if (record.Fsa) ext.Append("<ProgramType>2</ProgramType>");
            if (card.Entry == Card.EntryChip) ext.Append($"<AID>{card.Aid}</AID><TVR>0000000000</TVR><TSI>E800</TSI>");
            return ext.ToString();
        }

        /// <summary>Flat ExtData elements of a request, by tag name.</summary>
        internal static Dictionary<string, string> Tags(string extData)
        {
            var tags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Regex.Matches(extData ?? string.Empty, @"<(\w+)>(.*?)</\1>", RegexOptions.Singleline))
                tags[m.Groups[1].Value] = m.Groups[2].Value.Trim();
            return tags;
        }

        private static bool Flag(Dictionary<string, string> tags, string tag) => tags.TryGetValue(tag, out var v) && v == "1";

        /// <summary>Whole cents; blank is 0; anything else (sign, point, letters) is not an amount.</summary>
        private static bool Cents(string text, out long cents)
        {
            cents = 0;
            if (string.IsNullOrWhiteSpace(text)) return true;
            return Regex.IsMatch(text.Trim(), @"^\d{1,9}$") && long.TryParse(text.Trim(), out cents);
        }

        /// <summary>The token stands for the card at the pretend host; the same card always gets the same token.</summary>
        private static string TokenFor(Card card)
        {
            // The token is derived from the card number and expiry, so it is the same in any
            // process for the same card. Only tokens made in this process are found again by
            // ObtainCard, because Tokens lives in memory.
            var token = "9" + (Hash(card.Pan + card.Exp) % 100000000000UL).ToString("D11") + card.Last4;
            lock (Tokens)
            {
                if (!Tokens.ContainsKey(token))
                    Tokens[token] = Card.FromStoredToken(card);
            }
            return token;
        }

        private static ulong Hash(string text)
        {
            uint hash = 2166136261;
            foreach (var c in text)
            {
                hash ^= c;
                hash *= 16777619;
            }
            return hash;
        }

        private sealed class Record
        {
            internal int Ref;
            internal int Batch;
            internal string Trans;
            internal string Edc;
            internal Card Card;
            internal long Base, Tip, Requested, Approved;
            internal string AuthCode = string.Empty;
            internal string Ecr = string.Empty;
            internal string GlobalUID = string.Empty;
            internal string HostCode = string.Empty;
            internal string Avs = string.Empty;
            internal string Cv = string.Empty;
            internal string Token = string.Empty;
            internal bool Signed, Fsa, Voided, Completed;
            internal DateTime Time;
        }
    }

    /// <summary>A card as the pretend terminal knows it.</summary>
    internal sealed class Card
    {
        internal const int EntryKeyed = 0;
        internal const int EntrySwiped = 1;
        internal const int EntryChip = 4;

        /// <summary>The credit card the pretend customer presents (inserted chip card).</summary>
        internal static readonly Card Test = new Card("4111111111111111", "1230", "TEST CARDHOLDER", EntryChip);

        /// <summary>The gift card the pretend customer swipes for a gift account input.</summary>
        internal static readonly Card GiftTest = new Card("7000000000001234", "1249", string.Empty, EntrySwiped);

        internal readonly string Pan;
        internal readonly string Exp; // MMYY
        internal readonly string Name;
        internal readonly int Entry;
        internal bool FromToken { get; private set; }

        private Card(string pan, string exp, string name, int entry)
        {
            Pan = pan;
            Exp = exp;
            Name = name;
            Entry = entry;
        }

        internal static Card Keyed(string pan, string exp) => new Card(pan, exp, string.Empty, EntryKeyed);

        internal static Card FromStoredToken(Card card) => new Card(card.Pan, card.Exp, string.Empty, EntryKeyed) { FromToken = true };

        internal string Last4 => Pan.Substring(Pan.Length - 4);

        private string TrackExp => Exp.Substring(2, 2) + Exp.Substring(0, 2); // YYMM

        internal string Track1 => string.IsNullOrEmpty(Name) ? string.Empty : $"B{Pan}^{Name}^{TrackExp}1010000000000000";

        internal string Track2 => $"{Pan}={TrackExp}1010000000000000";

        /// <summary>The stand-in's card type codes: 01 Visa, 02 Mastercard, 03 Amex, 04 Discover, 99 other.</summary>
        internal string CardType =>
            Pan.StartsWith("4") ? "01" :
            Pan.StartsWith("5") || Pan.StartsWith("2") ? "02" :
            Pan.StartsWith("34") || Pan.StartsWith("37") ? "03" :
            Pan.StartsWith("6") ? "04" : "99";

        internal string Aid => Pan.StartsWith("4") ? "A0000000031010" : "A0000000041010";
    }
}
