/*
 * Provides a numerical input channel that reads lamp current from a lamp controller through the
 * first frame linked in Frames. Each reading copies Index (1 or 2 in the editor) into the
 * command's device id to pick the lamp, runs the command with up to three retries and returns its
 * Current value. A failed command raises a DataServiceException.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    using System;
    using System.Linq;

    using CALREFEN.Composables;
    using CALREFEN.Driver.Exceptions;
    using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;

    [ComposableType(ComposableKind.NumericalInputChannel, "CenLampControllerCurrentChannel")]
    public class CenLampControllerCurrentChannel : CenCurrentChannelBase
    {
        private readonly LampGetActualCmd _currentCmd = new LampGetActualCmd
        {
            DeviceId = 1
        };

        #region IComposable
        public override string GenericRootName => "Lamp Controller Current";
        #endregion // IComposable

        #region Links
        /// <summary>
        /// Null when no frame is linked or Frames itself is null.
        /// </summary>
        public ICenFrame Frame => Frames?.FirstOrDefault();

        [ComposableLink(ComposableKind.SpectrometerFrame, new[] {
            "Cen Lamp Frame",
            "Cen Combined LampMuxLed Frame",
            "Cen Clh711 Frame",
            },0, 1, 1)]
        public IComposableCollection<ICenFrame> Frames { get; set; }
        #endregion // Links

        #region Properties

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// Index of lamp for dual lamp controller
        /// </value>
        [Composables.Property("index", "Index", "Hardware Reference", "Index of lamp", 1u, AvailableValues = new object[]{1u,2u}, EditorType = CALREFEN.Common.Constants.EditorType.IntegerRangeSelector)]
        public virtual uint Index { get; set; }
        #endregion // Properties

        protected override double GetCurrentFromHardware()
        {
            // The initial DeviceId of 1 is overwritten on every reading, so Index alone decides
            // which lamp is queried.
            _currentCmd.DeviceId = (byte)Index;
            _currentCmd.MaxRetryCount = 3;
            if (!Frames.FirstOrDefault().ExecuteCmd(_currentCmd))
            {
                throw new DataServiceException(UniqueID, "error reading current", Name);
            }

            return _currentCmd.Current;
        }
    }
}
