namespace Messaging.Messages
{
    /// <summary>The card type is known (AX, VS, CU, DC, IT, IS, JC, MC, XX).</summary>
    public class UpdateCardType
    {
        public string CardType { get; set; }
    }
}
