using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache
{
    /// <summary>
    /// This is not an ICompensationStep itself, so implementers add that interface separately.
    /// </summary>
    public interface IReferenceCacheCompensationStep
    {
        /// <summary>
        /// Returns all caches.
        /// </summary>
        IReadOnlyList<IInputReferenceCache> Caches
        {
            get;
        }

        /// <summary>
        /// Syncs all measurement types of all caches.
        /// </summary>
        void Sync();

        /// <summary>
        /// Syncs only specified measurement type of all caches.
        /// </summary>
        void Sync(MeasurementType measurementType);
    }
}
