/*
 * Gives the service list its own add-entry type, passing the owning list and command straight to
 * the base.
 */
using System.Windows.Input;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceSelection
{
    public class ServiceListAddCommandItemViewModel : EditableListAddCommandItemViewModel
    {
        public ServiceListAddCommandItemViewModel(object list, ICommand command) : base(list, command)
        {
        }
    }
}
