using System.Collections.Generic;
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
        public void UpdateCommands(params ICommand[] commands)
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

        /// <summary>
        /// The view models this one holds directly (e.g. a frame's page stack); none by default.
        /// </summary>
        protected virtual IEnumerable<ViewModelBase> EnumerateReferencedViewModelsNonRecursive()
        {
            return Enumerable.Empty<ViewModelBase>();
        }

        /// <summary>
        /// Every view model reachable from this one, each before the ones it holds.
        /// </summary>
        protected IEnumerable<ViewModelBase> EnumerateReferencedViewModelsDepthFirst()
        {
            foreach (var viewModel in EnumerateReferencedViewModelsNonRecursive().Where(x => x != null))
            {
                yield return viewModel;
                foreach (var child in viewModel.EnumerateReferencedViewModelsDepthFirst()) yield return child;
            }
        }
    }
}
