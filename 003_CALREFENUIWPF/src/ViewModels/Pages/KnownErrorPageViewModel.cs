/*
 * Page view model that holds one known error for display and uses KnownError as its navigation
 * key.
 */
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages;

public class KnownErrorPageViewModel : HeaderedPageViewModelBase
{
    public KnownErrorViewModel Error { get; }

    public KnownErrorPageViewModel(KnownErrorViewModel error)
    {
        Error = error;
    }
    public override string NavigateToNameKey => "KnownError";
}
