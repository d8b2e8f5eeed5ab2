using System;

namespace ZalraVex.MagtekIPad
{
    /// <summary>
    /// The IPAD's user configuration block, read and changed field by field:
    /// byte 0 flags (1 configuration locked, 2 bitmap locked, 4 authentication required,
    /// 8 account masking, 16 accept driver's licences), byte 1 mask character, bytes 2 and 3 the
    /// clear leading and trailing digits, bytes 4-6 the track 1-3 settings (0 required,
    /// 1 optional, 3 no data).
    /// </summary>
    public class MagtekIPadConfig
    {
        private const int Flags = 0, Mask = 1, Leading = 2, Trailing = 3, Track1 = 4, Track2 = 5, Track3 = 6;
        private const byte ConfigLockedBit = 1, BitmapLockedBit = 2, AuthBit = 4, MaskingBit = 8, AamvaBit = 16;

        public MagtekIPadConfig(byte[] config)
        {
            if (config == null || config.Length <= Track3) throw new ArgumentException("The IPAD configuration block is too short.", nameof(config));
            Config = (byte[])config.Clone();
        }

        /// <summary>The block as it is to be written back.</summary>
        public byte[] Config { get; }

        public bool ConfigurationLocked => Has(ConfigLockedBit);
        public bool BitmapLocked => Has(BitmapLockedBit);
        public bool RequireAuthentication => Has(AuthBit);
        public bool EnableMasking => Has(MaskingBit);
        public bool Aamva => Has(AamvaBit);
        public char MaskCharacter => Config[Mask] == 0 ? '*' : (char)Config[Mask];
        public int LeadingCharacters => Config[Leading];
        public int TrailingCharacters => Config[Trailing];
        public byte Track1DropDown => Config[Track1];
        public byte Track2DropDown => Config[Track2];
        public byte Track3DropDown => Config[Track3];

        /// <summary>
        /// Sets the three tracks from the panel's list positions (0 required, 1 optional,
        /// 2 "No Data", which the pad stores as 3) and the driver's-licence option.
        /// </summary>
        public void setMSR(int track1, int track2, int track3, bool aamva)
        {
            Config[Track1] = TrackByte(track1);
            Config[Track2] = TrackByte(track2);
            Config[Track3] = TrackByte(track3);
            Set(AamvaBit, aamva);
        }

        public void setMasking(bool enable) => Set(MaskingBit, enable);

        private static byte TrackByte(int listIndex) => listIndex == 2 ? (byte)3 : (byte)Math.Max(0, Math.Min(1, listIndex));

        private bool Has(byte bit) => (Config[Flags] & bit) != 0;

        private void Set(byte bit, bool on) => Config[Flags] = (byte)(on ? Config[Flags] | bit : Config[Flags] & ~bit);
    }
}
