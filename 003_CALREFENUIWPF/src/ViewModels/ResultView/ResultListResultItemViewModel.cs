/*
 * List row for one result, headed by the result's name; SubHeader, SubSubHeader and IsMissing
 * notify only on real changes. Update swaps in a new ResultDescription and rebuilds the header
 * only when the name differs. The constructor wires the select, toggle and double-click commands
 * and then calls Update.
 */
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

public class ResultListResultItemViewModel : ResultListItemViewModelBase
{
    public ResultDescription Model { get; private set; }
    public string Category { get; set; }
    private LazyLocalizationString _subHeader;
    public LazyLocalizationString SubHeader
    {
        get => _subHeader;
        set
        {
            if (value == _subHeader)
                return;
            _subHeader = value;
            OnPropertyChanged(nameof(SubHeader));
        }
    }
    private LazyLocalizationString _subSubHeader;
    public LazyLocalizationString SubSubHeader
    {
        get => _subSubHeader;
        set
        {
            if (value == _subSubHeader)
                return;
            _subSubHeader = value;
            OnPropertyChanged(nameof(SubSubHeader));
        }
    }
    public RelayCommand SelectCommand { get; private set; }

    private bool _isMissing;
    public bool IsMissing
    {
        get => _isMissing;
        set
        {
            if (value == _isMissing)
                return;
            _isMissing = value;
            OnPropertyChanged(nameof(IsMissing));
        }
    }

    public RelayCommand ToggleSelectionCommand { get; private set; }

    public void Update(ResultDescription model)
    {
        Model = model;
        // Header is null on the constructor's first call; after that a new header is built only if
        // GetResultName changed, which avoids a needless notification.
        if ((Header == null) || (Header.LocalizationString != Model.GetResultName()))
            Header = new LazyLocalizationString(Model.GetResultName());
    }
    public ResultListResultItemViewModel(ResultDescription model)
    {
        SelectCommand = new RelayCommand(Select);
        CanSelect = true;
        ToggleSelectionCommand = new RelayCommand(ToggleSelection);
        // List is read when the double click happens, not now, so the row must belong to a list by
        // then.
        LeftDoubleClickCommand = new RelayCommand(() => List.OnResultItemDoubleClicked(this));
        Update(model);
    }
}
