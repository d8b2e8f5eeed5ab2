namespace FentaNix
{
    /// <summary>
    /// Property names as constants, for property-change notices (OnPropertyChanged(Cr.Title)).
    /// Each value is the name itself.
    /// </summary>
    public static class Cr
    {
        public const string AchModel = nameof(AchModel);
        public const string ActionButtonCommand = nameof(ActionButtonCommand);
        public const string ActionButtonLabel = nameof(ActionButtonLabel);
        public const string AmountLabel = nameof(AmountLabel);
        public const string AmountModel = nameof(AmountModel);
        public const string CanEditAmount = nameof(CanEditAmount);
        public const string CardEnteredCommand = nameof(CardEnteredCommand);
        public const string CardEntryModel = nameof(CardEntryModel);
        public const string ContentControl = nameof(ContentControl);
        public const string ContextControl = nameof(ContextControl);
        public const string DialogOptionInfo = nameof(DialogOptionInfo);
        public const string DialogResult = nameof(DialogResult);
        public const string Icon = nameof(Icon);
        public const string IsWarning = nameof(IsWarning);
        public const string MoveFocusCommand = nameof(MoveFocusCommand);
        public const string PaymentsModel = nameof(PaymentsModel);
        public const string ProgressButtonCommand = nameof(ProgressButtonCommand);
        public const string ProgressButtonLabel = nameof(ProgressButtonLabel);
        public const string RegressButtonCommand = nameof(RegressButtonCommand);
        public const string RegressButtonLabel = nameof(RegressButtonLabel);
        public const string ResultsModel = nameof(ResultsModel);
        public const string ShowSubAmount = nameof(ShowSubAmount);
        public const string ShowTip = nameof(ShowTip);
        public const string SubAmount = nameof(SubAmount);
        public const string TaxModel = nameof(TaxModel);
        public const string TipAmount = nameof(TipAmount);
        public const string Title = nameof(Title);
        public const string TitleColor = nameof(TitleColor);
        public const string VersionInfo = nameof(VersionInfo);
        public const string VoiceAuthCheckedCommand = nameof(VoiceAuthCheckedCommand);
    }
}
