/*
 * Shows a single numerical channel's value as a one-entry FieldStates list that follows the
 * channel's LastData. The constructor fills the list and then registers weak PropertyChanged
 * listeners for LastData and ReadCount. ReceiveWeakEvent refreshes the entry when LastData changes
 * and re-raises ReadCount with rate limiting.
 */
using System;
using System.ComponentModel;
using System.Windows;
using CALREFEN.Common.Data;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MeasurementResultListItemDetailsNumericalChannelViewModel : MeasurementResultListItemDetailsViewModel, IWeakEventListener
    {
        public ObservableMeasurementChannel MeasurementChannel { get; private set; }
        public UIObservableCollection<MeasurementResultListItemDetailsNumericalChannelViewModelFieldState> FieldStates { get; private set; }
        public int ReadCount => MeasurementChannel.ReadCount;

        public MeasurementResultListItemDetailsNumericalChannelViewModel(ObservableMeasurementChannel measurementChannel)
        {
            MeasurementChannel = measurementChannel;
            FieldStates = new UIObservableCollection<MeasurementResultListItemDetailsNumericalChannelViewModelFieldState>();

            UpdateFieldStates();

            PropertyChangedEventManager.AddListener(measurementChannel, this, nameof(ObservableMeasurementChannel.LastData));
            PropertyChangedEventManager.AddListener(measurementChannel, this, nameof(ObservableMeasurementChannel.ReadCount));
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Events from another manager or another sender are acknowledged with true but
            // otherwise ignored.
            if (managerType != typeof(PropertyChangedEventManager) || sender != MeasurementChannel)
                return true;

            var args = (PropertyChangedEventArgs) e;

            if (args.PropertyName == nameof(ObservableMeasurementChannel.LastData))
                UpdateFieldStates();

            if (args.PropertyName == nameof(ObservableMeasurementChannel.ReadCount))
                OnPropertyChangedFrequencyLimited(nameof(ObservableMeasurementChannel.ReadCount));

            return true;
        }

        /// <summary>
        /// Data that is not NumericalChannelData empties the list. Otherwise the value is wrapped
        /// in a one-element array, so the resize loops leave exactly one entry. Only that entry's
        /// Number is written, and its SourceName and type are never set here.
        /// </summary>
        private void UpdateFieldStates()
        {
            if (!(MeasurementChannel.LastData is NumericalChannelData data))
            {
                FieldStates.Clear();
                return;
            }

            var numbers = new[] { data.Data };

            while (FieldStates.Count < numbers.Length)
                FieldStates.Add(new MeasurementResultListItemDetailsNumericalChannelViewModelFieldState());

            while (FieldStates.Count > numbers.Length)
                FieldStates.RemoveAt(FieldStates.Count - 1);

            for (var i = 0; i < numbers.Length; i++)
                FieldStates[i].Number = numbers[i];
        }
    }
}
