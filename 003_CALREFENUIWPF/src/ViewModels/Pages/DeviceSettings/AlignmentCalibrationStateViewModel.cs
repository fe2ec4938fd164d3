/*
 * Presents a device's alignment calibration state as bindable values for a view. Update takes an
 * AlignmentCalibrationInfo and derives a tolerance level, an info text and, for any state other
 * than Ok, a warning detail. Each setter raises a change notification only when the value actually
 * changes.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Data;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.Result;
using System;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings;

public class AlignmentCalibrationStateViewModel : ViewModelBase
{
    public AlignmentCalibrationStateViewModel()
    {
    }

    /// <summary>
    /// Starts as the localizable "AlignmentCalibrationState" key; Update never changes it.
    /// </summary>
    private LazyLocalizationString _label = "AlignmentCalibrationState".ToLocalizableText();
    public LazyLocalizationString Label
    {
        get => _label;
        set
        {
            if (value == _label)
                return;
            _label = value;
            OnPropertyChanged();
        }
    }

    private ToleranceLevel _toleranceLevel;
    public ToleranceLevel ToleranceLevel
    {
        get => _toleranceLevel;
        set
        {
            if (value == _toleranceLevel)
                return;
            _toleranceLevel = value;
            OnPropertyChanged();
        }
    }

    private LazyLocalizationString _info;
    public LazyLocalizationString Info
    {
        get => _info;
        set
        {
            if (value == _info)
                return;
            _info = value;
            OnPropertyChanged();
        }
    }

    private ModelCheckResultViewModel _details;
    /// <summary>
    /// Detailed info.
    /// Will be null, if the alignment calibration state is ok.
    /// Otherwise it will show a <see cref="ModelCheckResult"/> as <see cref="ModelCheckResultViewModel"/>.
    /// </summary>
    public ModelCheckResultViewModel Details
    {
        get => _details;
        set
        {
            if (value == _details)
                return;
            _details = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Expects a non-null model. The age text spans from the current UTC time back to
    /// LastExecutionTime, as formatted by DevicePropertiesViewModel.
    /// </summary>
    public void Update(AlignmentCalibrationInfo model)
    {
        ToleranceLevel = model.State.ToToleranceLevel();
        var age = DevicePropertiesViewModel.ReferenceTimestampToText(CalrefenDateTime.UtcNow, model.LastExecutionTime);
        ModelCheckResultViewModel details;
        // Only Ok counts as calibrated; every other state goes to the else branch and shows the
        // "None" texts.
        if (model.State == AlignmentCalibrationState.Ok)
        {
            Info = new LocalizableText("AlignmentCalibrationState_Ok {0:Age}", age);
            details = null;
        }
        else
        {
            Info = "AlignmentCalibrationState_None".ToLocalizableText();
            details = ModelCheckResultViewModel.Create(ModelCheckResult.Create("AlignmentCalibrationState_None_Help".ToLocalizableText(), ModelCheckResultType.Warning), null);
        }
        // Details is replaced only when the type or message differs, so repeated updates with the
        // same state keep the existing view model. When both old and new are null the comparison
        // is equal and nothing is set.
        if (Details?.Type != details?.Type || Details?.Model.Message != details?.Model.Message)
            Details = details;
    }
}
