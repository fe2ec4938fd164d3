/*
 * Holds what a device settings page shows about user calibration: a label, a tolerance level
 * derived from the state, an info text and optional check details. Update fills these from a
 * UserCalibrationInfo, and each setter raises PropertyChanged only when its value changes.
 */
using System.Diagnostics;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Data;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings;

public class UserCalibrationStateViewModel : ViewModelBase
{
    private LazyLocalizationString _label = "UserCalibrationState".ToLocalizableText();

    public LazyLocalizationString Label
    {
        [DebuggerStepThrough]
        get => _label;
        set
        {
            if (value == _label)
                return;

            _label = value;
            OnPropertyChanged(nameof(Label));
        }
    }

    private ToleranceLevel _toleranceLevel;

    public ToleranceLevel ToleranceLevel
    {
        [DebuggerStepThrough]
        get => _toleranceLevel;
        set
        {
            if (value == _toleranceLevel)
                return;

            _toleranceLevel = value;
            OnPropertyChanged(nameof(ToleranceLevel));
        }
    }

    private LazyLocalizationString _info;

    public LazyLocalizationString Info
    {
        [DebuggerStepThrough]
        get => _info;
        set
        {
            if (value == _info)
                return;

            _info = value;
            OnPropertyChanged(nameof(Info));
        }
    }

    private ModelCheckResultViewModel _details;

    public ModelCheckResultViewModel Details
    {
        [DebuggerStepThrough]
        get => _details;
        set
        {
            // Compared by reference, so assigning a different instance with equal content still
            // notifies.
            if (ReferenceEquals(value, _details))
                return;

            _details = value;
            OnPropertyChanged(nameof(Details));
        }
    }

    public void Update(UserCalibrationInfo model)
    {
        ToleranceLevel = model.State.ToToleranceLevel();
        // The age compares the current UTC time with the last execution time; it is computed for
        // every state but used only in the Ok message.
        LocalizableText age = DevicePropertiesViewModel.ReferenceTimestampToText(CalrefenDateTime.UtcNow, model.LastExecutionTime);
        // Only Ok gets the message with the age; every other state shows the generic None text.
        switch (model.State)
        {
            case UserCalibrationState.Ok:
                Info = new LocalizableText("UserCalibrationState_Ok {0:Age}", age);
                break;
            default:
                Info = "UserCalibrationState_None".ToLocalizableText();
                break;
        }

        ModelCheckResultViewModel calibrationResultWarning = null;
        if (Details?.Type != calibrationResultWarning?.Type ||
            Details?.Model.Message != calibrationResultWarning?.Model.Message)
            Details = calibrationResultWarning;
    }
}
