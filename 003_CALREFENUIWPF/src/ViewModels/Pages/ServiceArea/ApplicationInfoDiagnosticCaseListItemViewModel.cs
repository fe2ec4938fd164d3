/*
 * Holds the application version and running time shown for one diagnostic case in the list. Update
 * copies the version from the model and derives the running time as now minus the model's UTC
 * start time, rounded to whole seconds. Setting TimeRunning also rebuilds TimeRunningText, so the
 * text always follows the TimeSpan. Each setter raises a change notification only when the value
 * actually differs.
 */
using System;
using CALREFEN.Interface;
using CALREFEN.Common.Utility;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea;

using Math = System.Math;

public class ApplicationInfoDiagnosticCaseListItemViewModel(ApplicationInfoDiagnosticCase model) : DiagnosticCaseListItemViewModel(model)
{
    private string _applicationVersion;
    private TimeSpan _timeRunning;
    private string _timeRunningText;

    public string ApplicationVersion
    {
        get => _applicationVersion;
        set
        {
            if (value == _applicationVersion)
            {
                return;
            }

            _applicationVersion = value;
            OnPropertyChanged();
        }
    }

    public TimeSpan TimeRunning
    {
        get => _timeRunning;
        set
        {
            if (value == _timeRunning)
            {
                return;
            }

            _timeRunning = value;
            OnPropertyChanged();

            UpdateTimeRunningText();
        }
    }

    public string TimeRunningText
    {
        get => _timeRunningText;
        set
        {
            if (value == _timeRunningText)
            {
                return;
            }

            _timeRunningText = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Under one day the text is hours, minutes and seconds only. From one day on, the day count
    /// and a literal "d" come first: 1 day, 2 h, 3 min, 4 s gives "1d 02:03:04".
    /// </summary>
    private void UpdateTimeRunningText() =>
        TimeRunningText = TimeRunning.TotalDays < 1d
            ? $@"{TimeRunning:hh\:mm\:ss}"
            : $"{TimeRunning:d\\d\\ hh\\:mm\\:ss}";

    public override void Update(DiagnosticCase model)
    {
        base.Update(model);

        // Any model that is not an ApplicationInfoDiagnosticCase throws InvalidCastException here,
        // after the base update has already run.
        var mm = (ApplicationInfoDiagnosticCase)model;

        ApplicationVersion = mm.ApplicationVersion;
        // Math.Round uses banker's rounding, so 90.6 s becomes 91 s ("00:01:31") and 2.5 s becomes
        // 2 s. The seconds are whole, so the formatted text has no fractions.
        TimeRunning = TimeSpan.FromSeconds(Math.Round((CalrefenDateTime.UtcNow - mm.StartTimeUtc).TotalSeconds));
    }
}
