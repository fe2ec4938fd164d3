/*
 * Shows a digital channel as one bit-state entry per bit, kept in step with the channel's Length
 * and LastData. The constructor fills the entries once and then subscribes through
 * PropertyChangedEventManager weak listeners. Because the listeners are weak, the channel does not
 * keep this view model alive. ReceiveWeakEvent reruns UpdateBitStates when LastData or Length
 * changes, and passes ReadCount changes on as a rate-limited property notification.
 */
using System;
using System.ComponentModel;
using System.Windows;
using CALREFEN.Common.Data;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MeasurementResultListItemDetailsDigitalChannelViewModel : MeasurementResultListItemDetailsViewModel, IWeakEventListener
    {
        public ObservableDigitalChannel DigitalChannel { get; private set; }
        public UIObservableCollection<DigitalChannelBitStateViewModel> BitStates { get; private set; }
        public int ReadCount => DigitalChannel.ReadCount;


        public MeasurementResultListItemDetailsDigitalChannelViewModel(ObservableDigitalChannel digitalChannel)
        {
            DigitalChannel = digitalChannel;
            BitStates = new UIObservableCollection<DigitalChannelBitStateViewModel>();

            UpdateBitStates();

            PropertyChangedEventManager.AddListener(DigitalChannel, this, nameof(ObservableDigitalChannel.Length));
            PropertyChangedEventManager.AddListener(DigitalChannel, this, nameof(ObservableDigitalChannel.LastData));
            
            PropertyChangedEventManager.AddListener(DigitalChannel, this, nameof(ObservableDigitalChannel.ReadCount));
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Do not handle if manager type is different
            if (managerType != typeof(PropertyChangedEventManager))
                return true;

            var args = (PropertyChangedEventArgs)e;

            if (args.PropertyName == nameof(DigitalChannel.LastData) || 
                args.PropertyName == nameof(ObservableDigitalChannel.Length))
                UpdateBitStates();


            // ReadCount is re-raised under its own name because this class's ReadCount only reads
            // through to the channel and has no setter that could notify.
            if (args.PropertyName == nameof(ObservableDigitalChannel.ReadCount))
                OnPropertyChangedFrequencyLimited(nameof(ObservableDigitalChannel.ReadCount));

            return true;
        }

        /// <summary>
        /// Resizes BitStates to Length by adding or removing only at the end, so each entry keeps
        /// its bit index; for example, Length 8 with 6 entries adds entries 6 and 7. Bits are
        /// copied only up to the shorter of the entry count and the data array, so a short array
        /// leaves the remaining entries' On unchanged. If LastData is not DigitalChannelData, all
        /// On values stay as they were.
        /// </summary>
        private void UpdateBitStates()
        {
            while (BitStates.Count < DigitalChannel.Length)
                BitStates.Add(new DigitalChannelBitStateViewModel(BitStates.Count));

            while (BitStates.Count > DigitalChannel.Length)
                BitStates.RemoveAt(BitStates.Count - 1);

            if (!(DigitalChannel.LastData is DigitalChannelData data))
                return;

            var values = data.Data.Value;
            for (var i = 0; i < BitStates.Count && i < values.Length; i++)
                BitStates[i].On = values[i];
        }
    }
}
