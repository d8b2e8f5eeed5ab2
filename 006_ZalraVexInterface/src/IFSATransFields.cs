using System.Xml;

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

        /// <summary>Clears the amounts, then reads them from the attributes of the first TransFields element below root (at any depth), when there is one.</summary>
        void populateTransFields(XmlElement root);
        IFSATransFields SafeClone(IEasyIntegrator easyIntegrator);
        void Clear();
    }
}
