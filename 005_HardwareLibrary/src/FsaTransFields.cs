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
