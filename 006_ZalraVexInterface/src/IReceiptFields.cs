using System.Xml;

namespace ZalraVex.Interface
{
    /// <summary>The receipt lines of a result (HardwareLibrary.ReceiptFields).</summary>
    public interface IReceiptFields
    {
        /// <summary>Writes the receipt lines as attributes of the reply's Receipt element.</summary>
        void getReceiptFieldsAsXml(XmlElement receipt);
    }
}
