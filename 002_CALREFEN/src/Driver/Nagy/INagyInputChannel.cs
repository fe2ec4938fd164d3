#nullable enable
using System.ComponentModel;
using System.Xml.Serialization;

using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Nagy
{
    /// <summary>
    /// The base Nagy input channel interface:
    ///  * Calibrates read resistance values using the given reference resistance value and the measured resistance value.
    ///    Calibration information is used for updating of the driver settings
    ///  * Reads a Nagy value from the electronics
    ///  * Reads an OFR distance compensation value to adjust the read Nagy resistance value
    /// </summary>
    public interface INagyInputChannel : INotifyPropertyChanged, IResistanceInputChannel
    {
        /// <summary>
        /// Returns the number of channels.
        /// </summary>
        uint NoOfChannels { get; }

        /// <summary>
        /// Flag if distance compensation is enabled.
        /// </summary>
        bool IsDistanceCompensationEnabled { get; }

        /// <summary>
        /// Enables distance compensation.
        /// Sets OFR configuration distance compensation in OFR2CM/OPC3CM clients, and enables distance compensation for measurement channels to be applied
        /// </summary>
        /// <param name="enabled">The flag if distance compensation is to be enabled</param>
        void SetDistanceCompensationEnabled(bool enabled);

        /// <summary>
        /// Sets resistance calibration to calibrate the internally measured resistance value to the provided reference resistance value.
        /// </summary>
        /// <param name="resistance">The reference resistance to apply.</param>
        /// <param name="channelNo">The number of the channel to calibrate.</param>
        /// <param name="nOfDigits">Number of digits after rounding the calibration value.</param>
        void SetResistanceCalibration(double resistance, int channelNo, int nOfDigits);

        /// <summary>
        /// Resets resistance calibration to 1.0.
        /// </summary>
        /// <param name="channelNo">The number of the channel to reset.</param>
        void ResetResistanceCalibration(int channelNo);

        /// <summary>
        /// Gets the Nagy value in INT16 variable format as read from the electronics.
        /// </summary>
        /// <remarks>Some products return two Nagy value for optimal control. One being the Nagy modulation  value, one being the Nagy standard value.</remarks>
        double[] NagyRead();
    }
}
