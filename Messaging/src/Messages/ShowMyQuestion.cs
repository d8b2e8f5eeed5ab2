using System;
using System.Windows.Forms;

namespace Messaging.Messages
{
    /// <summary>A Yes/No question; Callback runs when the answer is Yes.</summary>
    public class ShowMyQuestion
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public MessageBoxIcon Icon { get; set; }
        public bool NoAsDefaultButton { get; set; }
        public Action Callback { get; set; }
    }
}
