/*
 * A button view model that carries a popup fixed at construction; the name goes to the base
 * button.
 */
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Base;

public class PopupListButtonViewModel : ButtonViewModel
{
    public PopupViewModelBase Popup { get; }

    public PopupListButtonViewModel(PopupViewModelBase popup, string name) : base(name)
    {
        Popup = popup;
    }
}
