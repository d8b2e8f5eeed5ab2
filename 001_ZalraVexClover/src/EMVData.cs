/*
 * Copies EMV details out of a Clover CardTransaction's extra dictionary into five string
 * properties through one static factory method.
 */
using System.Linq;

namespace ZalraVex.Clover
{
    class EMVData
    {
        #region extra keys

        /// <summary>
        /// Keys looked up in the transaction's extra dictionary; each one fills exactly one
        /// property below.
        /// </summary>
        private const string CVM_RESULT = "cvmResult";
        private const string ROUTING_INDICATOR = "routingIndicator";
        private const string AID = "applicationIdentifier";
        private const string APPLICATION = "applicationLabel";
        private const string AUTHORIZER = "authorizingNetworkName";

        #endregion

        internal string CVMResult { get; set; }
        internal string RoutingIndicator { get; set; }
        internal string ApplicationIdentifier { get; set; }
        internal string ApplicationLabel{ get; set; }
        internal string Authorizer { get; set; }


        /// <summary>
        /// Gets EMV data from CardTransaction object
        /// </summary>
        /// <param name="cardTransaction"></param>
        /// <returns></returns>
        internal static EMVData GetEMVData(com.clover.sdk.v3.payments.CardTransaction cardTransaction)
        {
            // Stays null when no card transaction is passed, so callers must check the result for
            // null before reading properties.
            EMVData val = null;

            if (cardTransaction != null)
            {
                val = new EMVData();
                // A missing key yields string.Empty instead of throwing. For example, an extra
                // dictionary without applicationLabel leaves ApplicationLabel empty while the
                // other properties are still read.
                val.ApplicationIdentifier = cardTransaction.extra.ContainsKey(AID) ? cardTransaction.extra[AID] : string.Empty;
                val.Authorizer = cardTransaction.extra.ContainsKey(AUTHORIZER) ? cardTransaction.extra[AUTHORIZER] : string.Empty;
                val.ApplicationLabel = cardTransaction.extra.ContainsKey(APPLICATION) ? cardTransaction.extra[APPLICATION] : string.Empty;
                val.CVMResult = cardTransaction.extra.ContainsKey(CVM_RESULT) ? cardTransaction.extra[CVM_RESULT] : string.Empty;
                val.RoutingIndicator = cardTransaction.extra.ContainsKey(ROUTING_INDICATOR) ? cardTransaction.extra[ROUTING_INDICATOR] : string.Empty;
            }

            return val;
        }
    }
}
