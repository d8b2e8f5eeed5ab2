namespace RentaLia.Interfaces
{
    /// <summary>How a dialog presents itself: plain information, or a question with a choice.</summary>
    public enum DialogType
    {
        Info,
        ContextualQuestion,
    }

    /// <summary>The choice made in the debit-or-credit dialog.</summary>
    public enum TransactionType
    {
        CreditSale,
        DebitSale,
    }
}
