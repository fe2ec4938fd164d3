/*
 * Adapts a stored spectrum source to a cascade input, with compensation data taken from the
 * source's module. The constructor prefers the data held on the device and falls back to the
 * module's other compensation data. It builds module compensation info only when one of them is
 * present; otherwise the revision pixel and 3S getters both return null. Reference caches are
 * created per call over the same spectrum source.
 */
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Compensation.Nonlinear3S;
using CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache;
using CALREFEN.Driver.Spectrometer.Compensation.RevisionPixel;
using System;
using CALREFEN.Common.Constants;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.Spectrometer.Compensation.Wrapper
{
    public class OfflineSpectrumSourceCompensationCascadeInput : ICompensationCascadeInput
    {
        #region Fields
        private readonly ISpectrumSource _spectrumSource;
        private readonly ModuleCompensationInfo _moduleInfo;
        #endregion
        
        #region Constructors
        public OfflineSpectrumSourceCompensationCascadeInput(ISpectrumSource spectrumSource)
        {
            _spectrumSource = spectrumSource;

            var allCompensationData = _spectrumSource?.Module?.CompensationInfoDataOnDevice;
            if (allCompensationData is null || allCompensationData.IsEmpty)
            {
                allCompensationData = _spectrumSource?.Module?.CompensationInfoData;
            }

            // Reaching the next line implies that Module was not null, since the data came through
            // it.
            if (allCompensationData is null || allCompensationData.IsEmpty) return;

            var wavelengths = _spectrumSource.Module.WavelengthArray;
            // With no wavelengths on the module, the grid of the stored dark sample spectrum is
            // used instead.
            if (wavelengths.Length == 0)
            {
                wavelengths = GetReferenceCache(SignalType.Dark)
                                  .Get(MeasurementType.Sample)
                                  .Wavelengths;
            }

            var moduleInfo = new ModuleCompensationInfo(string.Empty,
                                                        wavelengths,
                                                        65536,
                                                        false,
                                                        null,
                                                        null);

            // HasRevisionPixelInfo and Has3SCompensationInfo, which the getters below read, are
            // taken from this object.
            moduleInfo.CheckGeneralCompensation(allCompensationData, false, true);
            _moduleInfo = moduleInfo;
        }
        #endregion

        #region Public Methods
        public Guid ID
        {
            get { return _spectrumSource.UniqueID; }
        }

        public Guid ModuleID
        {
            get { return _spectrumSource.ModuleId; }
        }

        public SpectralType Type
        {
            // This throws ArgumentOutOfRangeException for a channel type other than transmission,
            // reflection or bypass.
            get { return _spectrumSource.SpectralType.FromCALREFEN(); }
        }

        public IReferenceCache GetReferenceCache(SignalType signalType)
        {
            return new SpectrumSourcePersistantReferenceCache(_spectrumSource, signalType);
        }

        public IRevisionPixelParameter GetRevisionPixelParameter()
        {
            return _moduleInfo?.HasRevisionPixelInfo == true ? new CompensationInfoRevisionPixelParameter(_moduleInfo) : null;
        }

        public INonlinear3SParameter GetNonlinear3SParameter()
        {
            return _moduleInfo?.Has3SCompensationInfo == true ? new CompensationInfoNonlinear3SParameter(_moduleInfo) : null;
        }

        public IReferenceCache GetFactoryReferenceCache(SignalType signalType)
        {
            // Builds the same kind of cache over the same source as GetReferenceCache.
            return new SpectrumSourcePersistantReferenceCache(_spectrumSource, signalType);
        }
        #endregion
    }
}
