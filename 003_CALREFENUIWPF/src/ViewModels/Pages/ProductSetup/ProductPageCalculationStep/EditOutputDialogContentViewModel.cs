/*
 * Holds the custom and unit label while the edit-output dialog is open, so edits stay off the
 * output model until the OK handler copies them back.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep;

public class EditOutputDialogContentViewModel : ViewModelBase
{
    private string _customLabel;
    private string _unitLabel;

    #region Model & implementation

    public string CustomLabel
    {
        get => _customLabel;
        set
        {
            if (value == _customLabel)
                return;

            _customLabel = value;
            OnPropertyChanged(nameof(CustomLabel));
        }
    }

    public string UnitLabel
    {
        get => _unitLabel;
        set
        {
            if (value == _unitLabel)
                return;

            _unitLabel = value;
            OnPropertyChanged(nameof(UnitLabel));
        }
    }

    #endregion
}
