/*
 * Wraps delegates as a command; the parameterless overloads drop the command parameter, and
 * Execute checks CanExecute first, so calling a disabled command does nothing.
 */
using System;

namespace CALREFEN.UI.Base
{
    /// <summary>
    /// Command that relays Execute and CanExecute to delegates; without a CanExecute delegate it can
    /// always execute.
    /// </summary>
    public class RelayCommand : CommandBase
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action execute)
            : this(_ => execute())
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
            : this(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            // Only execute is required; a null one throws here instead of at the first Execute.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public override bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public override void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(parameter);
            }
        }
    }
}
