namespace ZalraVex.Interface.DTO
{
    /// <summary>What the payment service knows about a card range (BIN).</summary>
    public class CardTypeInfo
    {
        /// <summary>The card type code, as CardTypeParser gives it (for example "VS").</summary>
        public string CardType { get; set; }
    }
}
