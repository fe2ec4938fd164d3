/*
 * Adapts plain delegates to AsyncCommandBase. The execute action runs on the background task, an
 * optional predicate decides CanExecute, and an optional callback receives the completion result.
 * The command parameter is never passed to any of them.
 */
using System;
using System.ComponentModel;

namespace CALREFEN.UI.WPF
{
    public class AsyncCommandSimple : AsyncCommandBase
    {
        public event Action OnExecuteHandler;
        public event Func<object, bool> OnCanExecuteHandler;
        public event Action<RunWorkerCompletedEventArgs> OnExecuteCompletedHandler;

        /// <summary>
        /// The handler gets the current canExecute value as its object argument, not the command
        /// parameter; that value is true when called from OnCanExecute. With no handler the value
        /// stays true.
        /// </summary>
        public void InvokeOnCanExecuteHandler(ref bool canExecute)
        {
            var handler = OnCanExecuteHandler;

            if (handler != null)
            {
                canExecute = handler(canExecute);
            }
        }

        public void InvokeOnExecuteHandler(EventArgs e)
        {
            var handler = OnExecuteHandler;

            if (handler != null)
            {
                handler();
            }
        }

        public AsyncCommandSimple(Action execute, Func<object, bool> canExecute, Action<RunWorkerCompletedEventArgs> executeCompleted = null) : this(execute)
        {
            OnCanExecuteHandler = canExecute;
            OnExecuteCompletedHandler = executeCompleted;
        }

        /// <summary>
        /// Wraps a parameterless predicate and ignores the object argument it is handed.
        /// </summary>
        public AsyncCommandSimple(Action execute, Func<bool> canExecute) : this(execute,(x)=> canExecute(),null) { }

        public AsyncCommandSimple(Action execute)
        {
            OnExecuteHandler = execute;
        }

        protected override void OnExecuteAsync(object parameter)
        {
            InvokeOnExecuteHandler(new EventArgs());
        }

        protected override bool OnCanExecute(object parameter)
        {
            bool canExecute = true;
            InvokeOnCanExecuteHandler(ref canExecute);

            return canExecute;
        }

        protected override void OnExecuteAsyncCompleted(RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            if (OnExecuteCompletedHandler != null)
            {
                OnExecuteCompletedHandler(runWorkerCompletedEventArgs);
            }
        }
    }
}
