/*
 * Reads the system temperature through the first linked frame of type "Cen Combined LampMuxLed
 * Frame". The temperature base decides when to query and caches the last value.
 */
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.AgriSens;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.NumericalInputChannel, "CenSystemTemperatureInputChannel")]
    public class CenSystemTemperatureInputChannel : CenTemperatureChannelBase
    {
        /// <summary>
        /// The device id and retry count never change, so they are set once here rather than on
        /// each read.
        /// </summary>
        readonly SystemTemperatureCmd _systemTemperatureCmd = new SystemTemperatureCmd
        {
            DeviceId = 1,
            MaxRetryCount = 3
        };

        [ComposableLink(ComposableKind.SpectrometerFrame, "Cen Combined LampMuxLed Frame", 0, 1, 1)]
        public IComposableCollection<ICenFrame> Frames { get; set; }

        public override string GenericRootName => "System Temperature";

        protected override double GetTemperatureFromHardware()
        {
            // A failed command throws and leaves the base's cached temperature as it was.
            if (!Frames.FirstOrDefault().ExecuteCmd(_systemTemperatureCmd))
            {
                throw new DataServiceException(UniqueID, "Error reading system temperature", Name);
            }

            return _systemTemperatureCmd.TemperatureInC;
        }
    }
}
