/*
 * Holds one spectrum together with its acquisition data: source ID, signal and measurement type,
 * integration time, averaging count, time stamp and module temperature. The copy constructor takes
 * over the other spectrum's arrays by reference, so changes to their elements show in both
 * objects, whereas Clone() copies both arrays. Clone with new arrays keeps all the metadata and
 * uses the given arrays as they are, which is how the spectrum extensions derive altered spectra.
 */
using CALREFEN.Common.Data;
namespace CALREFEN.Driver.Spectrometer.Compensation
{
    using System;

    public class CompensationCascadeSpectrum : ICompensationCascadeSpectrum
    {
        #region Constructors
        public CompensationCascadeSpectrum()
        {
        }

        public CompensationCascadeSpectrum(ICompensationCascadeSpectrum spectrum)
        {
            SourceID = spectrum.SourceID;
            SignalType = spectrum.SignalType;
            MeasurementType = spectrum.MeasurementType;
            Wavelengths = spectrum.Wavelengths;
            Values = spectrum.Values;
            IntegrationTime = spectrum.IntegrationTime;
            Average = spectrum.Average;
            TimeStamp = spectrum.TimeStamp;
            ModuleTemperature = spectrum.ModuleTemperature;
        }
        #endregion

        #region Public Methods
        public Guid SourceID { get; set; }
        public SignalType? SignalType { get; set; }
        public MeasurementType? MeasurementType { get; set; }
        public double[] Wavelengths { get; set; }
        public double[] Values { get; set; }
        public double IntegrationTime { get; set; }
        public int Average { get; set; }
        public DateTime TimeStamp { get; set; }
        public double ModuleTemperature { get; set; }

        public ICompensationCascadeSpectrum Clone()
        {
            // Array.Clone gives the copy its own doubles, so editing the result leaves this
            // spectrum untouched. Both arrays must be set, or the call throws
            // NullReferenceException.
            return Clone(Wavelengths.Clone() as double[], Values.Clone() as double[]);
        }

        public ICompensationCascadeSpectrum Clone(double[] newWavelengths, double[] newValues)
        {
            return new CompensationCascadeSpectrum
                       {
                           Wavelengths = newWavelengths,
                           Values = newValues,
                           SourceID = SourceID,
                           SignalType = SignalType,
                           MeasurementType = this.MeasurementType,
                           IntegrationTime = IntegrationTime,
                           Average = Average,
                           TimeStamp = TimeStamp,
                           ModuleTemperature = ModuleTemperature
                       };
        }
        #endregion
    }
}
