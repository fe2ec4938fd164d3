/*
 * Runs an automatic integration time determination and shows its progress for each spectral
 * channel in a dialog. DetermineIntegrationTimes builds one display per available source, enables
 * a 100 ms timer and starts the work on a background task. On each tick, Update drains buffered
 * events from DevicePropertiesViewModel: live spectra go into the charts, and on finish the found
 * times go into the displays. The previous display list caps each new result. Both commands are
 * enabled only while CanApply is true, which happens once results arrive.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Referencing;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings;

public class AutoCalculateIntegrationTimesDialogContentViewModel : ViewModelBase
{
    private readonly DevicePropertiesViewModel _deviceProperties;
    private readonly Action _cleanupAction;
    private readonly IntervalActionHelper _updateTimer;
    private readonly ReferencingServiceExecutionContextFlags _contextFlags;
    private readonly bool _isSequentialDoubleBeam;

    /// <summary>
    /// cleanupAction is called when a run ends without accepted results. The 100 ms timer created
    /// here is enabled by DetermineIntegrationTimes.
    /// </summary>
    public AutoCalculateIntegrationTimesDialogContentViewModel(DevicePropertiesViewModel deviceProperties, Action applyIntegrationTimes, Action cleanupAction, bool showSynchronizedResult, bool isSequentialDoubleBeam, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.Normal)
    {
        _deviceProperties = deviceProperties;
        _cleanupAction = cleanupAction;
        ShowSynchronizedResult = showSynchronizedResult;
        _isSequentialDoubleBeam = isSequentialDoubleBeam;
        ApplyCommand = new(applyIntegrationTimes, () => CanApply);
        AnotherProbeCommand = new(DetermineIntegrationTimes, () => CanApply);

        _updateTimer = new(TimeSpan.FromMilliseconds(100), Update);
        _contextFlags = contextFlags;
    }

    private ChannelDisplayListViewModel _displays;
    public ChannelDisplayListViewModel Displays
    {
        get => _displays;
        set
        {
            if (value == _displays)
                return;
            _displays = value;
            OnPropertyChanged();
        }
    }

    private bool _canApply;
    public bool CanApply
    {
        get => _canApply;
        set
        {
            if (value == _canApply)
                return;
            _canApply = value;
            OnPropertyChanged();
            // Both commands use CanApply as their can-execute test, so their state is refreshed
            // each time it changes.
            UpdateCommands(ApplyCommand, AnotherProbeCommand);
        }
    }

    public bool ShowSynchronizedResult { get; private set; }

    private double _synchronizedResult;
    public double SynchronizedResult
    {
        get => _synchronizedResult;
        private set
        {
            if (value == SynchronizedResult)
                return;
            _synchronizedResult = value;
            OnPropertyChanged();
        }
    }

    public RelayCommand ApplyCommand { get; }

    public RelayCommand AnotherProbeCommand { get; }

    /// <summary>
    /// Runs on each 100 ms tick. The IsEnabled check is made before every event, so once the timer
    /// is disabled the rest of the buffered batch is skipped.
    /// </summary>
    private void Update()
    {
        foreach (var e in _deviceProperties.GetBufferedIntegrationTimeDeterminationEventArgs(_deviceProperties.MeasurementSystemName))
        {
            if (!_updateTimer.IsEnabled)
                return;

            switch (e)
            {
                case AutoIntegrationTimeUpdateEventArgs update:
                    OnAutoIntegrationTimeUpdate(update);
                    continue;
                case AutoIntegrationTimeFinishedEventArgs finished:
                    OnAutoIntegrationTimeFinished(finished);
                    continue;
            }
        }
    }

    /// <summary>
    /// The spectrum goes to the display whose range and channel type match its own; a spectrum with
    /// no matching display is dropped.
    /// </summary>
    private void OnAutoIntegrationTimeUpdate(AutoIntegrationTimeUpdateEventArgs e)
    {
        var range = e.Spectrum.SpectralRange;
        var channelType = e.Spectrum.ExtendedInfo.SourceType;
        var item = Displays.Items.FirstOrDefault(x => x.Range == range && x.ChannelType == channelType);
        if (item != null)
            item.Chart.CurrentSpectraSource = e.Spectrum;
    }

    private void OnAutoIntegrationTimeFinished(AutoIntegrationTimeFinishedEventArgs e)
    {
        // Results are accepted only for an explicit true with at least one result. False, null or
        // an empty result list all lead to the cleanup below.
        if (e.Success != null && e.Success == true && e.Results.Any())
        {
            foreach (var result in e.Results)
            {
                var item = Displays.Items.FirstOrDefault(x => x.Range == result.Range && x.ChannelType == result.ChannelType);
                if (item != null)
                {
                    double? currentIntTime = _oldResults?.Items.FirstOrDefault(x => x.Range == result.Range && x.ChannelType == result.ChannelType)?.IntegrationTime;
                    // Compares against the same channel in the list from before this probe and
                    // keeps the smaller value unless the old one is unusable. With old 12 ms, a
                    // new 15 ms keeps 12 and a new 8 ms gives 8. An old value of 0 or a missing
                    // old display takes the new value.
                    if (currentIntTime is null || currentIntTime.Value <= 0 || result.IntegrationTimeMs < currentIntTime.Value)
                        item.IntegrationTime = result.IntegrationTimeMs;
                    else
                        item.IntegrationTime = currentIntTime.Value;
                }
            }

            // The smallest time over all displays, e.g. 8 and 12 give 8. A display that got no
            // result keeps its initial 0 and so makes this 0.
            SynchronizedResult = Displays.Items.Min(x => x.IntegrationTime);
            CanApply = true;
            return;
        }

        _cleanupAction.Invoke();
        // Only an explicit false shows the error dialog with the reported message. A null Success,
        // or true with no results, just ends the dialog.
        if (e.Success != null && e.Success == false)
            _deviceProperties.DialogHost.ShowDialog(MessageDialogStyle.Error,
                                                    "Automatic Integration Times Determination Failed".Localize(),
                                                    e.ErrorMessage,
                                                    new MessageDialogButtonViewModel("OK".Localize(), true, true));
    }

    public void StopUpdates()
    {
        _updateTimer.Finish(false);
    }

    /// <summary>
    /// The display list from the previous probe, read by OnAutoIntegrationTimeFinished to cap new
    /// results; it is null before the first run.
    /// </summary>
    private ChannelDisplayListViewModel _oldResults;

    public async void DetermineIntegrationTimes()
    {
        CanApply = false;

        _oldResults = Displays;
        Displays = new()
        {
            Items = new()
        };

        // Transmission sources appear as Sample channels. A missing range type falls back to the
        // enum's default value.
        if (_deviceProperties.HasTransmissionRange1Source)
            Displays.Items.Add(new(_deviceProperties.Range1Type ?? default, SpectralMeasurementChannelType.Sample));
        if (_deviceProperties.HasTransmissionRange2Source)
            Displays.Items.Add(new(_deviceProperties.Range2Type ?? default, SpectralMeasurementChannelType.Sample));

        if (_deviceProperties.HasReflectionRange1Source)
            Displays.Items.Add(new(_deviceProperties.Range1Type ?? default, SpectralMeasurementChannelType.Reflection));
        if (_deviceProperties.HasReflectionRange2Source)
            Displays.Items.Add(new(_deviceProperties.Range2Type ?? default, SpectralMeasurementChannelType.Reflection));

        // Bypass channels are left out for a sequential double beam setup.
        if (!_isSequentialDoubleBeam)
        {
            if (_deviceProperties.HasBypassRange1Source)
                Displays.Items.Add(new(_deviceProperties.Range1Type ?? default, SpectralMeasurementChannelType.Bypass));
            if (_deviceProperties.HasBypassRange2Source)
                Displays.Items.Add(new(_deviceProperties.Range2Type ?? default, SpectralMeasurementChannelType.Bypass));
        }

        if (Displays.Items.Count == 1)
            ShowSynchronizedResult = false;
        // The timer is enabled before the task starts, so events produced by the determination are
        // picked up from the first tick.
        _updateTimer.IsEnabled = true;

        // The determination runs on a pool thread. Because the method is async void, callers
        // cannot await it; control returns to them here while the work runs.
        await Task.Factory.StartNew(() => _deviceProperties.DetermineIntegrationTime(_deviceProperties.MeasurementSystemName, _deviceProperties.Model.SourceName, _contextFlags));
    }
}

public class ChannelDisplayListViewModel : ListViewModelBase<ChannelDisplayListViewModel, ChannelDisplayListItemViewModel>
{
}

public class ChannelDisplayListItemViewModel : ListItemViewModelBase<ChannelDisplayListViewModel, ChannelDisplayListItemViewModel>, ILocalizableViewModel
{
    public SpectrumChartViewModelExt Chart { get; }

    public SpectralRange Range { get; }

    public SpectralMeasurementChannelType ChannelType { get; }

    private string _name;
    public string Label
    {
        get => _name;
        set
        {
            if (value == _name)
                return;
            _name = value;
            OnPropertyChanged();
        }
    }

    private double _integrationTime;
    public double IntegrationTime
    {
        get => _integrationTime;
        set
        {
            if (value == _integrationTime)
                return;
            _integrationTime = value;
            OnPropertyChanged();
        }
    }

    public ChannelDisplayListItemViewModel(SpectralRange range, SpectralMeasurementChannelType channelType)
    {
        Range = range;
        ChannelType = channelType;
        // The Y axis is fixed from 0 to 65535. The chart starts with a two-point placeholder
        // spectrum, so it has a source to draw before the first update arrives.
        Chart = new()
        {
            YMinAuto = false,
            YMin = 0,
            YMaxAuto = false,
            YMax = 65535,
            CurrentSpectraColor = System.Windows.Media.Colors.White,
            CurrentSpectraFillMode = LineGraphFillMode.FillYMin,
            CurrentSpectraFillColor = System.Windows.Media.Color.FromArgb(150, 255, 255, 255),
            CurrentSpectraSource = new Common.Data.Spectrum(new double[2], new double[] { 20000, 21000 })
        };
        Localize();
    }

    /// <summary>
    /// Rebuilds the label from the localized range and channel names, so calling it again picks up
    /// the current localization.
    /// </summary>
    public void Localize()
    {
        Label = $"{Range.ToString().Localize()} {ChannelType.ToString().Localize()}";
    }
}
