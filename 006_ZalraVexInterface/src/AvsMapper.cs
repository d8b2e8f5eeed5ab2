namespace ZalraVex.Interface
{
    /// <summary>The text of a card's address verification (AVS) result code, as processors return it.</summary>
    public static class AvsMapper
    {
        /// <summary>The meaning of the AVS code (case ignored); "" for none, the code itself for one it does not know.</summary>
        public static string GetAvsMessage(string avsCode)
        {
            var code = (avsCode ?? "").Trim();
            switch (code.ToUpperInvariant())
            {
                case "": return "";
                case "A": return "Address matches, ZIP code does not";
                case "B": return "Address matches, ZIP code not verified";
                case "C": return "Address and ZIP code not verified";
                case "D":
                case "M": return "Address and postal code match";
                case "E": return "AVS error";
                case "G":
                case "I": return "Address not verified by the card issuer";
                case "N": return "Neither address nor ZIP code matches";
                case "P": return "ZIP code matches, address not verified";
                case "R": return "Issuer system unavailable, retry";
                case "S": return "AVS not supported by the card issuer";
                case "U": return "Address information unavailable";
                case "W": return "9-digit ZIP code matches, address does not";
                case "X": return "Address and 9-digit ZIP code match";
                case "Y": return "Address and 5-digit ZIP code match";
                case "Z": return "5-digit ZIP code matches, address does not";
                default: return code;
            }
        }
    }
}
