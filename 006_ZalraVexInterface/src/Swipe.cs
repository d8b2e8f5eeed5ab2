namespace ZalraVex.Interface
{
    /// <summary>The default start and end sentinels of magnetic-stripe tracks 1 and 2.</summary>
    public static partial class Swipe
    {
        public const string T1_START = "%";
        public const string T1_END = "?";
        public const string T2_START = ";";
        public const string T2_END = "?";
    }
}
