using System;
using System.Windows.Forms;

namespace Messaging.Messages
{
    /// <summary>A payment to confirm; Callback gets the answer, Yes or No.</summary>
    public class ShowPaymentConfirmation
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public MessageBoxIcon Icon { get; set; }
        public bool NoAsDefaultButton { get; set; }
        public Action<DialogResult> Callback { get; set; }
    }
}
