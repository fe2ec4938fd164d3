using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace CALREFEN.UI.Base
{
    /// <summary>
    /// Base of all view models: raises PropertyChanged and refreshes the CanExecute state of commands.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Re-queries CanExecute of the given commands; with none given, of every command property of
        /// this view model.
        /// </summary>
        protected void UpdateCommands(params ICommand[] commands)
        {
            if (commands == null || commands.Length == 0)
            {
                commands = GetType().GetProperties()
                                    .Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
                                    .Select(p => p.GetValue(this) as ICommand)
                                    .ToArray();
            }

            foreach (var command in commands.OfType<CommandBase>())
            {
                command.Update();
            }
        }
    }
}
