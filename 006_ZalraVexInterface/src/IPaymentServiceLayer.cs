using ZalraVex.Interface.DTO;

namespace ZalraVex.Interface
{
    /// <summary>The payment service, asked for what CardTypeParser cannot tell from a BIN alone.</summary>
    public interface IPaymentServiceLayer
    {
        /// <summary>The card type of the card range bin (its first six digits); null when unknown.</summary>
        CardTypeInfo GetCardTypeInfo(string bin);
    }
}
