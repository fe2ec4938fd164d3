/*
 * Reads the spectrometer interface temperature through the first linked spectrometer frame, with
 * the device id fixed at 1 and three retries.
 */
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.NumericalInputChannel, "CenSpectrometerInterfaceTemperatureChannel")]
    public class CenSpectrometerInterfaceTemperatureChannel : CenTemperatureChannelBase
    {
        /// <summary>
        /// The device id is fixed at 1; only the retry count is set on each read.
        /// </summary>
        readonly GetInterfaceTempCmd _temperatureCmd = new GetInterfaceTempCmd{DeviceId = 1};

        [ComposableLink(ComposableKind.SpectrometerFrame, "Cen Spectrometer Frame", 0, 1, 1)]
        public IComposableCollection<ICenFrame> Frames { get; set; }

        public override string GenericRootName => "Spectrometer Interface Temperature";

        protected override double GetTemperatureFromHardware()
        {
            _temperatureCmd.MaxRetryCount = 3;
            // A missing frame counts as a failed read, so it raises the same DataServiceException
            // as a command failure rather than a null reference error.
            if (!(Frames.FirstOrDefault()?.ExecuteCmd(_temperatureCmd) ?? false))
            {
                throw new DataServiceException(UniqueID, "error reading temperature", Name);
            }

            return _temperatureCmd.TemperatureInC;
        }
    }
}
