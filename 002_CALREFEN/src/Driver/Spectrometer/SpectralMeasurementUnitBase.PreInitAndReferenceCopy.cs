/*
 * Prepares a spectral measurement unit before its subcomponents initialize, and moves reference
 * spectra and certificate data between this unit and the copy of it stored on the hardware.
 * PreSubcomponentsInit validates the spectrum sources and checks for modules, multiplexers or
 * flash lamp controls shared with sibling units of the parent device. It also resets certificate
 * and correction state and caches the temperature status objects that the refresh methods later
 * walk under _referenceCheckLock. PossibleReloadOfReferencesAndCertificatesFromHardware finds the
 * stored device, records its certificates and decides WaveTrace support. Depending on which
 * references are present, compatible and newer, it then overwrites local references and
 * certificates. The static helpers pair sources by channel type and spectral range.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Collections;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Common;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Extensions;
using CALREFEN.Math.Compensation;
using ComposableException = CALREFEN.Composables.ComposableException;



namespace CALREFEN.Driver.Spectrometer;

public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase, ISpectralMeasurementUnit
{
    #region Methods

    public override void PreSubcomponentsInit()
    {
        UseLocalTime = false;
            
        if (SpectrumSources.Count < 1)
        {
            throw new MissingObjectException(UniqueID, "No measuring units", Name);
        }

        // A name clash only fails when both names are set and equal and the unit really has both a
        // reflection and a transmission source; equal names with only reflection sources pass.
        if (!string.IsNullOrEmpty(ReflectionResultChannelName) && !string.IsNullOrEmpty(TransmissionResultChannelName) &&
            ReflectionResultChannelName == TransmissionResultChannelName)
        {
            if (SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Reflection))
            {
                if (SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Transmission))
                {
                    throw new ComposableException(UniqueID,
                        "Reflection and transmission channel are required to have different names", Name);
                }
            }
        }

        // assign serial to e.g. modules
        if (!string.IsNullOrWhiteSpace(DeviceSerial))
        {
            // Distinct keeps a module reached through more than one child path from being handled
            // twice; every simulated module found gets this unit's serial.
            var modules = this.FindChildComponentsOfTypeRecursive<SimSpectrometerModule>().Distinct().ToList();

            foreach (var simSpectrometer in modules)
            { 
                simSpectrometer.DeviceSerial = DeviceSerial;
            }
        }

        AdditionalNumericalResultProvider = new AdditionalNumericalResultProvider(this);

        // With a parent device, sibling units share the parent's lock objects so their connection
        // resets serialize on the same objects; without one the unit keeps its own.
        _connectionResetLockObject = ParentDevice?.ConnectionResetLockObject ?? _connectionResetLockObject;

        _inResetLockObject = ParentDevice?.InResetLockObject ?? _inResetLockObject;

        if (ParentDevice != null)
        {
            // Sharing checks are only needed when the parent has more than one measurement unit.
            if (ParentDevice.MeasurementUnits.Count > 1)
            {
                var hasAnySharedComposable = false;

                HasSharedModule = false;

                // Lazy query over this unit's enabled modules, re-evaluated for every sibling and
                // matched against that sibling's enabled modules through IsDependentFrom.
                var temp = SpectrumSources.Select(x => x.Module).Where(y => y.IsEnabled);

                foreach (var unit in ParentDevice.MeasurementUnits.OfType<SpectralMeasurementUnitBase>())
                {
                    // This unit itself and disabled siblings are never compared.
                    if (ReferenceEquals(unit, this) || !unit.IsEnabled)
                    {
                        continue;
                    }

                    if (HasSharedChildObjectsOfType<ISpectralModule>(this, unit))
                    {
                        HasSharedModule = true;
                        hasAnySharedComposable = true;
                    }

                    var temp2 = unit.SpectrumSources.Select(x => x.Module).Where(y => y.IsEnabled);

                    if (temp.Any(module1 => temp2.Any(module2 => module1.IsDependentFrom(module2))))
                    {
                        HasSharedModule = true;
                        hasAnySharedComposable = true;
                    }

                    if (HasSharedChildObjectsOfType<SpectralMultiplexerBase>(this, unit))
                    {
                        HasSharedModule = true;
                        hasAnySharedComposable = true;
                    }

                    // A shared flash lamp control forces locked reading but, unlike the checks
                    // above, does not set HasSharedModule.
                    if (HasSharedChildObjectsOfType<ISpectralFlashLampControl>(this, unit))
                    {
                        hasAnySharedComposable = true;
                    }
                }

                // Once anything is shared with any sibling, every spectral unit of the parent,
                // including this one and disabled ones, locks its reading to the parent device.
                if (hasAnySharedComposable)
                {
                    foreach (var unit in ParentDevice.MeasurementUnits.OfType<SpectralMeasurementUnitBase>())
                    {
                        unit.LockReadingToParentDevice();
                    }
                }
            }
        }

        foreach (var src in SpectrumSources)
        {
            src.StreamIsAcceleratedByHw = IsStreamModeAcceleratedByHardware;
        }

        // OrderIndex records each source's position in SpectrumSources; the cast requires every
        // source to be a SpectralSpectrumSource and throws InvalidCastException otherwise.
        for (int i = 0; i < SpectrumSources.Count; i++)
        {
            ((SpectralSpectrumSource)SpectrumSources[i]).OrderIndex = i;
        }

        _readingRunning.Reset();

        // Containers are only created when null, so configured certificate bytes survive; the
        // parsed objects derived from them are cleared below and rebuilt by ReadCertificates.
        MinimumCertificateData ??= new NamedByteData();

        MaximumCertificateData ??= new NamedByteData();

        RfbCertificateData ??= new NamedByteData();

        AdditionalCorrectionDataR ??= new NamedByteData();
        AdditionalCorrectionDataT ??= new NamedByteData();

        ReflectionMinimumReferenceStandard = null;
        ReflectionMaximumReferenceStandard = null;
        ReflectionFeedBack = null;

        AdditionalCorrectionR = null;
        AdditionalCorrectionT = null;

        // A nonzero default beam state marks every continuous lamp as having already done its
        // first switch.
        if (DefaultMeasuringBeamState != 0)
        {
            foreach (var lamp in SpectrumSources.SelectMany(ss => ss.ContinuousLamps))
            {
                lamp.FirstSwitchDoneByAntiSolarization = true;
            }
        }

        CheckSpectrumSourceTypes();
        CheckFallbackAveragesAndIntegrationTimesMs();

        ClearTemperatures();

        SwivelCheckPara();
            
        lock (_sampleMeasurementHistoryLock)
        {
            // Max keeps the deque capacity at least one, so a size of 0 or a negative size still
            // yields a capacity of 1.
            _sampleMeasurementHistory = new Deque<SpectralChannelData[]>(System.Math.Max(1,SampleMeasurementHistorySize));
        }
            
        // Adding the instance hash to the tick count gives units created in the same tick
        // different seeds.
        _random = new Random(Environment.TickCount + GetHashCode());
    }

    /// <summary>
    /// Rebuilds the cached module and lamp status lists from all composables and clears each entry;
    /// the two refresh methods below only see objects collected by the latest call here.
    /// </summary>
    protected void ClearTemperatures()
    {
        lock (_referenceCheckLock)
        {
            _currentModuleTemperatures = AllComposables().OfType<IModuleControlStatus>().Distinct().ToList();
            foreach (var ms in _currentModuleTemperatures)
            {
                ms.ClearTemperatures();
            }

            _currentLampTemperatures = AllComposables().OfType<ILampControlStatus>().Distinct().ToList();
            foreach (var ms in _currentLampTemperatures)
            {
                ms.ClearTemperatures();
            }
        }
    }

    /// <summary>
    /// Runs under the same lock as ClearTemperatures, so the cached lists cannot be replaced while
    /// they are being iterated.
    /// </summary>
    public void RefreshTemperatures()
    {
        lock (_referenceCheckLock)
        {
            foreach (var ms in _currentModuleTemperatures)
            {
                ms.RefreshTemperatures(null);
            }

            foreach (var ms in _currentLampTemperatures)
            {
                ms.RefreshTemperatures(null);
            }
        }
    }

    /// <summary>
    /// Stores the temperatures of the last internal reference, then re-runs the drift check; the
    /// flag collection is local and discarded, so only what the check itself changes remains.
    /// </summary>
    public void RefreshTemperaturesOfLastInternalRef()
    {
        lock (_referenceCheckLock)
        {
            foreach (var ms in _currentModuleTemperatures)
            {
                ms.RefreshTemperatureOfLastInternalRef();
            }

            foreach (var ms in _currentLampTemperatures)
            {
                ms.RefreshTemperatureOfLastInternalRef();
            }

            var flags = new KeyedSpectralStatusFlagCollection();

            CheckIfInternalReferenceMeasurementIsRequiredByTemperatureDrift(ref flags);
        }
    }

    /// <summary>
    /// RFB data is handled by CheckRfbAndDistanceCompensation instead of ReadCertificateFile; the
    /// other four containers are parsed into their matching properties.
    /// </summary>
    protected virtual void ReadCertificates()
    {
        this.ReflectionMinimumReferenceStandard = this.ReadCertificateFile(MinimumCertificateData);
        this.ReflectionMaximumReferenceStandard = this.ReadCertificateFile(MaximumCertificateData);
        CheckRfbAndDistanceCompensation(RfbCertificateData);
        this.AdditionalCorrectionR = this.ReadCertificateFile(AdditionalCorrectionDataR);
        this.AdditionalCorrectionT = this.ReadCertificateFile(AdditionalCorrectionDataT);
    }

    /// <summary>
    /// Get the device as it is stored on the hardware.
    /// (if there is one in the same profile)
    /// </summary>
    public ISpectrometerDevice GetDeviceFromConfigStoredOnHardware()
    {
        return this.GetDeviceFromConfigStoredOnHardware(ProfileName, out _);
    }

    /// <summary>
    /// The on-device copies are cleared first, so any early return below leaves them null.
    /// </summary>
    private void PossibleReloadOfReferencesAndCertificatesFromHardware()
    {
        ResetWaveTraceSupport();

        MaximumCertificateDataOnDevice = null;
        MinimumCertificateDataOnDevice = null;

        RfbCertificateDataOnDevice = null;

        AdditionalCorrectionDataROnDevice = null;
        AdditionalCorrectionDataTOnDevice = null;

        //try to find out if there is a device with valid references and certificates
        var foundDevice = this.GetDeviceFromConfigStoredOnHardware(ProfileName, out _);

        // With a profiled parent and no stored device, a missing profile only matters when more
        // than one profile is active. It then throws unless certificate errors are ignored,
        // compatibility checks are off or the profile name is blank; otherwise it logs a warning.
        // In every case nothing is loaded.
        if (ParentDevice is ProfiledDevice pDevice && foundDevice == null)
        {
            if (pDevice.ActiveProfileList?.Length > 1)
            {
                var message = string.Format("Profile not available on hardware {0}{1}".Localize(), ProfileName.Localize(),
                    ProfileName);

                if (!IgnoreCertificateErrors && CheckProfileCompatibility &&
                    !string.IsNullOrWhiteSpace(ProfileName))
                {
                    throw new NotInitializedException(UniqueID, message, Name);
                }

                Logger.Warning(message);
            }

            return;
        }

        var muList = foundDevice?.MeasurementUnits.OfType<SpectralMeasurementUnitBase>();
        var muCount = muList?.Count() ?? 0;

        // Only a single spectral unit on the stored device is used; none (including a null device)
        // or several leave local data untouched.
        if (muCount > 1 || muCount == 0)
        {
            return;
        }

        var hwUnit = muList.First();

        // store the references and certificates read from hardware
        MaximumCertificateDataOnDevice = hwUnit.MaximumCertificateData;
        MinimumCertificateDataOnDevice = hwUnit.MinimumCertificateData;
        RfbCertificateDataOnDevice = hwUnit.RfbCertificateData;
        AdditionalCorrectionDataROnDevice = hwUnit.AdditionalCorrectionDataR;
        AdditionalCorrectionDataTOnDevice = hwUnit.AdditionalCorrectionDataT;

        // WaveTrace is decided before the reference checks, so ApplyWaveTrace is set even when no
        // references are copied later.
        ApplyWaveTrace = CheckWaveTraceSupport(hwUnit);

        if (DetectWaveTrace == true && !ApplyWaveTrace)
        {
            Logger.Warning("WaveTrace not supported by device " + Name);
        }

        // Stops when any local channel and range lacks a loadable, non-empty maximum reference on
        // the hardware; on success it also yields the newest hardware and local timestamps.
        if (!IsMaximumReferenceAvailableAndCompatibel(this, hwUnit, out var newestSrcTime, out var newestDstTime))
        {
            return;
        }

        var isAtLeastOneCertificateAvailable = IsAtLeastOneCertificateAvailable(this);

        var isMaximumReferenceAvailable = IsMaximumReferenceAvailable(this, out var allReferenceEntriesAreEmpty);

        // True when local maximum references are complete or at least one local source holds
        // reference data.
        var readReferencesFromHardware = isMaximumReferenceAvailable || !allReferenceEntriesAreEmpty;

        // overwrite the current references and certificates with the ones read from hardware

        if ((!(isAtLeastOneCertificateAvailable || readReferencesFromHardware) ||
             !isMaximumReferenceAvailable ||
             (UseNewestReferences && newestDstTime < newestSrcTime)) &&
            (readReferencesFromHardware || !isAtLeastOneCertificateAvailable))
        {
            // The copy runs when the local side is unusable or older and has references or no
            // certificates. No certificates and no references: first part true, second true, so it
            // copies. Certificates present but no references at all: the second part is false, so
            // local certificates stay.
            CopyReferencesWithoutCheck(this, hwUnit);

            // forceReset replaces every certificate slot, writing an empty container where the
            // hardware unit has null.
            CopyCertificates(this, hwUnit, true);
        }
    }

    private void BuildActionGroups()
    {
        // The hardware trigger flag is passed twice, once for each of the two Build parameters
        // that take it.
        _actionGroups = new ActionGroupList(SpectrumSources.Count, _ignoreR,
            _ignoreT, _ignoreBypass, IsSimulated);

        _actionGroups.Build(SpectrumSources, UniqueID, OperationBehaviour, TriggerMode == TriggerMode.Hardware,
            AllowedStartDiffInMs, AllowedSyncStartDiffInMs, TriggerMode == TriggerMode.Hardware);
    }

    /// <summary>
    /// Only maximum and minimum certificates count; RFB and additional correction data are ignored.
    /// </summary>
    private static bool IsAtLeastOneCertificateAvailable(SpectralMeasurementUnitBase smu)
    {
        if (NamedByteData.HasData(smu.MaximumCertificateData))
        {
            return true;
        }

        if (NamedByteData.HasData(smu.MinimumCertificateData))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true only when every source has reference data that loads and holds a non-empty
    /// internal maximum buffer. A source without data sets the result false but the loop goes on,
    /// so allReferenceEntriesAreEmpty still learns whether any source has data. The early returns
    /// leave it false, because a source with data was just seen.
    /// </summary>
    private static bool IsMaximumReferenceAvailable(SpectralMeasurementUnitBase smu, out bool allReferenceEntriesAreEmpty)
    {
        allReferenceEntriesAreEmpty = true;

        var result = true;

        foreach (var ss in smu.SpectrumSources)
        {
            if (!NamedByteData.HasData(ss.ReferenceData))
            {
                result = false;
            }
            else
            {
                allReferenceEntriesAreEmpty = false;

                var buffer = new SpectrumSourceCompensation(ss, null, smu.SwitchExternalMinAndMaxRefForTransmission, smu);

                if (!buffer.LoadReferences(ss.ReferenceData))
                {
                    Logger.Warning("References in " + ss.ReferenceData.Name +
                               " are not compatible and will be overwritten with values stored on hardware");

                    return false;
                }

                var maxBuffer = buffer.GetCompensationBuffer(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);

                // A null buffer counts as empty here.
                if (maxBuffer?.IsEmpty != false)
                {
                    return false;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Every channel and range present locally must have a hardware source whose references load
    /// against the local source and hold a non-empty maximum buffer, or the method returns false.
    /// newestSrcTime is the latest raw stamp of those hardware buffers. newestDestTime is the same
    /// for local references that load, and stays MinValue when there are none.
    /// </summary>
    private static bool IsMaximumReferenceAvailableAndCompatibel(SpectralMeasurementUnitBase destMu,
        SpectralMeasurementUnitBase srcMu, out DateTime newestSrcTime, out DateTime newestDestTime)
    {
        newestSrcTime = DateTime.MinValue;
        newestDestTime = DateTime.MinValue;

        var hasExtRef = destMu.AvailableOperationBehavior.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour);

        // Distinct stops enum values that share a number from being visited twice.
        foreach (SpectralMeasurementChannelType ch in Enum.GetValues(typeof(SpectralMeasurementChannelType)).Cast<SpectralMeasurementChannelType>().Distinct())
        {
            if (ch == SpectralMeasurementChannelType.Unspecified)
            {
                continue;
            }

            // if the references are read from hardware the source may not be there
            if (hasExtRef && ch == SpectralMeasurementChannelType.Absorption)
            {
                // When external maximum reference measurement is offered, absorption sources are
                // skipped because the stored unit may not have them.
                continue;
            }

            foreach (SpectralRange range in Enum.GetValues(typeof(SpectralRange)).Cast<SpectralRange>().Distinct())
            {
                if (range == SpectralRange.UNKNOWN)
                {
                    continue;
                }

                var destSrc = destMu.GetSpectrumSource(ch, range, false);

                if (destSrc != null)
                {
                    var srcSrc = srcMu.GetSpectrumSource(ch, range, false);

                    if (srcSrc == null)
                    {
                        return false;
                    }

                    var buffer = new SpectrumSourceCompensation(destSrc, null,
                        srcMu.SwitchExternalMinAndMaxRefForTransmission, srcMu);

                    if (!buffer.LoadReferences(srcSrc.ReferenceData))
                    {
                        return false;
                    }

                    var behavior = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                    var maxBuffer = buffer.GetCompensationBuffer(behavior);

                    if (maxBuffer == null || maxBuffer.IsEmpty)
                    {
                        return false;
                    }

                    if (maxBuffer.StampOfRaw > newestSrcTime)
                    {
                        newestSrcTime = maxBuffer.StampOfRaw;
                    }

                    // The same buffer is reused, so loading the local data replaces the hardware
                    // references just read from it.
                    if (NamedByteData.HasData(destSrc.ReferenceData) && buffer.LoadReferences(destSrc.ReferenceData))
                    {
                        maxBuffer = buffer.GetCompensationBuffer(behavior);

                        if (maxBuffer != null && !maxBuffer!.IsEmpty)
                        {
                            if (maxBuffer!.StampOfRaw > newestDestTime)
                            {
                                newestDestTime = maxBuffer.StampOfRaw;
                            }
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Assigns reference data for each channel and range present in both units, without loading or
    /// checking it; combinations missing on either side are left as they are.
    /// </summary>
    private static void CopyReferencesWithoutCheck(SpectralMeasurementUnitBase destMu,
        SpectralMeasurementUnitBase srcMu)
    {
        foreach (SpectralMeasurementChannelType ch in Enum.GetValues(typeof(SpectralMeasurementChannelType)).Cast<SpectralMeasurementChannelType>().Distinct())
        {
            if (ch == SpectralMeasurementChannelType.Unspecified)
            {
                continue;
            }

            foreach (SpectralRange range in Enum.GetValues(typeof(SpectralRange)).Cast<SpectralRange>().Distinct())
            {
                if (range == SpectralRange.UNKNOWN)
                {
                    continue;
                }

                var destSrc = destMu.GetSpectrumSource(ch, range, false);

                if (destSrc != null)
                {
                    var srcSrc = srcMu.GetSpectrumSource(ch, range, false);

                    if (srcSrc != null)
                    {
                        destSrc.ReferenceData = srcSrc.ReferenceData;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unlike CopyReferencesWithoutCheck, this walks the destination sources and throws when a
    /// match is missing or its data fails to load. A matching source without data leaves the
    /// destination untouched. An UNKNOWN range is only accepted when both units have exactly one
    /// source.
    /// </summary>
    public static void CopyReferences(SpectralMeasurementUnitBase destMu, SpectralMeasurementUnitBase srcMu)
    {
        var nrOfSAsrc = srcMu.SpectrumSources.Count;
        var nrOfSAdst = destMu.SpectrumSources.Count;
        foreach (var destSrc in destMu.SpectrumSources)
        {
            var range = destSrc.Module.SpectralRange;

            if (range == SpectralRange.UNKNOWN)
            {
                if (nrOfSAsrc > 1 || nrOfSAdst > 1)
                {
                    throw new ArgumentException(string.Format("Unknown spectral range type for spectrum source '{0}' in '{1}'".Localize(), destSrc.Name, destMu.Name));
                }
            }

            var type = destSrc.SpectralType;
            var srcSrc = srcMu.GetSpectrumSource(type, range, false);

            // cannot copy references -> abort
            if (srcSrc == null)
            {
                throw new ArgumentException(string.Format("Spectrum source of type '{0} {1}' not found in '{2}'".Localize(), range, type,
                    srcMu.Name));
            }

            var buffer = new SpectrumSourceCompensation(destSrc, null, srcMu.SwitchExternalMinAndMaxRefForTransmission, srcMu);

            if (NamedByteData.HasData(srcSrc.ReferenceData))
            {
                if (!buffer.LoadReferences(srcSrc.ReferenceData))
                {
                    throw new ArgumentException(string.Format("Reference in spectrum source '{0}' of '{1}' does not match".Localize(), srcSrc.Name, srcMu.Name));
                }

                destSrc.ReferenceData = srcSrc.ReferenceData;
            }
        }
    }

    /// <summary>
    /// Destination slots receive clones; with forceReset false only slots holding data in the
    /// source are replaced, and with true a null source slot becomes a new empty container.
    /// </summary>
    public static void CopyCertificates(SpectralMeasurementUnitBase destMu, SpectralMeasurementUnitBase srcMu,
        bool forceReset)
    {
        if (forceReset || NamedByteData.HasData(srcMu.RfbCertificateData))
        {
            destMu.RfbCertificateData = (srcMu.RfbCertificateData ?? new NamedByteData()).Clone() as NamedByteData;
        }

        if (forceReset || NamedByteData.HasData(srcMu.MaximumCertificateData))
        {
            destMu.MaximumCertificateData = (srcMu.MaximumCertificateData ?? new NamedByteData()).Clone() as NamedByteData;
        }

        if (forceReset || NamedByteData.HasData(srcMu.MinimumCertificateData))
        {
            destMu.MinimumCertificateData = (srcMu.MinimumCertificateData ?? new NamedByteData()).Clone() as NamedByteData;
        }

        if (forceReset || NamedByteData.HasData(srcMu.AdditionalCorrectionDataR))
        {
            destMu.AdditionalCorrectionDataR = (srcMu.AdditionalCorrectionDataR ?? new NamedByteData()).Clone() as NamedByteData;
        }

        if (forceReset || NamedByteData.HasData(srcMu.AdditionalCorrectionDataT))
        {
            destMu.AdditionalCorrectionDataT = (srcMu.AdditionalCorrectionDataT ?? new NamedByteData()).Clone() as NamedByteData;
        }
    }

    #region helper


    /// <summary>
    /// Collects the distinct spectrum sources of all enabled units of the parent, or of this unit
    /// alone, and calls IsDependentFrom on each unordered pair; four sources give six calls.
    /// </summary>
    private void CheckForModuleDuplicates()
    {
        var modules = new List<ISpectrumSource>();

        IEnumerable<ISpectralMeasurementUnit> muList;

        if (ParentDevice != null)
        {
            muList = ParentDevice.MeasurementUnits.OfType<ISpectralMeasurementUnit>()
                .Where(x => x.IsEnabled);
        }
        else
        {
            var list2 = new List<ISpectralMeasurementUnit> {this};

            muList = list2;
        }

        foreach (var mu in muList)
        {
            foreach (var source in mu.SpectrumSources)
            {
                if (!modules.Contains(source))
                {
                    modules.Add(source);
                }
            }
        }

        for (var i = 0; i < modules.Count - 1; i++)
        {
            for (var k = (i + 1); k < modules.Count; k++)
            {
                modules[i].IsDependentFrom(modules[k]);
            }
        }
    }

    /// <summary>
    /// Clears ApplyWaveTrace and the stored original check wavelength of the NIR absorption module,
    /// so each reload starts without WaveTrace state; the cast expects a SpectralModuleBase.
    /// </summary>
    protected void ResetWaveTraceSupport()
    {
        ApplyWaveTrace = false;

        var specSrc = SpectrumSources.FirstOrDefault(x =>
            x.SpectralType == SpectralMeasurementChannelType.Absorption &&
            x.SpectralRange == SpectralRange.NIR);

        if (specSrc != null)
        {
            ((SpectralModuleBase)specSrc.Module).CheckWavelengthOrig = null;
        }
    }

    /// <summary>
    /// Needs a local NIR absorption module of type SpectralModuleBase that supports WaveTrace, plus
    /// a hardware counterpart; if either is missing it returns false.
    /// </summary>
    protected bool CheckWaveTraceSupport(ISpectralMeasurementUnit hwUnit)
    {
        var idevSpecSrc = SpectrumSources.FirstOrDefault(x =>
            x.SpectralType == SpectralMeasurementChannelType.Absorption &&
            x.SpectralRange == SpectralRange.NIR);

        var device = idevSpecSrc?.Module as SpectralModuleBase;

        if (device == null)
        {
            return false;
        }

        if (!device.SupportsWaveTrace)
        {
            return false;
        }

        var hwSpecSrc = hwUnit.SpectrumSources.FirstOrDefault(x =>
            x.SpectralType == SpectralMeasurementChannelType.Absorption &&
            x.SpectralRange == SpectralRange.NIR);

        if (hwSpecSrc == null)
        {
            return false;
        }

        var savedWavelengthOrig = ((SpectralModuleBase)hwSpecSrc.Module).CheckWavelengthOrig;

        // Without a stored original, one is derived from the water peak in the saved internal
        // maximum references, and both the peak and the derived value must pass validation.
        if (savedWavelengthOrig == null)
        {
            if (!WaveTrace.CalcH2oPeakPosFromSavedReferences(idevSpecSrc, hwSpecSrc, ReferenceBufferIndex.MaxRefInt, out savedWavelengthOrig, out var peakWavelength, out var peakIndex))
            {
                return false;
            }

            if (!WaveTrace.IsCheckWavelengthValid(peakWavelength, peakIndex, out _))
            {
                return false;
            }

            if (!WaveTrace.IsOriginalCheckWavelengthOk(savedWavelengthOrig, device.CheckWavelengthToleranceOrig))
            {
                return false;
            }
        }

        if (!CheckCompatibleWavelengths(idevSpecSrc, hwSpecSrc, ReferenceBufferIndex.MaxRefInt))
        {
            return false;
        }

        // Stored before DetectWaveTrace is checked, so the module keeps this value even when
        // WaveTrace ends up switched off.
        device.CheckWavelengthOrig = savedWavelengthOrig;
        
        if (DetectWaveTrace == null)
        {
            // An unset DetectWaveTrace is filled from the module serial recommendation and stays
            // set for later calls.
            var isRecommended = WaveTrace.IsRecommendedForModuleSerial(device.ModuleSerial);

            DetectWaveTrace = isRecommended;
        }

        if (DetectWaveTrace == false)
        {
            return false;
        }
 
        // Forced module wavelength data in any source makes an otherwise usable WaveTrace a hard
        // initialization error.
        if (SpectrumSources.Any(x => NamedByteData.HasData((x.Module as SpectralModuleBase)?.ForcedWavelengthData)))
        {
            throw new NotInitializedException(UniqueID, "WaveTrace not supported for lookup table with module wavelengths"
                .Localize(), Name);
        }

        // After every check passes, the outcome depends only on whether interpolated result
        // wavelengths are in use.
        return UseInterpolatedResultWavelengths;
    }

    #endregion

    #endregion

}
