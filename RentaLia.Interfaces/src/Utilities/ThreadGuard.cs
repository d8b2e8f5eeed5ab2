using System;
using System.Threading;
using Messaging;
using Messaging.Messages;

namespace RentaLia.Interfaces.Utilities
{
    /// <summary>Runs UI work, which needs a single-threaded apartment, from any thread.</summary>
    public static class ThreadGuard
    {
        /// <summary>
        /// Runs the action on this thread when it is STA, else on a new STA thread, and returns
        /// when it has finished. A failure of the action is logged, not thrown.
        /// </summary>
        public static void RunSta(Action action)
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                Guarded(action);
                return;
            }
            var thread = new Thread(() => Guarded(action));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        private static void Guarded(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                MessageBus.Send(new LogMessage { Text = "Exception in ThreadGuard.RunSta : " + e });
            }
        }
    }
}
