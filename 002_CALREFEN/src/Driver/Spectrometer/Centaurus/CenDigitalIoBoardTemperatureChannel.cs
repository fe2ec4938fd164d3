/*
 * Reads the digital IO board temperature by sending a DIO temperature command through the first
 * linked frame. The inherited temperature base decides when this runs and keeps the last value
 * between hardware reads.
 */
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DIO;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.NumericalInputChannel, "CenDigitalIoBoardTemperatureChannel")]
    public class CenDigitalIoBoardTemperatureChannel : CenTemperatureChannelBase
    {
        readonly DioGetTemperatureCmd _temperatureCmd = new DioGetTemperatureCmd();

        public override string GenericRootName => "Digital IO Board Temperature";

        /// <summary>
        /// This property is hidden from the editor and defaults to 2. The chosen value becomes the
        /// command's device id.
        /// </summary>
        [Property("index", "Index", "Hardware Reference", "Index of DO", 2U, AvailableValues = new object[] { 1U, 2U, 3U, 4U}, EditorType = CALREFEN.Common.Constants.EditorType.Combobox, IsVisible = false)]
        public uint Index { get; set; }

        [ComposableLink(ComposableKind.SpectrometerFrame, "Cen Spectrometer Frame", 0, 1, 1)]
        public IComposableCollection<ICenFrame> Frames { get; set; }

        protected override double GetTemperatureFromHardware()
        {
            // The command object is reused on every read, so the device id and retry count are set
            // again before each execution.
            _temperatureCmd.DeviceId = (byte)Index;
            _temperatureCmd.MaxRetryCount = 3;
            if (!Frames.FirstOrDefault().ExecuteCmd(_temperatureCmd))
            {
                throw new DataServiceException(UniqueID, "error reading temperature", Name);
            }

            return _temperatureCmd.TemperatureInC;
        }
    }
}
