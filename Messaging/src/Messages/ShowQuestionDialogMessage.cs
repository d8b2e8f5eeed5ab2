namespace Messaging.Messages
{
    /// <summary>Asks the user a Yes/No question; the answer is written to Result.Value.</summary>
    public class ShowQuestionDialogMessage
    {
        public string Title { get; set; }
        public string Question { get; set; }
        public ValueStorage<bool> Result { get; set; }
    }
}
