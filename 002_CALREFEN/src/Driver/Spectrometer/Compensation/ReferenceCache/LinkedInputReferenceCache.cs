/*
 * Reference cache for one input and signal type that also receives another cache at construction.
 * Its Set does the same as the base class.
 */
namespace CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache
{
    public class LinkedInputReferenceCache : InputReferenceCache
    {
        private readonly IInputReferenceCache _linkedCache;

        /// <summary>
        /// The base constructor runs first, so Sync(null) has loaded this cache from its store
        /// before _linkedCache is assigned.
        /// </summary>
        public LinkedInputReferenceCache(
            ICompensationCascadeInput input,
            SignalType type,
            IInputReferenceCache linkedCache) : base(input, type)
        {
            _linkedCache = linkedCache;
        }

        public override void Set(ICompensationCascadeSpectrum spectrum, MeasurementType? measurementType)
        {
            base.Set(spectrum, measurementType);
        }
    }
}
