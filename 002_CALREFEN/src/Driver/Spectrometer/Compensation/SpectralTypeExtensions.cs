/*
 * Maps a measurement channel type to the matching spectral type for transmission, reflection and
 * bypass channels.
 */
using System;
using CALREFEN.Common.Constants;

namespace CALREFEN.Driver.Spectrometer.Compensation
{
    public static class SpectralTypeExtensions
    {
        #region Public Methods
        internal static SpectralType FromCALREFEN(this SpectralMeasurementChannelType channelType)
        {
            switch (channelType)
            {
                case SpectralMeasurementChannelType.Transmission:
                    return SpectralType.Transmission;
                case SpectralMeasurementChannelType.Reflection:
                    return SpectralType.Reflection;
                case SpectralMeasurementChannelType.Bypass:
                    return SpectralType.Bypass;
                default:
                    // Any other channel value, including an undefined enum number, throws
                    // ArgumentOutOfRangeException naming channelType.
                    throw new ArgumentOutOfRangeException("channelType", channelType, null);
            }
        }
        #endregion
    }
}
