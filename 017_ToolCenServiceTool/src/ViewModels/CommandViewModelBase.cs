/*
 * Common base for command tree items, holding the caption the tree shows. CommandViewModel hides
 * Description and GetCommand with members of its own.
 */
using CALREFEN.UI.Base;

using System.Windows.Input;

namespace Tool.CenServiceTool.ViewModels
{
    /// <summary>
    /// Base class for command tree items.
    /// </summary>
    public abstract class CommandViewModelBase : TreeItemViewModelBase<CommandsViewModel, CommandViewModelBase>
    {

        public string Caption { get; set; }
        public string Description => string.Empty;

        public ICommand GetCommand { get; set; }
    }
}
