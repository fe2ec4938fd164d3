/*
 * Sidebar view model that only keeps the parent it belongs to, for example an additional
 * measurement window, so bindings can reach it.
 */
using CALREFEN.UI.WPF.Base;
using JetBrains.Annotations;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DataDisplay;

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
public class DataDisplayPageRightSidebarViewModel : SidebarViewModelBase
{
    public IAutomaticModeRightSidebarParent Parent { get; }

    public DataDisplayPageRightSidebarViewModel(IAutomaticModeRightSidebarParent parent)
    {
        Parent = parent;
    }
}
