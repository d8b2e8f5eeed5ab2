namespace ZalraVex.Interface
{
    /// <summary>The card-verification (CVV2/CVC2) result codes processors return, in words.</summary>
    public static class CvsMapper
    {
        /// <summary>The text of a CVV result code; "" for no code, the code itself when it is not known.</summary>
        public static string GetCvsMessage(string code)
        {
            switch ((code ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "": return string.Empty;
                case "M": return "Match";
                case "N": return "No Match";
                case "P": return "Not Processed";
                case "S": return "Should be on card but not so indicated";
                case "U": return "Issuer not certified";
                case "X": return "No response from association";
                default: return code.Trim();
            }
        }
    }
}
