/*
 * Base class for view models. It raises PropertyChanged by explicit name, by caller member name,
 * or from a property lambda. Its helpers post work to the UI dispatcher, pump that dispatcher
 * synchronously, or run actions on long-running tasks, optionally after a delay or on an STA
 * thread. Dispose does nothing unless it is overridden.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Utilities;
using JetBrains.Annotations;
using PropertyChanged;

namespace RentaLia.ViewModels.Abstract
{
    [AddINotifyPropertyChangedInterface]
    public abstract class ViewModelBase : IViewModel, INotifyPropertyChanged
    {
        protected readonly Dispatcher Dispatcher;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        protected void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);
        /// <summary>
        /// The lambda body must be a direct member access such as () =&gt; Name; any other
        /// expression fails the cast with an InvalidCastException.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property) => OnPropertyChanged(((MemberExpression)property.Body).Member.Name);

        protected ViewModelBase(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        protected void Dispatch(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            this.Dispatcher.BeginInvoke(action, priority);
        }

        protected void ForceRunDispatcher()
        {
            // Pushes a nested frame that exits when a Background-priority callback runs, so every
            // queued item of higher priority is processed first. It must be called on the thread
            // that owns Dispatcher, because PushFrame pumps the calling thread's dispatcher.
            DispatcherFrame frame = new DispatcherFrame();
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Background, new DispatcherOperationCallback(ExitDispatcherFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private object ExitDispatcherFrame(object frame)
        {
            ((DispatcherFrame) frame).Continue = false;
            return null;
        }

        protected Task InBackgroundWithDelay([NotNull]Action action, TimeSpan delay)
        {
            // Task.Delay without a token never faults, so the action runs after the delay; an
            // exception thrown by the action ends up in the returned task.
            return Task.Delay(delay).ContinueWith(tsk =>
            {
                if (!tsk.IsFaulted) action.Invoke();
            }, TaskContinuationOptions.LongRunning);
        }


        protected Task InBackground([NotNull] Action action)
        {
            // LongRunning hints that a dedicated thread should be used, which suits callers that
            // sleep or poll inside the action.
            return Task.Factory.StartNew(action, TaskCreationOptions.LongRunning);
        }

        protected void InStaThread(Action action)
        {
            // A null action is ignored instead of throwing.
            if (action != null)
            {
                ThreadGuard.RunSta(action);
            }
        }

        protected Task<T> InBackground<T>(Func<T> action)
        {
            return Task.Factory.StartNew(action, TaskCreationOptions.LongRunning);           
        }

        #region IDisposable

        public virtual void Dispose()
        {}

        #endregion IDisposable
    }
}
