/*
 * Drives a single command-bar button that toggles between stopping and starting through the
 * supplied delegates. Whether it is running is read from canStop each time the command's
 * CanExecute is queried, and IsExecuting is true while a start or stop is in progress.
 */
using CALREFEN.UI.WPF.Base;
using System;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DataDisplay
{
    public class StartStopButtonCommandBarItemViewModel : PageHeaderCommandBarItemViewModel
    {
        private bool _isRunning;
        private bool _isExecuting;

        public Action Start { get; set; }
        public Func<object?, bool> CanStart { get; set; }
        public Action Stop { get; set; }
        public Func<object?, bool> CanStop { get; set; }

        public bool IsRunning
        {
            get => _isRunning;
            private set
            {
                _isRunning = value;
                OnPropertyChanged();
            }
        }

        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                OnPropertyChanged();
            }
        }

        public StartStopButtonCommandBarItemViewModel(Action start, Func<object?, bool> canStart, Action stop, Func<object?, bool> canStop)
        {
            Start = start;
            CanStart = canStart;
            Stop = stop;
            CanStop = canStop;
            Command = new AsyncCommandSimple(Execute, CanExecute);
        }

        /// <summary>
        /// The command is always executable. This call only refreshes IsRunning from CanStop as a
        /// side effect.
        /// </summary>
        private bool CanExecute(object? arg)
        {
            EvaluateState();
            return true;
        }

        private void EvaluateState()
        {
            IsRunning = CanStop(null);
        }

        /// <summary>
        /// Stop takes precedence: when both are possible only Stop runs, and when neither is,
        /// nothing happens. The finally clears IsExecuting even if the delegate throws.
        /// </summary>
        private void Execute()
        {
            IsExecuting = true;

            try
            {
                if (CanStop(null))
                {
                    Stop();
                }
                else if (CanStart(null))
                {
                    Start();
                }
            }
            finally
            {
                IsExecuting = false;
            }
        }
    }
}
