// Stand-in for the PAX POSLink SDK: the names the driver hands to the Parse* methods, and the
// numbers those methods turn them into. Written from the driver's calls only.
using System;
using System.Collections.Generic;

namespace POSLink
{
    /// <summary>Transaction names for the Parse*TransType methods.</summary>
    public static class ParseTransType
    {
        public const string INIT = "INIT";
        public const string CARDINSERTDETECTION = "CARDINSERTDETECTION";
        public const string INPUTACCOUNT = "INPUTACCOUNT";
        public const string SALE = "SALE";
        public const string RETURN = "RETURN";
        public const string VOID = "VOID";
        public const string SHOWMESSAGE = "SHOWMESSAGE";
        public const string SHOWDIALOG = "SHOWDIALOG";
        public const string CLEARMESSAGE = "CLEARMESSAGE";
        public const string SHOWTEXTBOX = "SHOWTEXTBOX";
        public const string REBOOT = "REBOOT";
        public const string GETSIGNATURE = "GETSIGNATURE";
        public const string DOSIGNATURE = "DOSIGNATURE";
        public const string BATCHCLOSE = "BATCHCLOSE";
        public const string GETVAR = "GETVAR";
        public const string SETVAR = "SETVAR";
    }

    /// <summary>Tender names for PaymentRequest.ParseTenderType.</summary>
    public static class ParseTenderType
    {
        public const string Credit = "CREDIT";
        public const string Debit = "DEBIT";
    }

    /// <summary>EDC names for the Parse*EDCType methods.</summary>
    public static class ParseEdcType
    {
        public const string All = "ALL";
        public const string Credit = "CREDIT";
    }

    /// <summary>Payment type names for ReportRequest.ParsePaymentType.</summary>
    public static class ParsePaymentType
    {
        public const string Unknown = "UNKNOWN";
    }

    /// <summary>Report names for ReportRequest.ParseTransType.</summary>
    public static class ReportType
    {
        public const string LocalDetailReport = "LOCALDETAILREPORT";
        public const string LocalTotalReport = "LOCALTOTALREPORT";
    }

    /// <summary>Names for ManageRequest.ParseTrans (the sale an account input is for).</summary>
    public static class ParseTrans
    {
        public const string SALE = "SALE";
    }

    /// <summary>
    /// The number tables behind the Parse* methods. A name not in a table parses to -1; "" parses
    /// to 0 where the driver passes it (EDC type and card type: "none given").
    /// </summary>
    internal static class Codes
    {
        internal static readonly Dictionary<string, int> ManageTrans = Table(
            "INIT", "CARDINSERTDETECTION", "INPUTACCOUNT", "UPDATEIMAGE", "SHOWMESSAGE", "SHOWDIALOG",
            "CLEARMESSAGE", "SHOWTEXTBOX", "REBOOT", "GETSIGNATURE", "DOSIGNATURE", "GETVAR", "SETVAR");

        internal static readonly Dictionary<string, int> Edc = Table("ALL", "CREDIT", "DEBIT", "GIFT");

        internal static readonly Dictionary<string, int> AccountTrans = Table("SALE");

        // The driver writes TenderType = 1 for CREDIT and TransType = 10 for ADJUST directly
        // (its DT tip lookup), so those two numbers are fixed here.
        internal static readonly Dictionary<string, int> Tender = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "CREDIT", 1 }, { "DEBIT", 2 }
        };

        internal static readonly Dictionary<string, int> PaymentTrans = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "SALE", 1 }, { "RETURN", 2 }, { "AUTH", 3 }, { "POSTAUTH", 4 }, { "FORCEAUTH", 5 },
            { "VOID", 6 }, { "TOKENIZE", 7 }, { "ADJUST", 10 }
        };

        internal static readonly Dictionary<string, int> ReportTrans = Table("LOCALTOTALREPORT", "LOCALDETAILREPORT");

        internal static readonly Dictionary<string, int> PaymentType = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) { { "UNKNOWN", 0 } };

        internal static readonly Dictionary<string, int> CardType = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) { { "", 0 } };

        internal static readonly Dictionary<string, int> BatchTrans = Table("BATCHCLOSE");

        private static Dictionary<string, int> Table(params string[] names)
        {
            var table = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < names.Length; i++)
                table[names[i]] = i + 1;
            return table;
        }

        internal static int Parse(Dictionary<string, int> table, string name)
        {
            name = (name ?? string.Empty).Trim();
            if (name.Length == 0 && table == Edc) return 0;
            return table.TryGetValue(name, out int code) ? code : -1;
        }

        /// <summary>The name a number stands for, or null when it stands for none.</summary>
        internal static string Name(Dictionary<string, int> table, int code)
        {
            foreach (var pair in table)
                if (pair.Value == code && pair.Key.Length > 0)
                    return pair.Key;
            return null;
        }
    }
}
