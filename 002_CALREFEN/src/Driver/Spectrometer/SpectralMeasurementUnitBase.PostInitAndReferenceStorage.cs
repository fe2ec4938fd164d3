/*
 * Checks stored wavelengths and references against the connected modules, finishes a spectral
 * measurement unit's setup once its subcomponents are initialised, and moves references between
 * the unit, its compensation info object and configuration files. PostSubcomponentsInit runs a
 * fixed sequence: it derives the device serial and channel groups, validates the operation
 * behaviour mapping, builds the shared _compensationInfo and only then loads references into it.
 * Most reference methods delegate to _compensationInfo and return false, empty results or nulls
 * while it is null, so they only do real work after that setup step. The file-based load and save
 * methods require an initialised, idle unit and throw otherwise.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CALREFEN.Babel;
using CALREFEN.Collections;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.Data;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Extensions;
using CALREFEN.IO.Extensions;
using CALREFEN.Math;
using CALREFEN.Math.Compensation;
using WaveTrace = CALREFEN.Math.Compensation.WaveTrace;

namespace CALREFEN.Driver.Spectrometer;

/// <summary>
///     Base class for spectral measurement units/instruments.
/// </summary>
public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase, ISpectralMeasurementUnit, ITimeStampSynchronize
{
    /// <summary>
    /// Returns false when the connected module does not match what the hardware stored: a different
    /// wavelength count, any wavelength differing by more than 0.001, or a stored reference
    /// measured on another module serial. For example 500.0004 against 500.0 passes and 500.002
    /// fails. A buffer with no stored reference counts as compatible and returns true.
    /// </summary>
    public static bool CheckCompatibleWavelengths(ISpectrumSource ssCurrent, ISpectrumSource ssHw, ReferenceBufferIndex indexRefBuf)
    {
        var wavelengthsHw = (double[])ssHw.WavelengthArray;
        var wavelengthsCurrent = (double[])ssCurrent.WavelengthArray;
        var currentModuleSerial = ssCurrent.Module.ModuleSerial.TrimLeadingZeros();
        // The hardware wavelength comparison is skipped when the hardware array is null or empty;
        // only the reference checks below then apply.
        if ((wavelengthsHw?.Length ?? 0) > 0)
        {
            if (wavelengthsHw.Length != wavelengthsCurrent.Length)
            {
                Logger.Warning($"Wavelength number of module {currentModuleSerial} ({wavelengthsCurrent.Length}) does not match number stored on hardware ({wavelengthsHw.Length}).");
                return false;
            }

            for (var i = 0; i < wavelengthsCurrent.Length; i++)
            {
                if (System.Math.Abs(wavelengthsHw[i] - wavelengthsCurrent[i]) > 0.001)
                {
                    Logger.Warning($"Wavelengths of module {currentModuleSerial} do not match those for original wave trace stored on hardware.");
                    return false;
                }
            }
        }

        // A null result means no reference exists on the hardware for this buffer index and
        // channel type, and that case is accepted as compatible.
        var specOrigWaveTrace = ssHw.ReferenceData.ExtractReference(indexRefBuf, ssHw.SpectralType);
        if (specOrigWaveTrace == null)
        {
            Logger.Information("References for original wave trace are not available on hardware. Maybe wave trace value was evaluated with another device profile.", false);
            return true;
        }

        var miOrigWaveTrace = specOrigWaveTrace.ExtendedInfo.ListMetaInfoModule.FirstOrDefault();
        var moduleSerialNumberOrigWaveTrace = miOrigWaveTrace?.SerialNumber.TrimLeadingZeros() ?? null;
        // Serials are compared case-insensitively after TrimLeadingZeros on both; a reference
        // without module metadata yields a null serial, which differs from a non-null current
        // serial, so the check fails.
        if (string.Compare(moduleSerialNumberOrigWaveTrace, currentModuleSerial, true) != 0)
        {
            Logger.Warning($"References stored on hardware were measured for module {moduleSerialNumberOrigWaveTrace} (current module is {currentModuleSerial}).");
            return false;
        }

        var wavelengthsReference = (double[])specOrigWaveTrace.WavelengthArray;
        // A stored reference without its own wavelength array skips this second comparison and is
        // accepted.
        if (wavelengthsReference != null)
        {
            if (wavelengthsReference.Length != wavelengthsCurrent.Length)
            {
                Logger.Warning($"Wavelength number of module {currentModuleSerial} ({wavelengthsCurrent.Length}) does not match number of reference stored on hardware ({wavelengthsReference.Length}).");
                return false;
            }

            for (var i = 0; i < wavelengthsCurrent.Length; i++)
            {
                if (System.Math.Abs(wavelengthsReference[i] - wavelengthsCurrent[i]) > 0.001)
                {
                    Logger.Warning($"Wavelengths of module {currentModuleSerial} do not match those for reference stored on hardware.");
                    return false;
                }
            }
        }

        return true;
    }

    /// <inheritdoc />
    public override bool PostSubcomponentsInit()
    {
        // Resets _availableTriggerModes so no value from before this initialisation is kept.
        _availableTriggerModes = null;
        // Joins the distinct source serials, e.g. sources on serials A, A and B give "A_B".
        DeviceSerial = string.Join("_", SpectrumSources.Select(x => x.DeviceSerial).Distinct());
        CheckForModuleDuplicates();
        SeparateSpectrumSourceViaTypes();
        // Enabled only when both transmission and reflection channels are present and the unit is
        // not an IOfrA10.
        SwitchExternalMinAndMaxRefForTransmission = TransmissionChannels.Count > 0 && ReflectionChannels.Count > 0
                                                    && !(this is IOfrA10);
        // Reloading from hardware is best effort: every failure except NotInitializedException is
        // swallowed and setup continues with the configuration already present.
        try
        {
            PossibleReloadOfReferencesAndCertificatesFromHardware();
        }
        catch (NotInitializedException)
        {
            throw;
        }
        catch (Exception)
        {
            /* Intended no handling */
        }

        ReadCertificates();
        // Must run before the compensation info is built, because it sets
        // RequiresInternalMaximumReference, which the constructor below receives.
        CheckOperationBehaviourMapping();
        _compensationInfo = new MeasurementUnitCompensationInfo(SpectrumSources, SwitchExternalMinAndMaxRefForTransmission, RequiresInternalMaximumReference, this);
        DefaultBehaviourMapping.Refresh(this);
        PrepareResultChannels();
        // Needs the _compensationInfo created above; without it LoadReferences returns false and
        // loads nothing.
        LoadReferences();
        if (ApplyWaveTrace)
        {
            // Called only after LoadReferences, so the synchronisation sees the freshly loaded
            // references.
            WaveTrace.SynchronizeCurrentWaveTraceFromReferences(this);
        }

        IgnoresMinimumReferenceForNormalization = _ignoresMinimumReference4Normalization;
        BuildDefaultSpectralMeasurementUnitMeasurementParameter();
        BuildActionGroups();
        PrepareStreamParameter();
        SwivelPrepare();
        AntiSolarization();
        if (IsParkingSupported)
        {
            // ParkDevices runs with IsInitialized forced to true, and the finally block restores
            // the previous value even if parking throws, so setup does not leave the unit marked
            // initialised early.
            var cachedIsInitialized = IsInitialized;
            try
            {
                IsInitialized = true;
                ParkDevices();
            }
            finally
            {
                IsInitialized = cachedIsInitialized;
            }
        }

        return true;
    }

    /// <summary>
    ///     Calls the initialisation event.
    /// </summary>
    private void InvokeInitChangedEvent()
    {
        // Exceptions thrown by any subscriber are logged under the unit's name and not rethrown,
        // so a failing handler cannot abort the caller.
        if (InitializationStateChangedEvent != null)
        {
            try
            {
                InitializationStateChangedEvent(this);
            }
            catch (Exception ex)
            {
                Logger.Error(Name, "Error while executing initializationstatechanged eventhandler: " + ex.GetWellFormatedExceptionTree());
            }
        }
    }

    /// <summary>
    ///     Set visibility for streaming settings contained in the parameters.
    /// </summary>
    private void PrepareStreamParameter()
    {
        // Cycle settings are shown only when streaming is accelerated by the hardware.
        MeasurementParameter["CycleCount"].IsVisible = IsStreamModeAcceleratedByHardware;
        MeasurementParameter["CycleIntervallMs"].IsVisible = IsStreamModeAcceleratedByHardware;
        // True only if every source's module supports delay commands; a source whose Module is
        // null counts as unsupported, and an empty source list gives true.
        var acceleratedMeasurementDelay = SpectrumSources.All(x => x.Module?.SupportsMeasDelayCommands ?? false);
        MeasurementParameter[nameof(MeasurementDelayMs)].IsVisible = IsStreamModeAcceleratedByHardware && acceleratedMeasurementDelay;
    }

    /// <summary>
    /// Certificate standards above 1.5 are treated as scaled by 100 and divided down, e.g. a
    /// minimum standard whose Max is 98 becomes one whose Max is 0.98; standards at or below 1.5
    /// are kept. The minimum standard is tested on its Max, the maximum standard on its Min.
    /// </summary>
    private void CheckCertificatesForValidValueRange()
    {
        if (null != ReflectionMinimumReferenceStandard
            && ReflectionMinimumReferenceStandard.Max > 1.5)
        {
            ReflectionMinimumReferenceStandard /= 100.0;
        }

        if (null != ReflectionMaximumReferenceStandard
            && ReflectionMaximumReferenceStandard.Min > 1.5)
        {
            ReflectionMaximumReferenceStandard /= 100;
        }
    }

    /// <summary>
    ///     Clear all references.
    /// </summary>
    public void ClearReferences()
    {
        // Does nothing while _compensationInfo is null.
        _compensationInfo?.ResetReferences(this);
    }

    /// <summary>
    ///     Load references.
    /// </summary>
    public bool LoadReferences()
    {
        if (_compensationInfo == null)
        {
            return false;
        }

        // Delegates to the overload with a null list; verification settings are pushed afterwards
        // whether or not that load succeeded.
        var ret = LoadReferences((IEnumerable<SpectrumSourceCompensationData>)null);
        UpdateReferenceVerificationParameter(_compensationInfo.ReferenceVerification);

        // Overwrites channel references (average values) with certain measurements (sample or reference)
        for (var index = 0; index < SpectrumSources.Count; ++index)
        {
            var spectrumSource = SpectrumSources[index];
            // Threshold in ADC counts: the percent level times the ADC span, e.g. 10 percent with
            // AdcMin 0 and AdcMax 4000 gives 400.
            var criticalNetto = spectrumSource.ReferenceVerification.CriticalNettoSignalInInterpolRangeLevelPercent * (spectrumSource.AdcMax - spectrumSource.AdcMin) / 100;
            int usedIndexMin;
            int usedIndexMax;
            // A channel type whose ignore flag is set is skipped entirely, so neither its index
            // range nor its average is touched.
            if (spectrumSource.SpectralType == SpectralMeasurementChannelType.Bypass)
            {
                if (_ignoreBypass)
                {
                    continue;
                }

                BypassChannels.DetermineRequiredSrcIndexRange(index, out usedIndexMin, out usedIndexMax, criticalNetto);
            }
            else if (spectrumSource.SpectralType == SpectralMeasurementChannelType.Reflection)
            {
                if (_ignoreR)
                {
                    continue;
                }

                ReflectionChannels.DetermineRequiredSrcIndexRange(index, out usedIndexMin, out usedIndexMax, criticalNetto);
            }
            else if (spectrumSource.SpectralType == SpectralMeasurementChannelType.Transmission)
            {
                if (_ignoreT)
                {
                    continue;
                }

                TransmissionChannels.DetermineRequiredSrcIndexRange(index, out usedIndexMin, out usedIndexMax, criticalNetto);
            }
            else if (spectrumSource.SpectralType == SpectralMeasurementChannelType.Emission)
            {
                if (_ignoreE)
                {
                    continue;
                }

                EmissionChannels.DetermineRequiredSrcIndexRange(index, out usedIndexMin, out usedIndexMax, criticalNetto);
            }
            else
            {
                // An unmatched type gets the empty range 0 to -1 and still has its average updated
                // below.
                usedIndexMin = 0;
                usedIndexMax = -1;
            }

            // Maximum-reference and reference-verification behaviours use the reference average,
            // any other behaviour the sample average; a null stored average leaves Average
            // unchanged.
            if (OperationBehaviour != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour && OperationBehaviour != SpectralOperationBehavior.ReferenceVerification)
            {
                if (spectrumSource.SampleMeasurementAverage != null)
                {
                    spectrumSource.Average = spectrumSource.SampleMeasurementAverage.GetValueOrDefault();
                }
            }
            else
            {
                if (spectrumSource.ReferenceMeasurementAverage != null)
                {
                    spectrumSource.Average = spectrumSource.ReferenceMeasurementAverage.GetValueOrDefault();
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Copies the unit's verification settings into the given object and hands that single instance
    /// to all four channel groups, so later changes to it are seen by each group; a null argument
    /// leaves everything untouched.
    /// </summary>
    private void UpdateReferenceVerificationParameter(ReferenceMeasurementSettings veri)
    {
        if (null == veri)
        {
            return;
        }

        veri.VerifyIntegrationTime = VerifyIntegrationTime;
        veri.CriticalIntegrationTime = CriticalIntegrationTime;

        veri.VerifyDarkLevel = VerifyDarkLevel;
        veri.CriticalDarkLevelPercent = CriticalDarkLevelPercent;

        veri.VerifySignalLevel = VerifySignalLevel;
        veri.WarningMinSignalLevelPercent = WarningMinSignalLevelPercent;
        veri.WarningMaxSignalLevelPercent = WarningMaxSignalLevelPercent;
        veri.ErrorMinSignalLevelPercent = ErrorMinSignalLevelPercent;
        veri.ErrorMaxSignalLevelPercent = ErrorMaxSignalLevelPercent;

        veri.VerifyNettoSignalLevel = VerifyNettoSignalLevel;
        veri.CriticalNettoSignalAtMaxLevelPercent = CriticalNettoSignalAtMaxLevelPercent;
        veri.CriticalNettoSignalInInterpolRangeLevelPercent = CriticalNettoSignalInInterpolRangeLevelPercent;

        veri.VerifyBlackLevel = VerifyBlackLevel;
        veri.CriticalBlackLevelPercent = CriticalBlackLevelPercent;

        // An override value, when set, wins over the default refresh time.
        veri.MaxRefreshTimeInSecondsForInternalReference = MaxRefreshTimeInSecondsForInternalReferenceOverride ?? MaxRefreshTimeInSecondsForInternalReference;
        veri.MaxRefreshTimeInSecondsForExternalReference = MaxRefreshTimeInSecondsForExternalReferenceOverride ?? MaxRefreshTimeInSecondsForExternalReference;

        veri.DefermentPeriodForInternalReference = DefermentPeriodForInternalReference;
        veri.DefermentPeriodForExternalReference = DefermentPeriodForExternalReference;

        veri.VerifyDeltaTemperature = VerifyDeltaTemperature;
        veri.DeltaTemperatureInGrad = DeltaTemperatureInGrad;

        // ExtendedLampSwitchDuration fails for inst including bypass module (OFR-A10)
        veri.VerifyExtendedLampSwitchTime = (BypassChannels.Count == 0) && VerifyExtendedLampSwitchTime;

        veri.SwitchExternalMinAndMaxRefForTransmission = SwitchExternalMinAndMaxRefForTransmission;

        veri.VerifyDistanceRange = VerifyDistanceRange;
        // Min and Max are ordered so a swapped pair still forms a valid range, e.g. 50 and 20
        // become 20 to 50.
        veri.AllowedMinDistanceMm = System.Math.Min(AllowedMinDistanceMm, AllowedMaxDistanceMm);
        veri.AllowedMaxDistanceMm = System.Math.Max(AllowedMinDistanceMm, AllowedMaxDistanceMm);

        BypassChannels.ReferenceVerification = veri;
        ReflectionChannels.ReferenceVerification = veri;
        TransmissionChannels.ReferenceVerification = veri;
        EmissionChannels.ReferenceVerification = veri;
    }

    /// <summary>
    ///     Load references.
    /// </summary>
    /// <param name="compensationData">
    ///     Compensation data (references etc).
    /// </param>
    public bool LoadReferences(IEnumerable<SpectrumSourceCompensationData> compensationData)
    {
        if (_compensationInfo == null)
        {
            return false;
        }

        // NonMatchingReferenceDuringLastLoad is copied even when the load fails, while measurement
        // parameters are synchronised with the sources only after a successful load; the second
        // argument is the negation of DetermineIntegrationTimeOnExternalReference.
        var ret = _compensationInfo.LoadReferences(compensationData, this);
        NonMatchingReferenceDuringLastLoad = _compensationInfo.NonMatchingReferenceDuringLastLoad;
        if (ret)
        {
            _compensationInfo.SynchronizeMeasParaWithSpectrumSources(SampleMeasurementUseManualIntegrationTime, !DetermineIntegrationTimeOnExternalReference);
        }

        return ret;
    }

    /// <summary>
    ///     Load references from configurator profile. Name must be set.
    /// </summary>
    /// <param name="configurationFile">
    ///     Configuration (device) file path/name, must not be null.
    /// </param>
    public void LoadReferences(string configurationFile)
    {
        // Refuses to run before initialisation or while a background measurement or read is
        // active, since source reference data are replaced below.
        if (!IsInitialized)
        {
            throw new NotInitializedException();
        }

        if (IsBwBusy())
        {
            throw new DataServiceException(UniqueID, "Measurement in progress (LoadReferences: Background worker is busy)".Localize(), Name);
        }

        if (IsReading)
        {
            throw new DataServiceException(UniqueID, "Measurement in progress (LoadReferences: IsReading returned true)".Localize(), Name);
        }

        if (!CalrefenFile.Exists(configurationFile))
        {
            throw new FileNotFoundException(configurationFile);
        }

        var loadedConfiguration = ComposableConfigurationStoreExtensions.Load(configurationFile);
        if (loadedConfiguration == null)
        {
            throw new ComposableBuilderException($"'{configurationFile}' is not a reference file");
        }

        loadedConfiguration = loadedConfiguration.CreateNewGuids();
        IComposableBuilder builder = new ComposableBuilder(loadedConfiguration);

        // An Equipment or Device root is built as a whole tree and its measurement unit children
        // are collected; any other root has each measurement unit configuration built separately
        // by its UniqueID.
        var composableList = loadedConfiguration.GetRootConfiguration().ComposableKind switch
        {
            ComposableKind.Equipment or ComposableKind.Device => builder.Build()
                                                                        .GetAllChildComponents()
                                                                        .Where(x => x.ComposableKind == ComposableKind.MeasurementUnit)
                                                                        .ToList(),
            _ => loadedConfiguration
                 .ComposableConfigurations.Where(x => x.ComposableKind == ComposableKind.MeasurementUnit)
                 .Select(x => builder.Build(x.UniqueID))
                 .ToList()
        };

        var msrList = composableList == null ? new List<ISpectralMeasurementUnit>() : composableList.OfType<ISpectralMeasurementUnit>().ToList();
        // The configuration must yield exactly one spectral measurement unit; zero or several are
        // both rejected as not a reference file.
        if (msrList.Count != 1)
        {
            throw new ComposableBuilderException($"'{configurationFile}' is not a reference file");
        }

        var msrData = msrList[0];

        // Distinct keeps enum members that share a numeric value from being visited twice.
        foreach (SpectralMeasurementChannelType cha in Enum.GetValues(typeof(SpectralMeasurementChannelType)).Cast<SpectralMeasurementChannelType>().Distinct())
        {
            if (cha == SpectralMeasurementChannelType.Unspecified)
            {
                continue;
            }

            // niu comes from this unit and cou from the loaded one; types neither supports are
            // skipped, and the loaded unit must support at least as many as this one or an
            // exception is thrown.
            var niu = SupportResultValuesFor(cha);
            var cou = msrData.SupportResultValuesFor(cha);
            if (niu == 0 && cou == 0)
            {
                continue;
            }

            if (niu > cou)
            {
                throw new ComposableException(UniqueID, $"Not enough references for module(s) of type {cha}", Name);
            }

            foreach (SpectralRange rng in Enum.GetValues(typeof(SpectralRange)).Cast<SpectralRange>().Distinct())
            {
                if (rng == SpectralRange.UNKNOWN)
                {
                    continue;
                }

                // With a single value for the type the lookup uses UNKNOWN; with several, each
                // range is looked up in turn, and the loaded unit's source is matched on the same
                // range when it too has several. For niu of 1 the loop stops after the first
                // source found.
                var niuSpectrumSource = GetSpectrumSource(cha, niu > 1 ? rng : SpectralRange.UNKNOWN, false);
                if (niuSpectrumSource == null)
                {
                    continue;
                }

                var couSpectrumSource = msrData.GetSpectrumSource(cha, cou > 1 ? niuSpectrumSource.SpectralRange : SpectralRange.UNKNOWN, false);
                if (couSpectrumSource == null)
                {
                    throw new ComposableBuilderException(string.Format("Spectrum source of type '{0} {1}' not found in '{2}'".Localize(), niuSpectrumSource.SpectralRange, cha, ((IComposable)msrData).ComposableType));
                }

                // References are loaded through a temporary compensation object for this unit's
                // source and, when they load, written back into that source's ReferenceData; a set
                // that does not load stops the method with an exception.
                var compensation = new SpectrumSourceCompensation(niuSpectrumSource, null, msrData.IsTripleBeam(), this);
                if (!compensation.LoadReferences(couSpectrumSource.ReferenceData))
                {
                    throw new ComposableException(UniqueID, $"References for module(s) of type {cha} does not match", Name);
                }

                niuSpectrumSource.ReferenceData = compensation.SaveReferences();
                if (niu == 1)
                {
                    break;
                }
            }
        }

        // Runs the parameterless load so averages and verification settings are refreshed after
        // the sources' ReferenceData changed.
        LoadReferences();
    }

    /// <summary>
    ///     Given references as Spectra
    /// </summary>
    public Spectrum[,] GetReferencesAsSpectra()
    {
        // With no compensation info an empty 0 by 0 array is returned rather than null.
        return _compensationInfo == null ? new Spectrum[0, 0] : _compensationInfo.GetReferencesAsSpectra();
    }

    /// <summary>
    ///     Returns input data for device as compensation data.
    /// </summary>
    public IEnumerable<SpectrumSourceCompensationData> GetReferences()
    {
        return _compensationInfo == null ? new List<SpectrumSourceCompensationData>() : _compensationInfo.GetReferences();
    }

    /// <summary>
    ///     Saves current references.
    /// </summary>
    public bool SaveReferences()
    {
        // The wave trace is synchronised even when there is no compensation info, in which case
        // false is returned.
        WaveTrace.SynchronizeCurrentWaveTraceFromReferences(this, true);
        return _compensationInfo != null && _compensationInfo.SaveReferences();
    }

    /// <summary>
    ///     Saves spectral data as an asp (aspect) file. The reference spectrum contain
    ///     the latest normalization depending of the OPERATION BEHAVIOR.
    /// </summary>
    public bool SaveReferenceAsMergedAspectFile(SpectralOperationBehavior opBeh, string path, List<SpectrumSourceCompensationData> data)
    {
        // opBeh selects which element of each item's sequence is written: dark uses index 0,
        // maximum reference 1 and reference verification 3; any other behaviour returns false.
        int usedSpectrumSet;
        switch (opBeh)
        {
            case SpectralOperationBehavior.DarkMeasurementBehaviour:
            {
                usedSpectrumSet = 0;
                break;
            }
            case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
            {
                usedSpectrumSet = 1;
                break;
            }
            case SpectralOperationBehavior.ReferenceVerification:
            {
                usedSpectrumSet = 3;
                break;
            }
            default:
            {
                return false;
            }
        }

        // data is matched to SpectrumSources by position, so both must have the same count.
        if (data.Count != SpectrumSources.Count)
        {
            return false;
        }

        var data2 = new Spectrum[data.Count];
        var aspectTimestamp = DateTime.MinValue;
        for (var i = 0; i < data.Count; ++i)
        {
            var cur = data[i].ToArray()[usedSpectrumSet];
            var compInfo = SpectrumSources[i].Module.CompensationInfo;
            // The written timestamp is the latest of the selected spectra; DateTime.MinValue
            // remains only if none is later.
            if (cur.TimeStamp > aspectTimestamp)
            {
                aspectTimestamp = cur.TimeStamp;
            }

            // Each spectrum's Data becomes a single array of revision-pixel compensated values
            // computed from its module's original wavelengths and revision pixels.
            var revPix = RevisionPixelCompensation.Calculate(cur, compInfo.OrigWavelengths, compInfo.RevisionPixels);
            cur.Data = new[] { (double[])revPix };
            data2[i] = cur;
        }

        var wt = ApplyWaveTrace;

        // Each channel group merges the spectra; only non-empty results become columns, in the
        // order reflection, transmission, bypass, and false is returned when none produces data.
        double[] ret1 = ReflectionChannels.MergeValuesOnly(data2, wt, out var r, out var b);
        double[] ret2 = TransmissionChannels.MergeValuesOnly(data2, wt, out b, out r);
        double[] ret3 = BypassChannels.MergeValuesOnly(data2, wt, out r, out b);
        double[] ret4 = WavelengthArray;
        var data3 = new List<double[]>();
        if (ret1 is { Length: > 0 })
        {
            data3.Add(ret1);
        }

        if (ret2 is { Length: > 0 })
        {
            data3.Add(ret2);
        }

        if (ret3 is { Length: > 0 })
        {
            data3.Add(ret3);
        }

        if (data3.Count == 0)
        {
            return false;
        }

        // All spectra must be a spectrum of a single module
        if (!data2.All(x => x.ExtendedInfo.ListMetaInfoModule.Count == 1))
        {
            return false;
        }

        // Module metadata values are joined with "/", e.g. integration times 12.5 and 3 become
        // "12.50/3.00" in invariant culture.
        var modules = data2.Select(x => x.ExtendedInfo.ListMetaInfoModule[0]);
        var allModuleNumbersStr = string.Join("/", modules.Select(x => x.SerialNumber));
        var allIntTimesStr = string.Join("/", modules.Select(x => x.IntegTimeMs.ToString("F2", CultureInfo.InvariantCulture)));
        var allAveragesStr = string.Join("/", modules.Select(x => x.Average.ToString()));
        var allFlashNumbersStr = string.Join("/", modules.Select(x => x.FlashNumber.ToString()));

        // Origin uses the entry assembly's product name and file version, falling back to the
        // assembly containing SpectrumSourceCompensation when there is no entry assembly.
        var assemblyName = (Assembly.GetEntryAssembly() ?? Assembly.GetAssembly(typeof(SpectrumSourceCompensation))).Location;
        var fileVersionInfo = FileVersionInfo.GetVersionInfo(assemblyName);
        var amd = new AspectMetaData
        {
            Origin = fileVersionInfo.ProductName + " " + fileVersionInfo.FileVersion,
            ModuleNumberAll = allModuleNumbersStr,
            IntTimeAll = allIntTimesStr,
            FlashNumberAll = allFlashNumbersStr,
            AverageAll = allAveragesStr,
            TimeStamp = aspectTimestamp,
            XType = "nm",
            Normalization = SpectrumType.Energy
        };
        // The merged columns are written against WavelengthArray as x values in nm, with energy
        // normalization.
        var outfile = new AspectParser(path, amd);
        outfile.AspectWrite(ret4, data3.ToArray());
        return true;
    }

    /// <summary>
    ///     Measurement and expiration time of reference.
    /// </summary>
    /// <param name="opBeh">
    ///     Mode/channel to operate on (sample or reference or reference validation).
    /// </param>
    /// <param name="measurementTime">
    ///     Time of reference storage.
    /// </param>
    /// <param name="expirationTime">
    ///     Time at which reference expires.
    /// </param>
    public void GetTimes(SpectralOperationBehavior opBeh, out DateTime? measurementTime, out DateTime? expirationTime)
    {
        // Without compensation info both times are null.
        if (_compensationInfo == null)
        {
            measurementTime = null;
            expirationTime = null;
            return;
        }

        _compensationInfo.GetTimes(opBeh, out measurementTime, out expirationTime);
    }

    /// <summary>
    ///     Resets module compensation factors for transmittance and reflectance. WavelengthTrace is also deleted.
    /// </summary>
    public virtual void ResetCompensationConfiguration()
    {
        // Clears every certificate and correction set, both the working value and the OnDevice
        // one, then removes wave trace data from the sources; ClearReferences followed by
        // SaveReferences makes the emptied references the saved state.
        MinimumCertificateData = null;
        MinimumCertificateDataOnDevice = null;
        MaximumCertificateData = null;
        MaximumCertificateDataOnDevice = null;
        RfbCertificateData = null;
        RfbCertificateDataOnDevice = null;
        AdditionalCorrectionDataT = null;
        AdditionalCorrectionDataTOnDevice = null;
        AdditionalCorrectionDataR = null;
        AdditionalCorrectionDataROnDevice = null;
        WaveTrace.RemoveHardwareSpecificData(SpectrumSources);
        ClearReferences();
        SaveReferences();
    }

    /// <inheritdoc />
    public override void RemoveHardwareSpecificData()
    {
        // Replaces per-device values with empty arrays and an empty history rather than null, then
        // resets the compensation configuration.
        DeviceSerial = string.Empty;
        _SampleMeasurementAveragesFallback = new uint[0];
        _sampleMeasurementModuleIntegrationTimesMsFallback = new double[0];
        _referenceMeasurementAveragesFallback = new uint[0];
        _referenceMeasurementModuleIntegrationTimesMsFallback = new double[0];
        _sampleMeasurementHistory = new Deque<SpectralChannelData[]>();
        ResetCompensationConfiguration();
    }

    /// <summary>
    ///     Save references into configurator profile. Name must be set.
    /// </summary>
    /// <param name="configurationFile">
    ///     Configuration (device) file path/name, must not be null.
    /// </param>
    public void SaveReferences(string configurationFile)
    {
        // Same guards as loading: initialised, no busy background worker and no read in progress.
        if (!IsInitialized)
        {
            throw new NotInitializedException();
        }

        if (IsBwBusy())
        {
            throw new DataServiceException(UniqueID, "Measurement in progress (SaveReferences: Background worker is busy)".Localize(), Name);
        }

        if (IsReading)
        {
            throw new DataServiceException(UniqueID, "Measurement in progress (SaveReferences: IsReading returned true)".Localize(), Name);
        }

        // Current references are saved before the store is created, so the written configuration
        // reflects them.
        SaveReferences();

        // The unit is linked into a temporary Equipment only to build a store; the finally block
        // removes the link even when store creation or saving fails.
        IEquipment equipment = new Equipment();
        try
        {
            ((IComposable)equipment).AddLink(this, false);
            var store = equipment.CreateStore();
            if (store == null)
            {
                throw new ComposableException($"Error creating store for '{configurationFile}'");
            }

            store.Save(configurationFile);
        }
        finally
        {
            ((IComposable)equipment).RemoveLink(this);
        }
    }

    /// <summary>
    ///     Save references and put them into the LIFO cache.
    /// </summary>
    /// <returns>
    ///     True if data were loaded successfully.
    /// </returns>
    public bool PushReferences()
    {
        // Each push creates a new PushPopReferenceData, discarding any earlier one held in
        // _references.
        _references = new PushPopReferenceData(this);
        return _references.Push();
    }

    /// <summary>
    ///     Pops references from the LIFO cache.
    /// </summary>
    /// <returns>
    ///     True if data were successfully popped.
    /// </returns>
    public bool PopReferences()
    {
        // Returns false when nothing was pushed or after ResetPushedReferences.
        return _references?.Pop() ?? false;
    }

    /// <summary>
    ///     Deletes references in the LIFO cache.
    /// </summary>
    public void ResetPushedReferences()
    {
        // Later PopReferences calls return false until the next push.
        _references = null;
    }

    /// <summary>
    ///     Check whether operation behaviours matches with existing spectrum sources.
    /// </summary>
    public void CheckOperationBehaviourMapping()
    {
        // With no sources nothing is checked and RequiresInternalMaximumReference is left
        // unchanged.
        if ((SpectrumSources?.Count ?? 0) == 0)
        {
            return;
        }

        CheckSpectrumSourceTypes();
        // Provisional value; the first bypass source overwrites it below, and with no bypass
        // source it stays false.
        RequiresInternalMaximumReference = SpectrumSources.Any(x => x.SpectralType == SpectralMeasurementChannelType.Bypass);
        var firstBypass = true;
        foreach (var ss in SpectrumSources)
        {
            ss.OperationBehaviourMapping.SpectrumSourceSettings.AddMissingBehaviours();
            if (ss.SpectralType != SpectralMeasurementChannelType.Bypass)
            {
                // Every non-bypass source must measure in sample mode, otherwise an exception is
                // thrown.
                if (ss.OperationBehaviourMapping.SpectrumSourceSettings.DontMeasure(SpectralOperationBehavior.SampleMeasurementBehaviour))
                {
                    // NOTE Not intended. Issue in that case is that the update rate is not determined because of measuring time set to zero.
                    throw new DataServiceException(UniqueID,
                                                   "Inconsistent operation behavior setting of spectrum sources for parameter 'dont measure' (sample measurement)",
                                                   ((IComposable)ss).Name);
                }
            }
            else
            {
                // True when the bypass source is not set to skip the internal maximum reference.
                var ignoreBypassChannel = !ss.OperationBehaviourMapping.SpectrumSourceSettings.DontMeasure(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);

                var ignoreComplianceForBypass = false;
                // Only the maximum reference, reference verification and sample behaviours are
                // examined; Distinct avoids visiting aliased enum values twice.
                foreach (SpectralOperationBehavior behaviour in Enum.GetValues(typeof(SpectralOperationBehavior)).Cast<SpectralOperationBehavior>().Distinct())
                {
                    if (behaviour != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour && behaviour != SpectralOperationBehavior.ReferenceVerification
                                                                                    && behaviour != SpectralOperationBehavior.SampleMeasurementBehaviour)
                    {
                        continue;
                    }

                    if (ss.OperationBehaviourMapping.SpectrumSourceSettings.DontMeasure(behaviour))
                    {
                        // A bypass that skips the internal maximum reference may not skip any of
                        // these three, except reference verification when no reflection source
                        // exists; a bypass that measures it may skip them.
                        if (!ignoreBypassChannel)
                        {
                            if (behaviour == SpectralOperationBehavior.ReferenceVerification && !SpectrumSources.Any(x => x.SpectralType == SpectralMeasurementChannelType.Reflection))
                            {
                                continue;
                            }

                            throw new DataServiceException(((IComposable)ss).UniqueID, $"Inconsistent operation behavior settings for parameter 'dont measure' ({behaviour})", ((IComposable)ss).Name);
                        }
                        else
                        {
                            ignoreComplianceForBypass = true;
                        }
                    }
                }

                // The flag stays true only if the bypass measures the internal maximum reference
                // and skips at least one of the three behaviours, e.g. measuring internal maximum
                // but not sample gives true, while measuring everything gives false.
                if (!ignoreComplianceForBypass)
                {
                    ignoreBypassChannel = false;
                }

                // All bypass sources must reach the same result: the first sets
                // RequiresInternalMaximumReference and any later one that differs throws.
                if (firstBypass)
                {
                    firstBypass = false;
                    RequiresInternalMaximumReference = ignoreBypassChannel;
                }
                else if (RequiresInternalMaximumReference != ignoreBypassChannel)
                {
                    throw new DataServiceException(UniqueID, "Inconsistent operation behavior settings of spectrum sources for parameter 'dont measure' (internal maximum reference)", ((IComposable)ss).Name);
                }
            }
        }
    }
}
