/*
 * Carries the six FSA/HSA amounts of one request. populateTransFields zeroes them before reading
 * each one from the TransFields element. Clear zeroes them between requests, and SafeClone hands
 * out a copy.
 */
using System.Xml;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>The FSA/HSA amounts of the requested transaction.</summary>
    public class FsaTransFields : IFSATransFields
    {
        private readonly IEasyIntegrator _easyIntegrator;

        public decimal HealthCareAmount { get; set; }
        public decimal RxAmount { get; set; }
        public decimal VisionAmount { get; set; }
        public decimal DentalAmount { get; set; }
        public decimal ClinicalAmount { get; set; }
        public decimal CopayAmount { get; set; }

        public FsaTransFields(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
        }

        /// <summary>
        /// Reads the FSA/HSA amounts, attributes of the request's TransFields element named as
        /// the fields; missing ones are 0.
        /// </summary>
        public void populateTransFields(XmlElement root)
        {
            // Zeroing first means that a request with no TransFields element ends with all six
            // amounts at 0, not with the previous request's values.
            Clear();
            var element = root.GetElement("TransFields");
            if (element == null) return;
            HealthCareAmount = element.GetDecimalField(nameof(HealthCareAmount));
            RxAmount = element.GetDecimalField(nameof(RxAmount));
            VisionAmount = element.GetDecimalField(nameof(VisionAmount));
            DentalAmount = element.GetDecimalField(nameof(DentalAmount));
            ClinicalAmount = element.GetDecimalField(nameof(ClinicalAmount));
            CopayAmount = element.GetDecimalField(nameof(CopayAmount));
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The six decimals are independent values, and the
        /// copy keeps the same hub reference as this instance.
        /// </summary>
        public IFSATransFields SafeClone(IEasyIntegrator easyIntegrator)
        {
            return (FsaTransFields)MemberwiseClone();
        }

        public void Clear()
        {
            HealthCareAmount = RxAmount = VisionAmount = DentalAmount = ClinicalAmount = CopayAmount = 0m;
        }
    }
}
