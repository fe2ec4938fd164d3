/*
 * Holds the latest sample, maximum and minimum spectra for one input and one signal type. Set
 * writes each spectrum both to a field and to the IReferenceCache the input supplies for that
 * signal type. Sync reloads the fields from that store and stamps each spectrum with the input's
 * ID. The constructor calls Sync(null), so a new instance starts with whatever the store already
 * holds. Get reads only the fields, so values written to the store by other means appear only
 * after a Sync.
 */
using System;

namespace CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache
{
    public class InputReferenceCache : IInputReferenceCache
    {
        private ICompensationCascadeSpectrum _sample;
        private ICompensationCascadeSpectrum _maximum;
        private ICompensationCascadeSpectrum _minimum;

        /// <summary>
        /// The store belongs to the input and signal type given to the constructor, and is shared
        /// with derived classes.
        /// </summary>
        protected readonly IReferenceCache Cache;

        public InputReferenceCache(ICompensationCascadeInput input, SignalType type)
        {
            Input = input;
            Type = type;
            Cache = input.GetReferenceCache(type);
            Sync(null);
        }

        public ICompensationCascadeInput Input { get; }
        public SignalType Type { get; }

        public virtual void Set(ICompensationCascadeSpectrum spectrum, MeasurementType? measurementType)
        {
            if (measurementType is null)
            {
                // A spectrum pushed without a measurement type is ignored and not stored.
                return;
            }

            switch (measurementType.Value)
            {
                case MeasurementType.Sample:
                    _sample = spectrum;
                    Cache.Set(MeasurementType.Sample, spectrum);
                    break;
                case MeasurementType.Maximum:
                    _maximum = spectrum;
                    Cache.Set(MeasurementType.Maximum, spectrum);
                    break;
                case MeasurementType.Minimum:
                    _minimum = spectrum;
                    Cache.Set(MeasurementType.Minimum, spectrum);
                    break;
                default:
                    // Any measurement type other than these three is rejected with an exception.
                    throw new ArgumentOutOfRangeException(nameof(measurementType), measurementType, null);
            }
        }

        public ICompensationCascadeSpectrum Get(MeasurementType type)
        {
            switch (type)
            {
                case MeasurementType.Sample:
                    return _sample;
                case MeasurementType.Maximum:
                    return _maximum;
                case MeasurementType.Minimum:
                    return _minimum;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public void Sync(MeasurementType? measurementType)
        {
            switch (measurementType)
            {
                case null:
                    // Null means every measurement type. Each enum value is synced in turn, and
                    // values without a case below are skipped because the switch has no default.
                    foreach (MeasurementType value in Enum.GetValues(typeof(MeasurementType)))
                    {
                        Sync(value);
                    }
                    break;

                case MeasurementType.Sample:
                    // An empty store entry also clears the field, so Get returns null for that
                    // type afterwards.
                    _sample = Cache.Get(MeasurementType.Sample);
                    if (_sample == null)
                        break;
                    // Stamping SourceID with the input's ID lets later steps match the spectrum to
                    // its input, for example the dark step's pairing by SourceID and the nonlinear
                    // step's lookup by ID.
                    _sample.SourceID = Input.ID;
                    break;

                case MeasurementType.Maximum:
                    _maximum = Cache.Get(MeasurementType.Maximum);
                    if (_maximum == null)
                        break;
                    _maximum.SourceID = Input.ID;
                    break;

                case MeasurementType.Minimum:
                    _minimum = Cache.Get(MeasurementType.Minimum);
                    if (_minimum == null)
                        break;
                    _minimum.SourceID = Input.ID;
                    break;
            }
        }
    }
}
