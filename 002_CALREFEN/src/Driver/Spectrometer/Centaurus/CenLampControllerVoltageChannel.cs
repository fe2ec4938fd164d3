/*
 * Reads the voltage of lamp 1 or 2 from a lamp controller through the first linked frame.
 * CenVoltageChannelBase decides when the hardware is queried and caches the result.
 */
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.NumericalInputChannel, "CenLampControllerVoltageChannel")]
    public class CenLampControllerVoltageChannel : CenVoltageChannelBase
    {
        /// <summary>
        /// The initial device id of 1 is replaced by Index on each read.
        /// </summary>
        readonly LampGetActualCmd _voltageCmd = new LampGetActualCmd{ DeviceId = 1 };

        public override string GenericRootName => "Lamp Controller Voltage";

        /// <summary>
        /// Yields null when Frames is null or empty.
        /// </summary>
        public ICenFrame Frame => Frames?.FirstOrDefault();

        [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "Cen Lamp Frame", "Cen Combined LampMuxLed Frame", "Cen Clh711 Frame" }, 0, 1, 1)]
        public IComposableCollection<ICenFrame> Frames { get; set; }

        [Property("index", "Index", "Hardware Reference", "Index of lamp", 1U,
            AvailableValues = new object[] { 1U, 2U },
            EditorType = CALREFEN.Common.Constants.EditorType.Combobox)]
        public virtual uint Index { get; set; }

        protected override double GetVoltageFromHardware()
        {
            _voltageCmd.DeviceId = (byte) Index;
            _voltageCmd.MaxRetryCount = 3;

            // On failure, a DataServiceException is thrown and the base's cached voltage stays
            // unchanged. On success, Voltage holds the reading.
            if (!Frames.FirstOrDefault().ExecuteCmd(_voltageCmd))
            {
                throw new DataServiceException(UniqueID, "error reading voltage", Name);
            }

            return _voltageCmd.Voltage;
        }
    }
}
