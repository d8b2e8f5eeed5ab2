/*
 * Shows a "Processing" dialog with an animated progress control and an info icon. It closes itself
 * when the message bus delivers either Shutdown or CloseProgressWindow.
 */
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.ViewModels.Abstract;
using IOC;
using Messaging;
using Messaging.Messages;

namespace RentaLia.ViewModels
{
	using System.Windows.Threading;

	public class ProgressViewModel : BritetecDialogViewModel, IProgressViewModel
    {
        public ProgressViewModel(IEasyIntegrator easyIntegrator) : base(Dispatcher.CurrentDispatcher, easyIntegrator)
        {
            Title = "Processing";
            ContentControl = new ProgressControl();
            Icon = InfoIconPath;
            Animate = true;

            MessageBus.Receive<Shutdown>(this, _ =>
            {
                TryCloseScreen();
            });

            MessageBus.Receive<CloseProgressWindow>(this, _ =>
            {
                TryCloseScreen();
            });
        }

		
        private bool _Animate;

        /// <summary>
        /// The setter raises PropertyChanged only when the value actually changes, so setting true
        /// twice notifies once.
        /// </summary>
        public bool Animate
        {
            get => this._Animate;
            set
            {
                if(_Animate == value)
                    return;
                this._Animate = value;
                this.OnPropertyChanged(nameof(Animate));
            }
        }
    }
}
