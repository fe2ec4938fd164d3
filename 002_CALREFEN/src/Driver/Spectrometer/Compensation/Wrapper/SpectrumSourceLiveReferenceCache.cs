/*
 * Reads current reference spectra from a spectrum source's compensation and wraps them as cascade
 * spectra tagged with the source ID, signal type and measurement type. Each instance serves one
 * signal type. GetIndex maps a measurement type plus that signal type to a reference-buffer slot:
 * Bright uses the reference slots, and every other signal type uses the dark slots. Set does
 * nothing, so the cascade cannot write to this cache.
 */
using System;
using CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache;

namespace CALREFEN.Driver.Spectrometer.Compensation.Wrapper
{
    public class SpectrumSourceLiveReferenceCache : IReferenceCache
    {
        private readonly ISpectrumSource _spectrumSource;
        private readonly SignalType _signalType;

        public SpectrumSourceLiveReferenceCache(ISpectrumSource spectrumSource, SignalType signalType)
        {
            _spectrumSource = spectrumSource;
            _signalType = signalType;
        }

        public ICompensationCascadeSpectrum Get(MeasurementType type)
        {
            // The second argument is null and refExist is ignored; only a null spectrum leads to a
            // null result.
            var spectrum = _spectrumSource.SourceCompensation.GetSpectrumCopyToSave4Cycle(GetIndex(type, _signalType), null, out var refExist);
            return spectrum == null ? null : new SpectrumCompensationCascadeSpectrum(_spectrumSource.UniqueID, spectrum, _signalType, type);
        }

        public void Set(MeasurementType type, ICompensationCascadeSpectrum spectrum)
        {
            
        }
        
        private static ReferenceBufferIndex GetIndex(MeasurementType measurementType, SignalType signalType)
        {
            // Any signal type other than Bright takes the dark branch. Example: Sample with Bright
            // gives MaxRefInt, while Sample with any other signal type gives Dark.
            if (signalType == SignalType.Bright)
            {
                switch (measurementType)
                {
                    case MeasurementType.Sample: return ReferenceBufferIndex.MaxRefInt;
                    case MeasurementType.Maximum: return ReferenceBufferIndex.MaxRefExt;
                    case MeasurementType.Minimum: return ReferenceBufferIndex.MinRefExt;
                    // Any measurement type other than Sample, Maximum or Minimum throws.
                    default: throw new ArgumentOutOfRangeException(nameof(measurementType), measurementType, null);
                }
            }

            switch (measurementType)
            {
                case MeasurementType.Sample: return ReferenceBufferIndex.Dark;
                case MeasurementType.Maximum: return ReferenceBufferIndex.MaxRefExtDark;
                case MeasurementType.Minimum: return ReferenceBufferIndex.MinRefExtDark;
                default:
                    throw new ArgumentOutOfRangeException(nameof(measurementType), measurementType, null);
            }
        }
    }
}
