/*
 * Sets a status light by rounding a numeric value and splitting its two low bytes into a mode and
 * a color, which one status light command sends through the first linked frame. Reading returns
 * only the last value written, not the hardware state.
 */
using CALREFEN.Driver.Core;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Composables;
using System.Linq;
using System;
using CALREFEN.Driver.Constants;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
	[ComposableType(ComposableKind.NumericalOutputChannel, "Cen LED")]
	public class CenSpectrometerLed : NumericalOutputChannelBase
	{ 
		
		
		
				/// <summary>
				/// Starts addressed to device 1; setting DeviceId readdresses it.
				/// </summary>
				private readonly StatusLightCmd _statusLightCmd = new StatusLightCmd() {DeviceId = 1};
				/// <summary>
		/// The _value.
		/// </summary>
		private int _value;

	    private ICenFrame Frame
	    {
            get { 
                return Frames.FirstOrDefault();            
            } 
	    }

		[ComposableLink(ComposableKind.SpectrometerFrame, new[] { "Cen Spectrometer Frame" }, 0, 1, 1)]
		public IComposableCollection<ICenFrame> Frames
        {
            get;
            set;
        }
		/// <summary>
		/// CAN device id used for the status light command.
		/// </summary>
		private byte _deviceId;
			public byte DeviceId
		{
			get { return _deviceId; }
			set
			{
				// The _deviceId field starts at 0 while the command starts at device 1, so the
				// getter reports 0 until the property is set.
				_deviceId = value;
				_statusLightCmd.DeviceId = _deviceId;
			}
		} 

		 
		/// <summary>
		/// Module specific procedure how to writing data to module (hardware).
		/// </summary>
		/// <param name="data">StatusLight</param>
		protected override void OnWriting(double data)
		{
			// Cached before the hardware write, so OnReading reports this value even if the write
			// throws.
			_value = (int)System.Math.Round(data);

			// On a little-endian machine val[0] is the low byte, used as color, and val[1] the
			// next, used as mode. Example: 513.4 rounds to 513 = 0x0201, giving mode 2 and color
			// 1; higher bytes are dropped.
			byte[] val = BitConverter.GetBytes(_value);

			WriteStatusToHardware(val[1], val[0]);
		}

		/// <summary>
        /// Module specific procedure how to reading out hardware (module).
		/// </summary>
		/// <returns></returns>
		protected override NumericalChannelData OnReading()
		{
		    // No hardware read: the cached value from the last write is returned.
		    return new NumericalChannelData(UniqueID, Name, MeasurementType, CalrefenDateTime.Now, _value);
		}

        /// <summary>
        /// Physical region of channel (for example: distance, temperture, ...)
        /// </summary>
        public override NumericalMeasurementType MeasurementType
        {
            get
            {
                // Fixed as Unspecified; the setter discards assignments.
                return NumericalMeasurementType.Unspecified;
            }
            set
            { }
        }

        private void WriteStatusToHardware(byte mode, byte color)
        {
            _statusLightCmd.MaxRetryCount = 3;
            // Bytes that are not defined members of the enums fall back to 0.
            _statusLightCmd.Mode = Enum.IsDefined(typeof(StatusLightCmd.StatusLightMode), mode) ?
                (StatusLightCmd.StatusLightMode)mode : 0;
            _statusLightCmd.Color = Enum.IsDefined(typeof(StatusLightCmd.StatusLightColor), color) ?
                (StatusLightCmd.StatusLightColor)color : 0;

            // A failed command surfaces as DataServiceException.
            if (!Frame.ExecuteCmd(_statusLightCmd))
                throw new DataServiceException(UniqueID, "Error setting status light", Name);
        }

	}
}
