/*
 * List box model whose HasSelection is recomputed on each selection change from whether any item
 * is selected, and notifies only when it flips.
 */
using System.Linq;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

public class ResultListResultsInCategoryListViewModel : SimpleListBoxViewModel
{
    private bool _hasSelection;
    public bool HasSelection
    {
        get => _hasSelection;
        private set
        {
            if (value == _hasSelection)
                return;
            _hasSelection = value;
            OnPropertyChanged(nameof(HasSelection));
        }
    }

    protected override void OnSelectedItemsChanged()
    {
        HasSelection = SelectedItems.Any();
    }
}
