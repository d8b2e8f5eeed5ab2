/*
 * Adds window lifetime to ViewModelBase. It answers TryActivateWindow messages by raising
 * ActivateWindow on the dispatcher, and it can close itself after a one-shot timer. Closing stops
 * the timer, raises CloseScreen on the dispatcher and sends a window-closed message.
 */
using System.Threading;
using System.Windows.Threading;
using RentaLia.Interfaces;
using Messaging;
using Messaging.Messages;

namespace RentaLia.ViewModels.Abstract
{
    public abstract class WindowedViewModel : ViewModelBase, IWindowedViewModel
    {
        public event CloseScreen CloseScreen;

        public event ActivateWindow ActivateWindow;

        public bool InTestMode { get; set; }

        private Timer _resultsScreenTimer;

        protected WindowedViewModel(Dispatcher dispatcher) : base(dispatcher)
        {
            MessageBus.Receive<TryActivateWindow>(this, _ => TryActivateWindow());
        }
        
        protected void StartBatchCloseScreenTimer(int timeToCloseInSeconds)
        {
            // Zero selects the default of 30 seconds; for example 0 closes after 30 s and 5 after
            // 5 s. The Timeout.Infinite period makes the timer fire only once.
            int secondsToExpireScreen = timeToCloseInSeconds == 0 ?
                30 : timeToCloseInSeconds;
            _resultsScreenTimer = new Timer(ResultsScreenTimeout, null, secondsToExpireScreen * 1000, Timeout.Infinite);
        }

        private void ResultsScreenTimeout(object state)
        {
            // Runs on a thread-pool thread, which is why TryCloseScreen raises its event through
            // Dispatch.
            TryCloseScreen();
        }

        protected void StopResultsScreenTimer()
        {
            _resultsScreenTimer?.Dispose();
        }

        protected virtual void TryCloseScreen()
        {
            this.StopResultsScreenTimer();
            // The handler is copied to a local so that the dispatched lambda uses the subscribers
            // present now, and a null check can't race with an unsubscribe.
            var closeScreen = this.CloseScreen;
            if (closeScreen != null) Dispatch(() => closeScreen(this), DispatcherPriority.Normal);  
            MessageBus.Send(new BritetecWindowClosed());
        }

        protected void TryActivateWindow()
        {
            var activateWindow = this.ActivateWindow;
            if (activateWindow != null) Dispatch(() => activateWindow(this), DispatcherPriority.Normal);
        }
    }
}
