/*
 * Shows the outcome of a batch close in a dialog with an OK button. The constructor sets up the
 * dialog and starts a close timer from the configured results timeout. It then copies counts,
 * settled amounts and messages from the integrator's close-batch fields into bindable properties.
 * Each setter raises PropertyChanged only when the value actually changes. The submitted and gift
 * figures stay nullable, so the view can tell a value that was not filled in from a zero.
 */
namespace RentaLia.ViewModels
{
	using System;
	using System.Xml.Serialization;
	using ZalraVex.Interface;
	using RentaLia.Interfaces;
	using RentaLia.ViewModels.Abstract;
	using CommandWpf = GalaSoft.MvvmLight.CommandWpf;

	public class BatchDetailInfoViewModel : BritetecDialogViewModel, IBatchDetailInfoViewModel
	{
		private string _creditMessage;
		private int _credits;
		private decimal _creditSettled;
		/// <summary>
		/// Null unless the processor and mode check in the constructor copies a value in, and the
		/// same holds for the debit and gift figures below.
		/// </summary>
		private decimal? _creditSubmitted;
		private string _debitMessage;
		private int _debits;
		private decimal _debitSettled;
		private decimal? _debitSubmitted;
		private int? _gifts;
		private decimal? _giftsSubmitted;

		public BatchDetailInfoViewModel(IEasyIntegrator easyIntegrator) : base(System.Windows.Threading.Dispatcher.CurrentDispatcher, easyIntegrator)
		{
			Icon = InfoIconPath;
			Title = "Close Batch";
			ContentControl = new CloseBatchInfoControl();
			ProgressButtonLabel = "OK";
			// The close timer is started before the OK command exists. The timeout value is taken
			// as is from ResultsScreenTimeout in the config fields.
			StartBatchCloseScreenTimer(easyIntegrator.ConfigFields.ResultsScreenTimeout);
			// OK and the timer both end in TryCloseScreen, so the user can close early or let the
			// screen close on its own.
			ProgressButtonCommand = new CommandWpf::RelayCommand(TryCloseScreen, false);

			ZalraVex.Interface.ICloseBatchFields fields = easyIntegrator.CloseBatchFields;
			// A message that is null, empty or only spaces is stored as null, so a result message
			// of "   " binds as missing rather than as blank text.
			CreditMessage = string.IsNullOrWhiteSpace(fields.CreditResultMessage) ? null : fields.CreditResultMessage;
			DebitMessage = string.IsNullOrWhiteSpace(fields.DebitResultMessage) ? null : fields.DebitResultMessage;
			Credits = fields.CreditCount;
			CreditSettled = fields.CreditSettled;
			Debits = fields.DebitCount;
			DebitSettled = fields.DebitSettled;
			// Submitted totals and gift figures are filled in only in customer mode with a processor
			// other than PROCESSOR_MIVONO_NET, or with the local-server processor in any mode.
			// Otherwise these nullable properties stay null.
			if (!(!easyIntegrator.ConfigFields.inCustomerMode() ||
				easyIntegrator.ConfigFields.Processor.ToLower().Equals(easyIntegrator.ConfigFields.PROCESSOR_MIVONO_NET.ToLower())) ||
				easyIntegrator.ConfigFields.Processor.ToLower().Equals(easyIntegrator.ConfigFields.PROCESSOR_LOCAL_SERVER.ToLower()))
			{
				CreditSubmitted = fields.CreditSubmitted;
				DebitSubmitted = fields.DebitSubmitted;
				Gifts = fields.GiftCount;
				GiftsSubmitted = fields.GiftSubmitted;
			}
		}

		public string CreditMessage
		{
			get => _creditMessage;
			set
			{
				// Ordinal comparison means only an exact character match counts as unchanged, and
				// then no change notification is sent.
				if (string.Equals(_creditMessage, value, StringComparison.Ordinal))
					return;
				_creditMessage = value;
				OnPropertyChanged(nameof(CreditMessage));
			}
		}

		public int Credits
		{
			get => _credits;
			set
			{
				if (_credits == value)
					return;
				_credits = value;
				OnPropertyChanged(nameof(Credits));
			}
		}

		public decimal CreditSettled
		{
			get => _creditSettled;
			set
			{
				if (decimal.Equals(_creditSettled, value))
					return;
				_creditSettled = value;
				OnPropertyChanged(nameof(CreditSettled));
			}
		}

		public decimal? CreditSubmitted
		{
			get => _creditSubmitted;
			set
			{
				// Nullable equality treats null and 0 as different, so going from null to 0m still
				// raises PropertyChanged, while null to null does not.
				if (_creditSubmitted == value)
					return;
				_creditSubmitted = value;
				OnPropertyChanged(nameof(CreditSubmitted));
			}
		}

		public string DebitMessage
		{
			get => _debitMessage;
			set
			{
				if (string.Equals(_debitMessage, value, StringComparison.Ordinal))
					return;
				_debitMessage = value;
				OnPropertyChanged(nameof(DebitMessage));
			}
		}

		public int Debits
		{
			get => _debits;
			set
			{
				if (_debits == value)
					return;
				_debits = value;
				OnPropertyChanged(nameof(Debits));
			}
		}

		public decimal DebitSettled
		{
			get => _debitSettled;
			set
			{
				if (decimal.Equals(_debitSettled, value))
					return;
				_debitSettled = value;
				OnPropertyChanged(nameof(DebitSettled));
			}
		}

		public decimal? DebitSubmitted
		{
			get => _debitSubmitted;
			set
			{
				if (_debitSubmitted == value)
					return;
				_debitSubmitted = value;
				OnPropertyChanged(nameof(DebitSubmitted));
			}
		}

		public int? Gifts
		{
			get => _gifts;
			set
			{
				if (_gifts == value)
					return;
				_gifts = value;
				OnPropertyChanged(nameof(Gifts));
			}
		}

		public decimal? GiftsSubmitted
		{
			get => _giftsSubmitted;
			set
			{
				if (_giftsSubmitted == value)
					return;
				_giftsSubmitted = value;
				OnPropertyChanged(nameof(GiftsSubmitted));
			}
		}
	}
}
