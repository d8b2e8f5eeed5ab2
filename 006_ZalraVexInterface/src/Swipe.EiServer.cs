namespace ZalraVex.Interface
{
    // Card-swipe helpers of the card-entry screens.
    public static partial class Swipe
    {
        /// <summary>True when the text is a keyed card number, not swiped track data.</summary>
        public static bool isManualEntry(string data) =>
            !string.IsNullOrEmpty(data) && !data.StartsWith(T1_START) && !data.StartsWith(T2_START);

        /// <summary>
        /// Trims the swipe and drops the line breaks a keyboard-wedge reader types between tracks.
        /// </summary>
        public static void normalize(ref string swipe)
        {
            if (swipe == null) return;
            swipe = swipe.Replace("\r", string.Empty).Replace("\n", string.Empty).Trim();
        }

        /// <summary>
        /// True for an encrypting reader's swipe, which carries its encrypted block after the
        /// tracks, separated by '|'.
        /// </summary>
        public static bool wasSwipeEncrypted(string swipe) => !string.IsNullOrEmpty(swipe) && swipe.Contains("|");
    }
}
