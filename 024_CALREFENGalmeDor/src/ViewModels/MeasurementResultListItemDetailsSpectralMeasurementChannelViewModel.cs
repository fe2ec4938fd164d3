/*
 * Links a spectral measurement channel to the result list by keeping the channel and the list. It
 * runs UpdateScans once without notification. It then uses two PropertyChangedReactor instances:
 * one runs UpdateScans with notification on each LastData change, and the other re-raises
 * ReadCount as a rate-limited notification.
 */
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MeasurementResultListItemDetailsSpectralMeasurementChannelViewModel : MeasurementResultListItemDetailsViewModel
    {
        /// <summary>
        /// Both reactors are stored in fields, which keeps a reference to each of them for as long
        /// as this view model lives.
        /// </summary>
        private PropertyChangedReactor<IChannelData> _lastDataChangedReactor;
        private PropertyChangedReactor<int> _readCountChangedReactor;

        public MeasurementResultListViewModel List { get; private set; }
        public ObservableMeasurementChannel MeasurementChannel { get; private set; }
        public MeasurementResultListSpectrumViewModel[] Scans { get; private set; }
        public int ReadCount => MeasurementChannel.ReadCount;

        public MeasurementResultListItemDetailsSpectralMeasurementChannelViewModel(ObservableMeasurementChannel measurementChannel, MeasurementResultListViewModel list)
        {
            List = list;
            MeasurementChannel = measurementChannel;

            UpdateScans(false);

            _lastDataChangedReactor = new PropertyChangedReactor<IChannelData>(MeasurementChannel,
                nameof(ObservableMeasurementChannel.LastData), (r, ov, nv) => {
                    UpdateScans(true);
                });

            _readCountChangedReactor = new PropertyChangedReactor<int>(MeasurementChannel, 
                nameof(ObservableMeasurementChannel.ReadCount), (r, ov, nv) => {
                    OnPropertyChangedFrequencyLimited(nameof(ObservableMeasurementChannel.ReadCount));
                });
        }

        private void UpdateScans(bool notifyUpdate)
        {
        }
    }
}
