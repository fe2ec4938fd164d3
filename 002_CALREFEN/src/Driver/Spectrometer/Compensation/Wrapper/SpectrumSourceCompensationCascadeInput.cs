/*
 * Exposes a spectrum source as a cascade input. Identity and spectral type come from the source.
 * Revision-pixel and nonlinear 3S parameters are built from its compensation info only when the
 * source has them, and are null otherwise; the revision-pixel step skips inputs with null. A new
 * live reference cache is created on each call, while the factory cache comes from the delegate
 * the caller supplies, so its behaviour is set outside this class.
 */
using System;
using CALREFEN.Driver.Spectrometer.Compensation.Nonlinear3S;
using CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache;
using CALREFEN.Driver.Spectrometer.Compensation.RevisionPixel;
using CALREFEN.IO.Extensions;

namespace CALREFEN.Driver.Spectrometer.Compensation.Wrapper
{
    public class SpectrumSourceCompensationCascadeInput : ICompensationCascadeInput
    {
        private readonly ISpectrumSource _spectrumSource;
        private readonly Func<ISpectrumSource, SignalType, IReferenceCache> _factoryReferenceCacheFunc;

        public SpectrumSourceCompensationCascadeInput(ISpectrumSource spectrumSource, Func<ISpectrumSource, SignalType, IReferenceCache> factoryReferenceCacheFunc)
        {
            _spectrumSource = spectrumSource;
            _factoryReferenceCacheFunc = factoryReferenceCacheFunc;
        }

        public Guid ID => _spectrumSource.UniqueID;

        public Guid ModuleID => _spectrumSource.ModuleId;
        
        public SpectralType Type => _spectrumSource.SpectralType.FromCALREFEN();

        public IReferenceCache GetReferenceCache(SignalType signalType)
        {
            // Each call creates a new cache object, and that cache reads from the source each time
            // Get is called.
            return new SpectrumSourceLiveReferenceCache(_spectrumSource, signalType);
        }

        public IRevisionPixelParameter GetRevisionPixelParameter()
        {
            return _spectrumSource.CompensationInfo.HasRevisionPixelInfo ? new CompensationInfoRevisionPixelParameter(_spectrumSource.CompensationInfo) : null;
        }
        
        public INonlinear3SParameter GetNonlinear3SParameter()
        {
            return _spectrumSource.CompensationInfo.Has3SCompensationInfo ? new CompensationInfoNonlinear3SParameter(_spectrumSource.CompensationInfo) : null;
        }

        public IReferenceCache GetFactoryReferenceCache(SignalType signalType)
        {
            // The delegate receives the source and signal type and decides which cache to return.
            return _factoryReferenceCacheFunc(_spectrumSource, signalType);
        }
    }
}
