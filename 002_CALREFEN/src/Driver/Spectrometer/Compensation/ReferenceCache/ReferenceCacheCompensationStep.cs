/*
 * Starts the cascade from stored reference spectra. OnAssign creates caches for the reflection and
 * bypass inputs for both bright and dark signals. OnPush routes each incoming spectrum to the
 * cache with the same input and signal type. OnProcess adds one result holding every cached
 * spectrum, without reading the previous history entry. Sync reloads all caches from their stores.
 */
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache
{
    public class ReferenceCacheCompensationStep : CompensationStepBase, IReferenceCacheCompensationStep
    {
        private List<IInputReferenceCache> _caches;

        protected override void OnAssign()
        {
            _caches = new List<IInputReferenceCache>();

            // Single throws unless the cascade has exactly one Reflection input and exactly one
            // Bypass input.
            var reflection = Cascade.Inputs.Single(x => x.Type == SpectralType.Reflection);
            var bypass     = Cascade.Inputs.Single(x => x.Type == SpectralType.Bypass);

            var brightCache = new InputReferenceCache(reflection, SignalType.Bright);
            var linkedCache = new LinkedInputReferenceCache(bypass, SignalType.Bright, brightCache);

            _caches.Add(brightCache);
            _caches.Add(linkedCache);

            // ToArray takes a snapshot, so adding to _caches inside the loop is allowed. The
            // result is four caches: reflection bright, bypass bright, reflection dark and bypass
            // dark.
            foreach (var i in _caches.ToArray())
            {
                _caches.Add(new LinkedInputReferenceCache(i.Input, SignalType.Dark, i));
            }
        }

        protected override void OnPush(ICompensationCascadeInput input, ICompensationCascadeSpectrum spectrum, MeasurementType? measurementType, SignalType signalType)
        {
            // The input is compared by reference. A spectrum with no matching cache is dropped
            // silently.
            _caches.FirstOrDefault(x => x.Input == input && x.Type == signalType)?.Set(spectrum, measurementType);
        }

        protected override void OnProcess(ICompensationCascadeHistory history)
        {
            var result = new CompensationStepResult(this);

            // Output is grouped by measurement type in enum order, with caches in list order
            // inside each group. Missing spectra are skipped.
            foreach (MeasurementType measurementType in System.Enum.GetValues(typeof(MeasurementType)))
            {
                result.AddResults(_caches.Select(cache => cache.Get(measurementType))
                                         .Where(x => x != null));
            }

            history.Add(result);
        }

        public IReadOnlyList<IInputReferenceCache> Caches => _caches;

        public void Sync()
        {
            foreach (var cache in _caches)
            {
                cache.Sync(null);
            }
        }

        public void Sync(MeasurementType measurementType)
        {
            foreach (var cache in _caches)
            {
                cache.Sync(measurementType);
            }
        }
    }
}
