namespace ZalraVex.Interface
{
    /// <summary>Which card-entry fields a transaction type uses.</summary>
    public class TransFeatures
    {
        /// <summary>The last four digits of a swiped card may be asked for, to check the card.</summary>
        public bool AllowLastFour { get; set; }
        public bool ShowSwipeAddressFields { get; set; }
        public bool ShowManualAddressFields { get; set; }
        public bool UseExpirationDate { get; set; }
        public bool UseCvvCode { get; set; }
    }

    public static class TransFeaturesExtensions
    {
        /// <summary>
        /// The fields of the current TransType: keyed credit sales, authorisations and card saves
        /// take expiry, CVV and address; forces and returns take expiry and address; a swiped card
        /// needs no address (the card is present) and may be checked by its last four digits.
        /// Voids, gift and debit take none of these.
        /// </summary>
        public static TransFeatures GetFeaturesForTransactionType(this IEasyIntegrator easyIntegrator)
        {
            var transType = easyIntegrator.TransFields?.TransType ?? string.Empty;
            var features = new TransFeatures();
            switch (transType)
            {
                case "CreditSale":
                case "CreditAuth":
                case "CreditSaveCard":
                case "AddCreditPayment":
                case "UpdatePayments":
                    features.AllowLastFour = true;
                    features.ShowManualAddressFields = true;
                    features.UseExpirationDate = true;
                    features.UseCvvCode = true;
                    break;
                case "CreditForce":
                case "CreditReturn":
                    features.AllowLastFour = true;
                    features.ShowManualAddressFields = true;
                    features.UseExpirationDate = true;
                    break;
            }
            return features;
        }
    }
}
