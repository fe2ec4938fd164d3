/*
 * Reads reference spectra from a spectrum source's ReferenceData instead of its compensation
 * buffers, and wraps them as cascade spectra tagged with the source ID, signal type and
 * measurement type. Each instance serves one signal type, and GetIndex chooses the buffer slot
 * with the same mapping the live cache uses. Set does nothing, so the cascade cannot write to this
 * cache.
 */
using System;
using CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache;
using CALREFEN.IO.Extensions;

namespace CALREFEN.Driver.Spectrometer.Compensation.Wrapper
{
    public class SpectrumSourcePersistantReferenceCache : IReferenceCache
    {
        private readonly ISpectrumSource _spectrumSource;
        private readonly SignalType _signalType;

        public SpectrumSourcePersistantReferenceCache(ISpectrumSource spectrumSource, SignalType signalType)
        {
            _spectrumSource = spectrumSource;
            _signalType = signalType;
        }

        public ICompensationCascadeSpectrum Get(MeasurementType type)
        {
            var spectrum = _spectrumSource.ReferenceData.ExtractReference(GetIndex(type, _signalType));
            // A null result from ExtractReference gives null instead of a wrapper.
            return spectrum == null ? null : new SpectrumCompensationCascadeSpectrum(_spectrumSource.UniqueID, spectrum, _signalType, type);
        }

        public void Set(MeasurementType type, ICompensationCascadeSpectrum spectrum)
        {
            
        }
        
        private static ReferenceBufferIndex GetIndex(MeasurementType measurementType, SignalType signalType)
        {
            // Bright maps Sample, Maximum and Minimum to MaxRefInt, MaxRefExt and MinRefExt. Any
            // other signal type falls through to the dark slots.
            if (signalType == SignalType.Bright)
            {
                switch (measurementType)
                {
                    case MeasurementType.Sample: return ReferenceBufferIndex.MaxRefInt;
                    case MeasurementType.Maximum: return ReferenceBufferIndex.MaxRefExt;
                    case MeasurementType.Minimum: return ReferenceBufferIndex.MinRefExt;
                    default: throw new ArgumentOutOfRangeException(nameof(measurementType), measurementType, null);
                }
            }

            switch (measurementType)
            {
                case MeasurementType.Sample: return ReferenceBufferIndex.Dark;
                case MeasurementType.Maximum: return ReferenceBufferIndex.MaxRefExtDark;
                case MeasurementType.Minimum: return ReferenceBufferIndex.MinRefExtDark;
                default:
                    // Any measurement type other than Sample, Maximum or Minimum throws, for dark
                    // and bright alike.
                    throw new ArgumentOutOfRangeException(nameof(measurementType), measurementType, null);
            }
        }
    }
}
