using System.Collections.Generic;
using System.Xml;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>The receipt lines a device or gateway returns, by name.</summary>
    public class ReceiptFields : IReceiptFields
    {
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();

        public void getReceiptFieldsAsXml(XmlElement receipt)
        {
            foreach (var field in Fields)
                receipt.SetAttribute(field.Key, field.Value);
        }
    }
}
