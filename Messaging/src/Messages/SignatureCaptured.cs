namespace Messaging.Messages
{
    /// <summary>A signature string captured or to be displayed.</summary>
    public class SignatureCaptured
    {
        public string Signature { get; set; }
    }
}
