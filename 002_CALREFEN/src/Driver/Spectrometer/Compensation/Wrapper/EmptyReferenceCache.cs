/*
 * Reference cache that holds nothing: Get always returns null and Set discards the spectrum.
 */
using CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache;

namespace CALREFEN.Driver.Spectrometer.Compensation.Wrapper
{
    public class EmptyReferenceCache : IReferenceCache
    {
        public ICompensationCascadeSpectrum Get(MeasurementType type)
        {
            return null;
        }

        public void Set(MeasurementType type, ICompensationCascadeSpectrum spectrum)
        {
        }
    }
}
