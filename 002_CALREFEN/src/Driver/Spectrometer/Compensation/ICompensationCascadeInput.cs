using System;
using CALREFEN.Driver.Spectrometer.Compensation.Nonlinear3S;
using CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache;
using CALREFEN.Driver.Spectrometer.Compensation.RevisionPixel;

namespace CALREFEN.Driver.Spectrometer.Compensation
{
    /// <summary>
    /// The two reference caches differ by filtering. GetReferenceCache data is filtered and synced
    /// by measurement type; GetFactoryReferenceCache data is not. Both take a signal type, so
    /// bright and dark data are kept apart.
    /// </summary>
    public interface ICompensationCascadeInput
    {
        /// <summary>
        /// Returns a unique ID of the input.
        /// </summary>
        Guid ID
        {
            // Push(Guid) looks up this ID. It must match ICompensationCascadeSpectrum.SourceID.
            get;
        }

        /// <summary>
        /// Returns a unique ID of the module where the data come from.
        /// </summary>
        Guid ModuleID
        {
            get;
        }

        /// <summary>
        /// Returns the spectral type of the source.
        /// </summary>
        SpectralType Type
        {
            get;
        }

        /// <summary>
        /// Returns the reference cache for a given input and signal type. Reference cache contains all data of the same signal type. Where measurement type filtering/syncing has to be applied for.
        /// </summary>
        IReferenceCache GetReferenceCache(SignalType signalType);

        /// <summary>
        /// Returns the revision pixel parameter source.
        /// </summary>
        IRevisionPixelParameter GetRevisionPixelParameter();

        /// <summary>
        /// Returns the revision 3s parameter source.
        /// </summary>
        INonlinear3SParameter GetNonlinear3SParameter();

        /// <summary>
        /// Returns the factory reference cache for a given input and signal type. Factory reference contains all data of same signal type. Where measurement type filtering/syncing has not to be applied for.
        /// </summary>
        IReferenceCache GetFactoryReferenceCache(SignalType signalType);
    }
}
