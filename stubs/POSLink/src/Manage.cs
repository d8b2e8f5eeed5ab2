// Stand-in for the PAX POSLink SDK: manage requests (init, card input, display, signature,
// variables, reboot, image) and their responses, as the MT30-S driver uses them.
namespace POSLink
{
    public class ManageRequest
    {
        public int EDCType { get; set; }
        public int TransType { get; set; }
        public int Trans { get; set; }
        /// <summary>Tenths of a second for customer prompts, seconds for INIT; the stand-in's customer always answers in time.</summary>
        public string Timeout { get; set; } = string.Empty;
        public string MagneticSwipeEntryFlag { get; set; } = string.Empty;
        public string ManualEntryFlag { get; set; } = string.Empty;
        public string DisplayMessage { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public string DefaultValue { get; set; } = string.Empty;
        public string Button1 { get; set; } = string.Empty;
        public string Button2 { get; set; } = string.Empty;
        public string Button3 { get; set; } = string.Empty;
        public string SigSavePath { get; set; } = string.Empty;
        public string ImagePath { get; set; } = string.Empty;
        public string VarName { get; set; } = string.Empty;
        public string VarValue { get; set; } = string.Empty;

        public int ParseEDCType(string edcType) => Codes.Parse(Codes.Edc, edcType);
        public int ParseTransType(string transType) => Codes.Parse(Codes.ManageTrans, transType);
        public int ParseTrans(string trans) => Codes.Parse(Codes.AccountTrans, trans);

        /// <summary>
        /// Draws the signature points in sigFile ("x,y^x,y^...~", y 65535 lifts the pen) into a
        /// picture of picType (bmp, png, jpg, gif) at outFile. 0 when written, -1 otherwise.
        /// </summary>
        public int ConvertSigToPic(string sigFile, string picType, string outFile) =>
            Signature.ToPicture(sigFile, picType, outFile);
    }

    public class ManageResponse
    {
        public string ResultCode { get; internal set; } = string.Empty;
        public string ResultTxt { get; internal set; } = string.Empty;
        public string ModelName { get; internal set; } = string.Empty;
        public string SN { get; internal set; } = string.Empty;
        public string ExtData { get; internal set; } = string.Empty;
        public string Track1Data { get; internal set; } = string.Empty;
        public string Track2Data { get; internal set; } = string.Empty;
        public string EntryMode { get; internal set; } = string.Empty;
        public string PAN { get; internal set; } = string.Empty;
        public string ExpiryDate { get; internal set; } = string.Empty;
        public string ButtonNum { get; internal set; } = string.Empty;
        public string SigFileName { get; internal set; } = string.Empty;
        public string VarValue { get; internal set; } = string.Empty;
    }
}
