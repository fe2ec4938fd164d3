/*
 * Wraps an Action as a WPF ICommand. CanExecuteChanged forwards its handlers to
 * CommandManager.RequerySuggested, so WPF's requery raises them, not this class.
 */
using System;
using System.Windows.Input;

namespace Tool.CenServiceTool.Commands
{
    /// <summary>
    /// Command that runs a parameterless action; it can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            // A null action is rejected here, so Execute needs no check.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}
