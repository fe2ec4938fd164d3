/*
 * Presents the latest scan set of a measurement unit: one spectrum entry per spectral channel in
 * LastData, one field state per numerical channel, the gap between scan and receive time, and an
 * observed scan rate. The constructor fills Scans and FieldStates without notifications. Two
 * PropertyChangedReactor instances then rerun UpdateScans and UpdateFieldStates on each LastData
 * change and re-raise ReadCount changes. UpdateScans with notifyUpdate true also calls
 * CountMeasurement, whose counter the base class turns into points of MeasurementFrequencyData.
 * Localize rebuilds the scan labels from the data the spectrum entries already hold.
 */
using System;
using System.Diagnostics;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MeasurementResultListItemDetailsMeasurementUnitViewModel : MeasurementResultListItemDetailsViewModel, ILocalizableViewModel
    {
        /// <summary>
        /// _stopWatch and _counted measure the scan rate over windows of at least one second, and
        /// only CalculateReadsPerSec reads or writes them.
        /// </summary>
        private Stopwatch _stopWatch;
        private int _counted;

        public MeasurementResultListViewModel List { get; }
        public ObservableMeasurementUnit MeasurementUnit { get; }
        public MeasurementResultListSpectrumViewModel[] Scans { get; private set; }
        public PropertyChangedReactor<ChannelScan> LastDataChangedReactor { get; }
        public UIObservableCollection<MeasurementResultListItemDetailsNumericalChannelViewModelFieldState> FieldStates { get; }
        public string ReadsPerSec { get; private set; }
        public TimeSpan TimeStampDelta { get; private set; }
        public bool IsTimeStampDeltaSuspicious { get; private set; }

        public int ReadCount => MeasurementUnit.ReadCount;
        public PropertyChangedReactor<int> ReadCountChangedReactor { get; }

        public MeasurementResultListItemDetailsMeasurementUnitViewModel(ObservableMeasurementUnit measurementUnit, MeasurementResultListViewModel list)
        {
            List = list;
            MeasurementUnit = measurementUnit;

            UpdateScans(false);

            FieldStates = new UIObservableCollection<MeasurementResultListItemDetailsNumericalChannelViewModelFieldState>();
            UpdateFieldStates();

            LastDataChangedReactor = new PropertyChangedReactor<ChannelScan>(MeasurementUnit, nameof(ObservableMeasurementUnit.LastData), (r, ov, nv) => {
                UpdateScans(true);
                UpdateFieldStates();
            });

            ReadCountChangedReactor = new PropertyChangedReactor<int>(MeasurementUnit, nameof(ObservableMeasurementUnit.ReadCount), (r, ov, nv) => {
                OnPropertyChangedFrequencyLimited(nameof(MeasurementUnit.ReadCount));
            });
        }

        private void UpdateScans(bool notifyUpdate)
        {
            var data = MeasurementUnit.LastData;
            // An empty or missing scan set deselects the old spectrum entries before dropping
            // them. TimeStampDelta, ReadsPerSec and ScanValidity then keep their last values.
            if (data?.FirstOrDefault() == null)
            {
                if (Scans != null)
                    foreach (var scan in Scans) scan.IsSelected = false;

                Scans = null;

                if (notifyUpdate)
                    OnPropertyChangedFrequencyLimited(nameof(Scans));

                return;
            }

            var lastDataSetTime = MeasurementUnit.LastDataSetTime;
            var measurementDuration = TimeSpan.FromMilliseconds(
                MeasurementUnit.MeasurementUnit.MeasurementDurationMs);
            var oldestTimestamp = data.GetOldestTimestamp();
                
            // When the Kinds differ, only the oldest timestamp is converted: Local becomes UTC,
            // and any other Kind becomes local time.
            if(oldestTimestamp.Kind != lastDataSetTime.Kind)
                oldestTimestamp = oldestTimestamp.Kind == DateTimeKind.Local ? 
                    oldestTimestamp.ToUniversalTime() : 
                    oldestTimestamp.ToLocalTime();

            // The delta is the receive time minus the oldest timestamp minus one measurement
            // duration. For example, a receive time of 12:00:00.120, an oldest timestamp of
            // 12:00:00.000 and a duration of 100 ms give 20 ms, which is not suspicious. A result
            // of 60 ms would pass the 50 ms limit in either direction.
            TimeStampDelta = lastDataSetTime - oldestTimestamp - measurementDuration;
            IsTimeStampDeltaSuspicious = System.Math.Abs(TimeStampDelta.TotalMilliseconds) > 50;

            if (notifyUpdate)
            {
                OnPropertyChangedFrequencyLimited(nameof(TimeStampDelta));
                OnPropertyChangedFrequencyLimited(nameof(IsTimeStampDeltaSuspicious));
            }

            var scanData = data.OfType<SpectralChannelData>().ToArray();
            ScanValidity = data.Validity;
            var inner = MeasurementUnit.MeasurementUnit;
            var smu = inner as ISpectralMeasurementUnit;

            if (notifyUpdate)
                OnPropertyChangedFrequencyLimited(nameof(ScanValidity));

            // CalculateReadsPerSec also runs in the constructor's call, so the stopwatch starts
            // with the first data rather than the first change.
            CalculateReadsPerSec();
            if (notifyUpdate)
                OnPropertyChangedFrequencyLimited(nameof(ReadsPerSec));

            // Only notified updates are counted, so the initial fill in the constructor does not
            // add to the measurement frequency.
            if (notifyUpdate)
                CountMeasurement();

            // Spectrum entries are rebuilt only when the channel count changes. Otherwise the
            // existing entries get new text and data in place, and their IsSelected is left
            // untouched.
            if (Scans == null || scanData.Length != Scans.Length)
            {
                if (Scans != null)
                    foreach (var scan in Scans)
                        scan.IsSelected = false;

                Scans = scanData
                    .Select((t, i) => new MeasurementResultListSpectrumViewModel(GetStringForChannelData(scanData, i, smu), 
                        MeasurementUnit.Composable, i, t, List))
                    .ToArray();

                if (notifyUpdate)
                    OnPropertyChangedFrequencyLimited(nameof(Scans));
            }
            else
                for (var i = 0; i < scanData.Length; i++)
                {
                    Scans[i].Text = GetStringForChannelData(scanData, i, smu);
                    Scans[i].Data = scanData[i]; // Silent update
                }
        }

        /// <summary>
        /// Builds an entry label from the local time with milliseconds, the SpectralArgument text
        /// and the helper's extension for the unit. The temperature and distance are added only
        /// when non-zero, followed by the localized status. For example, temperature 0 and distance
        /// 12.5 add only ", 12.50mm" before the status text.
        /// </summary>
        private static string GetStringForChannelData(SpectralChannelData[] scanData, int i, ISpectralMeasurementUnit smu)
        {
            var spectralChannelData = scanData[i];
            var data = spectralChannelData.Data;
            var stringForChannelData =
                $"{data.TimeStamp.ToLocalTime():HH:mm:ss.fff} {SpectralArgument.ToString(data, false)}";
            var extendedInfo = data.ExtendedInfo;
            if (extendedInfo == null)
                return stringForChannelData;
            
            var everythingElse = extendedInfo.StatusToLocalizedString();
            var temperature = extendedInfo.DeviceTemperature == 0 ? "" : $", {extendedInfo.DeviceTemperature:0.0}°";
            var distance = extendedInfo.DistanceInMm == 0
                ? ""
                : $", {extendedInfo.DistanceInMm:0.00}mm";

            var infoPart = temperature + distance + everythingElse;
            var measurementAndProfileName = stringForChannelData + ChannelDataHelper.GetStringForChannelDataExtension(smu, spectralChannelData);
            return measurementAndProfileName + infoPart;
        }

        /// <summary>
        /// Counts calls, and once at least 1000 ms have passed, publishes the count per elapsed
        /// second and opens a new window with the current call counted as 1. For example, 25
        /// counted over 1250 ms gives "@ 20.00 scans/sec". ReadsPerSec stays null until the first
        /// window closes.
        /// </summary>
        private void CalculateReadsPerSec()
        {
            if (_stopWatch == null)
            {
                _counted = 1;
                _stopWatch = Stopwatch.StartNew();
            }
            else 
            {
                if (_stopWatch.ElapsedMilliseconds >= 1000)
                {
                    ReadsPerSec = $"@ {((double)_counted / _stopWatch.ElapsedMilliseconds) * 1000:0.00} scans/sec";
                    _stopWatch.Restart();
                    _counted = 1;
                }
                else
                    _counted++;
            }
        }

        /// <summary>
        /// Resizes FieldStates at the end to the numerical channel count and then overwrites every
        /// entry, so existing entry objects stay bound. Missing or empty numerical data clears the
        /// list.
        /// </summary>
        private void UpdateFieldStates()
        {
            var nca = MeasurementUnit.LastData?.GetNumericalChannelDataArray();
            if (nca == null || nca.Length == 0)
            {
                if (FieldStates.Any())
                    FieldStates.Clear();
                return;
            }
            while (FieldStates.Count < nca.Length)
                FieldStates.Add(new MeasurementResultListItemDetailsNumericalChannelViewModelFieldState());

            while (FieldStates.Count > nca.Length)
                FieldStates.RemoveAt(FieldStates.Count - 1);

            for (var i = 0; i < nca.Length; i++)
            {
                FieldStates[i].SourceName = new LazyLocalizationString(nca[i].SourceName);
                FieldStates[i].Number = nca[i].Data;
                FieldStates[i].NumericalMeasurementType = nca[i].NumericalMeasurementType.ToLocalizableText().Localize();
            }
        }

        /// <summary>
        /// Only spectral units that have scans are relabeled. Each label is rebuilt from the
        /// entry's current Data, so the localized status part is generated again.
        /// </summary>
        public void Localize()
        {
            if (!(MeasurementUnit.MeasurementUnit is ISpectralMeasurementUnit smu) || Scans == null) return;

            var scanData = Scans.Select(x => x.Data).ToArray();
            for (var i = 0; i < Scans.Length; i++)
            {
                Scans[i].Text = GetStringForChannelData(scanData, i, smu);
            }
        }
    }
}
