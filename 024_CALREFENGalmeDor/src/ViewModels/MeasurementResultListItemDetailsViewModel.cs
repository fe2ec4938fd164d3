/*
 * Base for the result detail view models: it holds scan validity and state, and turns a
 * measurement counter into a series of measurements per second over time. Subclasses call
 * CountMeasurement for each processed scan. AddMeasurementFrequencyEntry reads and zeroes that
 * counter and appends the rate since its previous call.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Abt.Controls.SciChart.Model.DataSeries;
using CALREFEN.Common.Data;
using CALREFEN.UI.WPF;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MeasurementResultListItemDetailsViewModel : ControlledUpdateFrequencyViewModelBase
    {
        private int _measurementCounter;
        private double _lastPollMs;
        private MeasurementResultState _state;
        private readonly Stopwatch _sw = Stopwatch.StartNew();

        public ScanValidity ScanValidity { get; set; }

        /// <summary>
        /// The counter is divided by the milliseconds since the previous call; for example, 30
        /// counted over 1500 ms gives 20 per second. The first call measures from construction. A
        /// point is appended only when the series is empty or entryTime is later than its last X,
        /// so repeated or earlier times are dropped while the counter is still consumed.
        /// </summary>
        public void AddMeasurementFrequencyEntry(DateTime entryTime)
        {
            if (MeasurementFrequencyData.Count > 86_400) // More than 24h old
                ResetMeasurementFrequencyData();

            var localMeasurementCounter = Interlocked.Exchange(ref _measurementCounter, 0);

            var currentPoll = _sw.Elapsed.TotalMilliseconds;
            var messurementsPerSecond = (localMeasurementCounter * 1000.0) / (currentPoll - _lastPollMs);
            _lastPollMs = currentPoll;

            if (!MeasurementFrequencyData.HasValues || MeasurementFrequencyData.XMax < entryTime)
                MeasurementFrequencyData.Append(entryTime, messurementsPerSecond);
        }

        public void ResetMeasurementFrequencyData()
        {
            // The series is replaced rather than cleared, so code holding the old instance keeps
            // the old points.
            MeasurementFrequencyData = new XyDataSeries<DateTime, double>();
        }

        protected MeasurementResultListItemDetailsViewModel()
        {
            MeasurementFrequencyData = new XyDataSeries<DateTime, double>();
        }

        public XyDataSeries<DateTime, double> MeasurementFrequencyData { get; private set; }

        protected void CountMeasurement()
        {
            _measurementCounter++;
        }

        public MeasurementResultState State
        {
            get => _state;
            set
            {
                if (value == _state) return;
                _state = value;
                OnPropertyChanged();
            }
        }
    }
}
