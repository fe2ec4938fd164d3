/*
 * Contract for an owner that exposes its ViewTreeViewModel through a read-only Views property.
 */
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DataDisplay
{
    public interface IAutomaticModeRightSidebarParent
    {
        ViewTreeViewModel Views { get; }
    }
}
