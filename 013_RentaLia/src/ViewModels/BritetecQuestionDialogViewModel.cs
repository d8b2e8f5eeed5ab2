/*
 * A Yes/No question dialog that records the user's answer in Result and then closes. Message and
 * Message2 hold the text, and Message2Color holds a brush for the second line. Yes maps to Accept
 * and No maps to Decline. Each one sets Result before calling TryCloseScreen, so a caller reading
 * Result after the dialog closes sees the answer. Result defaults to false.
 */
namespace RentaLia.ViewModels
{
	using System.Windows.Media;
	using System.Windows.Threading;
	using ZalraVex.Interface;
	using RentaLia.Interfaces;
	using RentaLia.ViewModels.Abstract;
	using CommandWpf = GalaSoft.MvvmLight.CommandWpf;

	public class BritetecQuestionDialogViewModel : BritetecDialogViewModel, IBritetecQuestionDialogViewModel
	{
		private string _message;
		private bool _result;

		public string Message
		{
			get => _message;
			set
			{
				if (string.Equals(_message, value, System.StringComparison.Ordinal))
					return;
				_message = value;
				OnPropertyChanged(nameof(Message));
			}
		}

		public bool Result
		{
			get => _result;
			set
			{
				if (_result == value)
					return;
				_result = value;
				OnPropertyChanged(nameof(Result));
			}
		}

		private string _message2;

		public string Message2
		{
			get => _message2;
			set
			{
				if (string.Equals(_message2, value, System.StringComparison.Ordinal))
					return;
				_message2 = value;
				OnPropertyChanged(nameof(Message2));
			}
		}

		private SolidColorBrush _message2Color;

		public SolidColorBrush Message2Color
		{
			get => _message2Color;
			set
			{
				// Object.Equals is used here, so two brushes that compare equal will not raise a
				// notification.
				if (Equals(_message2Color, value))
					return;
				_message2Color = value;
				OnPropertyChanged(nameof(Message2Color));
			}
		}

		public BritetecQuestionDialogViewModel(IEasyIntegrator easyIntegrator) : base(Dispatcher.CurrentDispatcher, easyIntegrator)
		{
			Icon = InfoIconPath;
			ContentControl = new MessageControl();
			ProgressButtonLabel = "Yes";
			ProgressButtonCommand = new CommandWpf::RelayCommand(Accept, false);
			RegressButtonLabel = "No";
			RegressButtonCommand = new CommandWpf::RelayCommand(Decline, false);
			// Activation is queued on the dispatcher at Loaded priority instead of being called
			// directly. It runs after the constructor returns and once higher-priority dispatcher
			// work has been processed.
			Dispatch(TryActivateWindow, DispatcherPriority.Loaded);
		}

		private void Accept()
		{
			Result = true;
			TryCloseScreen();
		}

		private void Decline()
		{
			Result = false;
			TryCloseScreen();
		}
	}
}
