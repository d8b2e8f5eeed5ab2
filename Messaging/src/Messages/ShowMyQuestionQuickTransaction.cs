using System;
using System.Windows.Forms;

namespace Messaging.Messages
{
    /// <summary>A Yes/No question asked during a quick transaction; Callback runs when the answer is Yes.</summary>
    public class ShowMyQuestionQuickTransaction
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public MessageBoxIcon Icon { get; set; }
        public bool NoAsDefaultButton { get; set; }
        public Action Callback { get; set; }
    }
}
