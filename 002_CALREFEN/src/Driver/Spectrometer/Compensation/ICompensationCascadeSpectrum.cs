using System;
using CALREFEN.Driver.Spectrometer.Compensation.RevisionPixel;

namespace CALREFEN.Driver.Spectrometer.Compensation
{
    /// <summary>
    /// Clone(newWavelengths, newValues) keeps the metadata, such as integration time, average,
    /// timestamp and temperature, and replaces only the data arrays.
    /// </summary>
    public interface ICompensationCascadeSpectrum
    {
        /// <summary>
        /// Returns or sets the defined source ID.
        /// Source ID must be the same for one source regardless of its measurement type and signal type and matches the ID of ICompensationCascadeSource.
        /// </summary>
        Guid SourceID
        {
            get;
            // Settable. Keep it equal to the ID of the input the data came from.
            set;
        }

        /// <summary>
        /// Returns the associated signal type of data.
        /// </summary>
        SignalType? SignalType
        {
            // Nullable, so a spectrum may carry no signal type. Push receives a non-null
            // SignalType separately.
            get;
        }

        /// <summary>
        /// Returns the associated measurement type of data.
        /// </summary>
        MeasurementType? MeasurementType
        {
            get;
        }

        /// <summary>
        /// Returns wavelenghts.
        /// </summary>
        double[] Wavelengths
        {
            get;
        }

        /// <summary>
        /// Returns values.
        /// </summary>
        double[] Values
        {
            get;
        }

        /// <summary>
        /// Returns integration time in ms.
        /// </summary>
        double IntegrationTime
        {
            // A double, so fractional milliseconds are kept.
            get;
        }

        /// <summary>
        /// Returns average count.
        /// </summary>
        int Average
        {
            get;
        }

        /// <summary>
        /// Returns time stamp of the capture time.
        /// </summary>
        DateTime TimeStamp
        {
            get;
        }

        /// <summary>
        /// Returns module temperature in Degree Celsius.
        /// </summary>
        double ModuleTemperature
        {
            get;
        }

        /// <summary>
        /// Clones this object including all data.
        /// </summary>
        ICompensationCascadeSpectrum Clone();

        /// <summary>
        /// Clones this object without data but uses new data.
        /// </summary>
        /// <param name="newWavelengths">New wavelengths for cloned object.</param>
        /// <param name="newValues">New values for cloned object.</param>
        ICompensationCascadeSpectrum Clone(double[] newWavelengths, double[] newValues);
    }
}
