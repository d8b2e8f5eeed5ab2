/*
 * Holds one ShowForm prompt. PopulateFields reads the title, the message and three button captions
 * from the request's FormFields child and sets Result back to -1. SetResults writes Result onto
 * the element it is given.
 */
using System.Xml;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>The ShowForm command's form: read from the request's FormFields element, the pressed button written back.</summary>
    public class FormFields : IFormFields
    {
        private const string FORM_FIELDS = "FormFields";

        public string Title { get; set; } = "";
        public string Message { get; set; } = "";
        public string Button1Text { get; set; } = "";
        public string Button2Text { get; set; } = "";
        public string Button3Text { get; set; } = "";
        public int Result { get; set; } = -1;

        public void PopulateFields(XmlElement root)
        {
            var form = root.GetElement(FORM_FIELDS);
            Title = form.GetField("Title");
            Message = form.GetField("Message");
            Button1Text = form.GetField("Button1Text");
            Button2Text = form.GetField("Button2Text");
            Button3Text = form.GetField("Button3Text");
            // The reset keeps a Result left from an earlier form from being written back for this
            // one.
            Result = -1;
        }

        public void SetResults(XmlElement formFields)
        {
            // Result goes out as its decimal text; for example, 2 is written as "2" and the
            // untouched default as "-1".
            formFields.SetAttribute("Result", Result.ToString());
        }
    }
}
