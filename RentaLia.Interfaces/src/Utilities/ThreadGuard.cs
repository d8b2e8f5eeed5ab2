using System;
using System.Threading;

namespace RentaLia.Interfaces.Utilities
{
    /// <summary>Runs work that needs a single-threaded apartment (WPF windows) on one.</summary>
    public static class ThreadGuard
    {
        /// <summary>
        /// Runs the action on the calling thread when it is already STA; otherwise on a new STA
        /// thread, waiting for it to finish. An exception thrown by the action is rethrown here.
        /// </summary>
        public static void RunSta(Action action)
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                action();
                return;
            }

            Exception error = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) throw new InvalidOperationException("The STA action failed: " + error.Message, error);
        }
    }
}
