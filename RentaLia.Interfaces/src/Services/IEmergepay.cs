using System.Threading.Tasks;

namespace RentaLia.Interfaces
{
    /// <summary>
    /// The Emergepay gateway client (EmergepayIntegration.Emergepay): runs the transaction the hub's
    /// TransFields describe (TransType picks sale, tokenized payment, refund, authorization, force,
    /// void, tokenize or token sharing).
    /// </summary>
    public interface IEmergepay
    {
        Task<IEmergepayPaymentResponse> RunTransaction();
    }
}
