#nullable enable
using System.Xml.Serialization;

using CALREFEN.Common.Constants;

namespace CALREFEN.Driver.Nagy
{
    /// <summary>
    /// The extended Nagy input channel interface:
    ///  * Reads probe resistance in Ohm
    /// </summary>
    public interface IExtendedNagyInputChannel : INagyInputChannel
    {
        /// <summary>
        /// Sets the device resistance result unit
        /// </summary>
        /// <param name="unit">The device resistance result unit</param>
        void SetDeviceResistanceResultUnit( ResistanceResultUnit unit );

        /// <summary>
        /// Determine device measuring range for head with index
        /// </summary>
        /// <param name="channelIndex">The channel index of the head</param>
        int DetermineDeviceMeasuringRangeForHeadWithIndex( uint channelIndex );

        /// <summary>
        /// Flag if R0 calibration is supported by firmware
        /// </summary>
        /// <param name="channelNo">The channel number</param>
        bool RZeroSupportedByFirmware( uint channelNo );

        /// <summary>
        /// Configure R0 calibration shutdown time
        /// </summary>
        /// <param name="channelNo">The channel number</param>
        /// <param name="rzeroDurationInMin">The duration of the R0 measurement in minutes</param>
        void ConfigureRzero( uint channelNo, int rzeroDurationInMin );

        /// <summary>
        /// Do fixed R0 calibration procedure
        /// </summary>
        /// <param name="channelNo">The channel number</param>
        void DoRZeroCalibration( uint channelNo );

        /// <summary>
        /// Get R0 calibration status
        /// </summary>
        /// <param name="channelNo">The channel number</param>
        string GetRZeroStatus( uint channelNo );
    }
}
