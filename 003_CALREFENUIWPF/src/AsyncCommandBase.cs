/*
 * Runs a command's work on a background task and tracks it through IsExecuting, which raises
 * PropertyChanged whenever it is set. Execute sets IsExecuting and starts OnExecuteAsync. A
 * continuation then clears IsExecuting and reports the outcome through OnExecuteAsyncCompleted.
 * While IsReentrant is false, CanExecute reports false until that continuation has run.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CALREFEN.Common.Logging;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF
{
    public abstract class AsyncCommandBase : CommandBase
    {
        protected AsyncCommandBase()
        {
            // Non-reentrant by default. Subclasses may set IsReentrant so that CanExecute can pass
            // while an operation is running.
            IsReentrant = false;
        }

        public bool IsReentrant { get; protected set; }

        private bool _isExecuting;

        public bool IsExecuting
        {
            get
            {
                return _isExecuting;
            }
            private set
            {
                _isExecuting = value;
                OnPropertyChanged();
                Update();
            }
        }

        private readonly object _reentrantLock = new object();

        protected abstract void OnExecuteAsync(object parameter);
        protected abstract bool OnCanExecute(object parameter);
        protected virtual void OnExecuteAsyncCompleted(RunWorkerCompletedEventArgs runWorkerCompletedEventArgs) { }

        public override void Execute(object parameter)
        {
            StartAsyncOperation(parameter);
        }

        public override bool CanExecute(object parameter)
        {
            if (IsReentrant == false 
                && IsExecuting)
            {
                return false;
            }

            return OnCanExecute(parameter);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void StartAsyncOperation(object parameter)
        {
            // The lock covers only starting the task, not its run, so it serializes concurrent
            // Execute calls but does not wait for the work to finish.
            lock (_reentrantLock)
            {
                try
                {
                    IsExecuting = true;

                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        OnExecuteAsync(parameter);
                    }).ContinueWith(x =>
                    {
                        // The continuation runs after success and failure alike. x.Exception is
                        // null on success; otherwise its first inner exception becomes Error, and
                        // Cancelled is false.
                        OnExecuteAsyncCompletedInternal(new RunWorkerCompletedEventArgs(null, x.Exception?.InnerException, false));
                    });
                }
                catch (Exception ex)
                {
                    IsExecuting = false;
                    Logger.Error($"Error starting async command background worker: {ex.Message}");
                    // If the task could not be started, the error is passed on with Cancelled set
                    // to true.
                    OnExecuteAsyncCompletedInternal(new RunWorkerCompletedEventArgs(null, ex, true));
                }
            }
        }

        private void OnExecuteAsyncCompletedInternal(RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            IsExecuting = false;
            Update();
            OnExecuteAsyncCompleted(runWorkerCompletedEventArgs);
        }
    }
}
