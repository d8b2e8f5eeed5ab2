/*
 * Keeps a reply's receipt lines by name; Copy gives a separate dictionary, so a clone's lines can
 * change apart from the source's.
 */
using System.Collections.Generic;
using System.Xml;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>The receipt lines a device or gateway returns, by name.</summary>
    public class ReceiptFields : IReceiptFields
    {
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();

        public ReceiptFields Copy()
        {
            var copy = new ReceiptFields();
            foreach (var field in Fields) copy.Fields[field.Key] = field.Value;
            return copy;
        }

        /// <summary>
        /// Each line becomes an attribute named by its key, and an attribute already on the element
        /// with that name is overwritten.
        /// </summary>
        public void getReceiptFieldsAsXml(XmlElement receipt)
        {
            foreach (var field in Fields)
                receipt.SetAttribute(field.Key, field.Value);
        }
    }
}
