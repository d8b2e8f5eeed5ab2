namespace ZalraVex.Interface
{
    /// <summary>The FSA/HSA amounts of the requested transaction (HardwareLibrary.FsaTransFields).</summary>
    public interface IFSATransFields
    {
        decimal HealthCareAmount { get; set; }
        decimal RxAmount { get; set; }
        decimal VisionAmount { get; set; }
        decimal DentalAmount { get; set; }
        decimal ClinicalAmount { get; set; }
        decimal CopayAmount { get; set; }

        IFSATransFields SafeClone(IEasyIntegrator easyIntegrator);
        void Clear();
    }
}
