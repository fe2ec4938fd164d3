using System;
using System.Threading;
using System.Windows.Input;

namespace CALREFEN.UI.Base
{
    /// <summary>
    /// Command whose CanExecuteChanged is raised by Update, on the thread that created the command.
    /// </summary>
    public abstract class CommandBase : ICommand
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        public void Update()
        {
            if (_context != null && SynchronizationContext.Current != _context)
            {
                _context.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            }
            else
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

// The programs' views import this namespace.
namespace CALREFEN.UI.Commands
{
}
