/*
 * Adapts delegates to AsyncCommandBase while passing the command parameter through. The execute
 * action receives the parameter on the background task, and the predicate receives it with a
 * default value. The optional completion callback gets the outcome.
 */
using System;
using System.ComponentModel;

namespace CALREFEN.UI.WPF
{
    public class AsyncCommandWithParameter : AsyncCommandBase
    {
        public event Action<object> OnExecuteHandler;
        public event Func<object, bool, bool> OnCanExecuteHandler;
        public event Action<RunWorkerCompletedEventArgs> OnExecuteCompletedHandler;

        /// <summary>
        /// canExecute arrives as true from OnCanExecute, and the handler's return value replaces
        /// it. With no handler, CanExecute is false only while a non-reentrant run is in progress.
        /// </summary>
        public void InvokeOnCanExecuteHandler(object parameter, ref bool canExecute)
        {
            var handler = OnCanExecuteHandler;

            if (handler != null)
            {
                canExecute = handler(parameter, canExecute);
            }
        }

        /// <summary>
        /// The EventArgs argument is unused; only the parameter reaches the handler.
        /// </summary>
        public void InvokeOnExecuteHandler(object parameter, EventArgs e)
        {
            var handler = OnExecuteHandler;

            if (handler != null)
            {
                handler(parameter);
            }
        }

        public AsyncCommandWithParameter(Action<object> execute, Func<object, bool, bool> canExecute, Action<RunWorkerCompletedEventArgs> executeCompleted = null) : this(execute)
        {
            OnCanExecuteHandler = canExecute;
            OnExecuteCompletedHandler = executeCompleted;
        }

        public AsyncCommandWithParameter(Action<object> execute)
        {
            OnExecuteHandler = execute;
        }

        protected override void OnExecuteAsync(object parameter)
        {
            InvokeOnExecuteHandler(parameter, new EventArgs());
        }

        protected override bool OnCanExecute(object parameter)
        {
            bool canExecute = true;
            InvokeOnCanExecuteHandler(parameter, ref canExecute);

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
