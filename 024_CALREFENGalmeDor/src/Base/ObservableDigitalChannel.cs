/*
 * Adds bit length editing to the measurement channel view of a digital input, and writes values
 * when the channel also supports output.
 */
using CALREFEN.Common.Data;
using CALREFEN.Driver;

namespace CALREFEN.GalmeDor.Base
{
    public class ObservableDigitalChannel : ObservableMeasurementChannel
    {
        public IDigitalInputChannel DigitalChannel
        {
            get { return (IDigitalInputChannel) Composable.Composable; }
        }

        public int Length
        {
            get
            {
                return DigitalChannel.Length;
            }
            set
            {
                if (value == Length) return;
                // Written by reflection as a uint. Without a BitArrayLength property only the
                // events fire, and Length still reads the old value.
                if (DigitalChannel.GetType().GetProperty("BitArrayLength") != null)
                    DigitalChannel.GetType().GetProperty("BitArrayLength").SetValue(DigitalChannel,(uint)value,null);
                NotifyPropertyChanged("Length");
                if (Composable._configurationPropertiesProvider != null)
                    Composable._configurationPropertiesProvider.NotifyValueChangedOnPropertyDescriptor("bitarraylength");
            }
        }

        public void Write(DigitalArgument values)
        {
            // Requires an output-capable channel; the value read back becomes LastData.
            var channel = (IDigitalOutputChannel)DigitalChannel;
            channel.Write(values);
            LastData = channel.Read();
        }

        internal ObservableDigitalChannel(ObservableComposable composable) : base(composable)
        {
        }
    }
}
