namespace HardwareLibrary
{
    /// <summary>
    /// The reversible encoding of stored credentials (passwords, source keys, tokens in the setup).
    /// It is eiserver's OldHatzpana under the name the suite calls it by: encoded text is hex with
    /// a CRC32, and a text that fails the CRC decodes to "".
    /// </summary>
    public static class Hatzfana
    {
        public static string hatzfen(string value)
        {
            return eiserver.OldHatzpana.hatzfen(value);
        }

        public static string iHatzfen(string encoded)
        {
            return eiserver.OldHatzpana.iHatzfen(encoded);
        }
    }
}
