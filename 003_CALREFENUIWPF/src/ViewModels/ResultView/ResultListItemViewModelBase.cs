/*
 * Base for result list rows. It holds a header that notifies only when a different value is
 * assigned, and a CanSelect flag that only subclasses set.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

public abstract class ResultListItemViewModelBase : ListItemViewModelBase<ResultListViewModel, ResultListItemViewModelBase>
{
    private LazyLocalizationString _header;
    public LazyLocalizationString Header
    {
        get => _header;
        set
        {
            if (value == _header)
                return;
            _header = value;
            OnPropertyChanged(nameof(Header));
        }
    }
    public bool CanSelect { get; protected set; }
}
