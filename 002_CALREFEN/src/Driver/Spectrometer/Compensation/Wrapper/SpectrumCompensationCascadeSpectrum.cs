/*
 * Adapts a Spectrum to the cascade's spectrum interface and adds the source ID, signal type and
 * measurement type that steps use to match spectra. Wavelengths, values and metadata are read from
 * the wrapped Spectrum on each access. Integration time, average and temperature come from the
 * first module entry of its extended info. Both Clone overloads clone the Spectrum and keep the ID
 * and types, and the second also replaces the axis and data.
 */
using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Spectrometer.Compensation.Wrapper
{
    public class SpectrumCompensationCascadeSpectrum : ICompensationCascadeSpectrum
    {
        private readonly Spectrum _spectrum;
        
        public SpectrumCompensationCascadeSpectrum(Guid sourceID, Spectrum spectrum)
            : this(sourceID, spectrum, null, null)
        {
        }
        
        public SpectrumCompensationCascadeSpectrum(Guid sourceID, Spectrum spectrum, SignalType? signalType, MeasurementType? measurementType)
        {
            _spectrum = spectrum;
            SourceID = sourceID;
            SignalType = signalType;
            MeasurementType = measurementType;
        }
        
        public Guid SourceID { get; set; }

        public SignalType? SignalType { get; set; }

        public MeasurementType? MeasurementType { get; set; }

        public double[] Wavelengths => _spectrum.WavelengthArray;

        /// <summary>
        /// Depends on a conversion from Spectrum to double[] that is defined on Spectrum.
        /// </summary>
        public double[] Values => _spectrum;

        /// <summary>
        /// Indexing [0] fails when the module list is empty, and the same holds for Average and
        /// ModuleTemperature.
        /// </summary>
        public double IntegrationTime => _spectrum.ExtendedInfo.ListMetaInfoModule[0].IntegTimeMs;

        public int Average => Convert.ToInt32(_spectrum.ExtendedInfo.ListMetaInfoModule[0].Average);

        public DateTime TimeStamp => _spectrum.TimeStamp;
        /// <summary>
        /// A missing temperature reads as 0.0.
        /// </summary>
        public double ModuleTemperature => _spectrum.ExtendedInfo.ListMetaInfoModule[0].TemperatureInC ?? 0.0;

        public ICompensationCascadeSpectrum Clone()
        {
            return new SpectrumCompensationCascadeSpectrum(SourceID, _spectrum.Clone(), SignalType, MeasurementType);
        }
        
        public ICompensationCascadeSpectrum Clone(double[] newWavelengths, double[] newValues)
        {
            var spectrum = _spectrum.Clone();
            // The axis and data are replaced on the clone, not on _spectrum.
            spectrum.WavelengthArray = new SpectralArgument(newWavelengths);
            spectrum.Data = new SpectralArgument(newValues);

            return new SpectrumCompensationCascadeSpectrum(SourceID, spectrum, SignalType, MeasurementType);
        }
    }
}
