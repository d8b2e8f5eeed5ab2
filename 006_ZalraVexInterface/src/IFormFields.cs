using System.Xml;

namespace ZalraVex.Interface
{
    /// <summary>The form the ShowForm command puts on the device: a title, a message and up to three buttons.</summary>
    public interface IFormFields
    {
        string Title { get; set; }
        string Message { get; set; }
        string Button1Text { get; set; }
        string Button2Text { get; set; }
        string Button3Text { get; set; }
        /// <summary>The button pressed (1-3), 0 for none, -1 when the form failed.</summary>
        int Result { get; set; }

        /// <summary>Reads the FormFields element of the request's root.</summary>
        void PopulateFields(XmlElement root);
        /// <summary>Writes the result into the reply's FormFields element.</summary>
        void SetResults(XmlElement formFields);
    }
}
