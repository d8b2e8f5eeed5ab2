// Stand-in for the terminal SDK's payment data types (com.clover.sdk.v3.*), not the vendor's SDK.
// Only the fields and enum values the Clover driver (001) reads or sets are here, plus the few
// values the stand-in terminal itself reports. Field names are lower case as the driver uses them.
using System.Collections.Generic;

namespace com.clover.sdk.v3.base_
{
    /// <summary>A reference to another record by id (a payment's order).</summary>
    public class Reference
    {
        public string id;
    }
}

namespace com.clover.sdk.v3.merchant
{
    /// <summary>A tip the customer may pick on screen, as a percentage of the tippable amount.</summary>
    public class TipSuggestion
    {
        public string id;
        public string name;
        public long percentage;
    }
}

namespace com.clover.sdk.v3.payments
{
    using com.clover.sdk.v3.base_;

    /// <summary>A payment the terminal took. Amounts are in cents; amount excludes the tip.</summary>
    public class Payment
    {
        public string id;
        public string externalPaymentId;
        public Reference order;
        public long amount;
        public long? tipAmount;
        public long cashbackAmount;
        /// <summary>Milliseconds since the Unix epoch (UTC).</summary>
        public long createdTime;
        public Result result;
        public CardTransaction cardTransaction;
        public TransactionInfo transactionInfo;
    }

    /// <summary>The card side of a payment or credit.</summary>
    public class CardTransaction
    {
        public CardType cardType;
        public CardEntryType entryType;
        public CardTransactionType type;
        public string first6;
        public string last4;
        public string authCode;
        public string cardholderName;
        public string token;
        /// <summary>EMV and card extras by name (cvmResult, routingIndicator, applicationIdentifier,
        /// applicationLabel, authorizingNetworkName, exp as yyyyMM).</summary>
        public Dictionary<string, string> extra = new Dictionary<string, string>();
        public long begBalance;
        public long endBalance;
        public AVSResult avsResult;
        public VaultedCard vaultedCard;
    }

    /// <summary>A manual refund (money given back to a card without an original payment).</summary>
    public class Credit
    {
        public string id;
        public long amount;
        public long createdTime;
        public CardTransaction cardTransaction;
    }

    /// <summary>A refund of an earlier payment.</summary>
    public class Refund
    {
        public string id;
        public long? amount;
        public long? createdTime;
    }

    /// <summary>A saved card: the token stands for the card in later payments.</summary>
    public class VaultedCard
    {
        public string cardholderName;
        public string first6;
        public string last4;
        /// <summary>MMyy.</summary>
        public string expirationDate;
        public string token;
    }

    public class TransactionInfo
    {
        public AccountType accountSelection;
        public int reversalStan;
        /// <summary>Why the host reversed the payment; empty when it was not reversed.</summary>
        public string reversalReason = string.Empty;
        public string merchantIdentifier;
        public string batchNumber;
    }

    public enum DataEntryLocation
    {
        ON_SCREEN,
        ON_PAPER,
        NONE
    }

    public enum CardTransactionType
    {
        AUTH,
        PREAUTH,
        CAPTURE,
        ADJUST,
        VOID,
        VOIDRETURN,
        RETURN,
        BATCHCLOSE
    }

    public enum CvmResult
    {
        PIN
    }

    public enum AccountType
    {
        CREDIT,
        SVG
    }

    /// <summary>How the card was read. The numbers are what the host maps (013 EmvScreenViewModel:
    /// 1/5/9 keyed, 3 token, 6 chip).</summary>
    public enum CardEntryType
    {
        KEYED = 1,
        VAULTED = 3,
        OFFLINE_KEYED = 5,
        EMV_CONTACT = 6,
        PINPAD_MANUAL_ENTRY = 9
    }

    public enum AVSResult
    {
        SUCCESS
    }

    public enum Result
    {
        SUCCESS,
        VOIDED
    }

    /// <summary>Card brand; its name is passed on to the host as the card type.</summary>
    public enum CardType
    {
        VISA,
        MC,
        AMEX,
        DISCOVER,
        UNKNOWN
    }
}
