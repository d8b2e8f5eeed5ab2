namespace Messaging.Messages
{
    /// <summary>A signature string captured or to be displayed.</summary>
    public class SignatureCaptured
    {
        public string Signature { get; set; }
        /// <summary>The device's own request to have the signature accepted or rejected (Clover), handed back to the device as is.</summary>
        public object VerifySignatureRequest { get; set; }
    }
}
