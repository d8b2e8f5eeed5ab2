// Stand-in for the MagTek IPAD SDK (IPADLib): a plain pad kept in memory. It holds the user
// configuration block and answers a card request the way a pad nobody swipes does: with a
// Timeout result once the request's time runs out, or Cancelled when the request is ended.
using System;
using System.Threading;

namespace IPADLib
{
    public class IPAD : IDisposable
    {
        /// <summary>Length of the user configuration block.</summary>
        public const int UserConfigLength = 16;

        private byte[] _userConfig = new byte[UserConfigLength];
        private Timer _request;
        private readonly object _sync = new object();

        public event CardRequestCompleteEventHandler CardRequestCompleteEvent;

        public bool IsOpen { get; private set; }

        /// <summary>Opens the pad; the stand-in pad is always present.</summary>
        public OpStatus Open()
        {
            IsOpen = true;
            return OpStatus.OK;
        }

        /// <summary>Ends any card request and closes the pad.</summary>
        public void Close()
        {
            CancelRequest();
            IsOpen = false;
        }

        /// <summary>Returns a copy of the user configuration block.</summary>
        public byte[] GetUserConfig()
        {
            if (!IsOpen) throw new InvalidOperationException("The IPAD is not open.");
            return (byte[])_userConfig.Clone();
        }

        /// <summary>Stores a user configuration block of the pad's length.</summary>
        public OpStatus SetUserConfig(byte[] config)
        {
            if (!IsOpen) return OpStatus.NotOpen;
            if (config == null || config.Length != UserConfigLength) return OpStatus.Failed;
            _userConfig = (byte[])config.Clone();
            return OpStatus.OK;
        }

        /// <summary>
        /// Starts waiting for a card for the given seconds; a request already running is replaced.
        /// CardRequestCompleteEvent is raised when the time runs out.
        /// </summary>
        public OpStatus RequestCard(int timeoutSeconds, CardMsg message, Buzzer buzzer)
        {
            if (!IsOpen) return OpStatus.NotOpen;
            lock (_sync)
            {
                _request?.Dispose();
                _request = new Timer(_ => Complete(CardStatus.Timeout), null, TimeSpan.FromSeconds(Math.Max(0, timeoutSeconds)), Timeout.InfiniteTimeSpan);
            }
            return OpStatus.OK;
        }

        /// <summary>Ends a running card request, which completes as Cancelled.</summary>
        public void CancelRequest()
        {
            bool running;
            lock (_sync)
            {
                running = _request != null;
                _request?.Dispose();
                _request = null;
            }
            if (running) Raise(CardStatus.Cancelled);
        }

        private void Complete(CardStatus status)
        {
            lock (_sync)
            {
                if (_request == null) return;
                _request.Dispose();
                _request = null;
            }
            Raise(status);
        }

        private void Raise(CardStatus status) =>
            CardRequestCompleteEvent?.Invoke(this, new CardRequestCompleteEventArgs(OpStatus.OK, status, null));

        public void Dispose() => Close();
    }
}
