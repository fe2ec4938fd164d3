/*
 * Finds automatic integration times for spectrometer sources and also handles parking,
 * configuration-property visibility and lamp-switching checks for the unit.
 * DetermineIntegrationTime takes the connection-reset, reading and behaviour-map locks and
 * snapshots the unit and per-source settings. It then switches to raw single readings with an
 * average of 1, keeps only sources of the requested spectral type measuring, and runs
 * AutoIntegInternal. That loop reads, finds each source's peak, lets an AutoIntegHelper adjust the
 * time and applies parameters until every source ends or the timeout passes. Afterwards the
 * snapshot is restored, except that the found times replace the saved reference or sample times.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Handler;
using CALREFEN.Extensions;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Extensions;
using CALREFEN.Driver.Core;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Data.Terahertz;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables.Monitoring;
using CALREFEN.Common.Resources;

namespace CALREFEN.Driver.Spectrometer
{
	/// <summary>
	/// Implements a measurement unit for electromagnetic spectrometers.
	/// </summary>
    public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase, ISpectralMeasurementUnit, ITimeStampSynchronize, IBasicExternalReferenceMeasurementSettings, IExternalReferenceVerificationSettings, IReferenceMeasurementSettings, IInternalReferenceMeasurementSettings, IInternalReferenceVerificationSettings, ISpectralExternalReferenceMeasurementSettings, IReferenceMeasurementVerificationSettings, IInterpolationSettings, IInternalReferenceMeasurementRefreshTemperatures, IRemoveHardwareSpecificData
    {          
        #region ISpectralMeasurementUnit Members

        /// <summary>
        /// Finds integration times for every source of the given spectral type by repeated single
        /// readings, then restores the previous configuration. The times it found are kept as the
        /// new reference times, and also as the sample times in sample mode or on the internal
        /// maximum reference. Returns the code from AutoIntegInternal, where 1 means every source
        /// finished and -5 means timeout.
        /// </summary>
        public int DetermineIntegrationTime(SpectralMeasurementChannelType spectralType, double fOptimalePercent, double fTolerancePercent, double fVielfaches, long timeoutInSeconds, out bool isModified, bool reapplyOldPara, bool isSampleMeasurement = false)
        {
            // BlockWhileConnectionReset reports whether it took _connectionResetLockObject; the
            // outer finally exits that monitor only in that case, so the lock is released even
            // when the search throws.
            bool connectionResetLockWasTaken = BlockWhileConnectionReset();
            try
            {
                int result = 0;
                // Both locks stay held for the whole search and restore, so no other reading or
                // behaviour-map change can run while the unit is temporarily reconfigured.
                lock (ExecuteReadingInternalLockObject)
                {
                    lock (_opBehMapLock)
                    {
                        Stopwatch sw = Stopwatch.StartNew();
                        EnsureIsInitialized();
                        // The check comes before any setting is changed, so an unsupported type
                        // throws with nothing to restore.
                        if (SupportResultValuesFor(spectralType) <= 0)
                            throw new DataServiceException(UniqueID, string.Format("{0} not supported for automatic setting of integration time(s)", spectralType), Name);

                        // These unit-level values are captured before they are overwritten below,
                        // and the finally block writes each of them back.
                        bool requiresInternalMaximumReference = RequiresInternalMaximumReference;
                        SpectralOperationBehavior oldOperationBehaviour = OperationBehaviour;
                        ModuleCompensationFlags oldRequestedCompensations = RequestedCompensations;
                        ModuleCompensationFlags oldRequestedCompensationsForReferences = RequestedCompensationsForReferences;
                        ModuleResultFlags oldResultMode = ResultMode;
                        ModuleResultFlags oldResultModeForReferences = ResultModeForReferences;

                        //Available average der SpectrumSources zwischenspeichern und später zurückschreiben
                        bool[] isDontMeasure = new bool[SpectrumSources.Count];
                        // Each per-source array is indexed in the same order as SpectrumSources,
                        // and the restore loops rely on that order.
                        uint[] oldAverages = new uint[SpectrumSources.Count];
                        uint[] oldReferenceAverages = new uint[SpectrumSources.Count];
                        uint[] oldSampleAverages = new uint[SpectrumSources.Count];
                        double[] oldIntegrationTimes = new double[SpectrumSources.Count];
                        double[] oldReferenceIntegrationTimes = new double[SpectrumSources.Count];
                        double[] oldSampleIntegrationTimes = new double[SpectrumSources.Count];
                        bool[] isRelevant = new bool[SpectrumSources.Count];
                        MeasuringBeamState oldDefaultMeasuringBeamState = DefaultMeasuringBeamState;
                        ReadMode oldReadMode = ReadMode;
                        // The references captured here are reloaded with LoadReferences after the
                        // search, whatever the search did in between.
                        IEnumerable<SpectrumSourceCompensationData> oldReferences = GetReferences();

                        //im Rahmen der integrationzeitbestimmung wird immer mit Single gearbeitet
                        ReadMode = CALREFEN.Composables.ReadMode.Single;

                        // Sample mode always searches under SampleMeasurementBehaviour. Otherwise
                        // DetermineOperationBehavior picks the behaviour from the type and from
                        // RequiresInternalMaximumReference, which is read before it is forced to
                        // false.
                        SpectralOperationBehavior seekOperationBehaviour = isSampleMeasurement ? SpectralOperationBehavior.SampleMeasurementBehaviour : DetermineOperationBehavior(spectralType, requiresInternalMaximumReference);

                        for (int i = 0; i < SpectrumSources.Count; i++)
                        {
                            ISpectrumSource ss = SpectrumSources[i];
                            oldAverages[i] = ss.Average;
                            oldReferenceAverages[i] = ss.ReferenceMeasurementAverage.Value;
                            oldSampleAverages[i] = ss.SampleMeasurementAverage.Value;
                            oldIntegrationTimes[i] = ss.IntegrationTimeMs;
                            oldReferenceIntegrationTimes[i] = ss.ReferenceMeasurementModuleIntegrationTimeMs.Value;
                            oldSampleIntegrationTimes[i] = ss.SampleMeasurementModuleIntegrationTimeMs.Value;
                            // The original DontMeasure flag for the seek behaviour is saved so
                            // that the exclusion below, and any flags AutoIntegInternal sets, can
                            // be undone in the finally block.
                            isDontMeasure[i] = ss.OperationBehaviourMapping.SpectrumSourceSettings.DontMeasure(seekOperationBehaviour);
                        }

                        try
                        {
                            // The search works on raw, uncompensated single readings with an
                            // average of 1. Peak values then come straight from the detector and
                            // each iteration stays short.
                            RequiresInternalMaximumReference = false;
                            RequestedCompensations = ModuleCompensationFlags.None;
                            RequestedCompensationsForReferences = ModuleCompensationFlags.None;
                            ResultMode = ModuleResultFlags.Raw;
                            ResultModeForReferences = ModuleResultFlags.Raw;
                            bool isTransmission = false;
                            for (int i = 0; i < SpectrumSources.Count; i++)
                            {
                                ISpectrumSource ss = SpectrumSources[i];
                                ss.Average = 1;
                                // Sources of other spectral types are switched off for the seek
                                // behaviour. isRelevant marks the sources whose found times are
                                // kept afterwards.
                                ss.OperationBehaviourMapping.SpectrumSourceSettings.DontMeasure(seekOperationBehaviour, ss.SpectralType != spectralType);
                                isRelevant[i] = ss.SpectralType == spectralType;
                                // If any relevant source has flash lamps, the step passed to
                                // AutoIntegInternal becomes 1.0 instead of fVielfaches. For
                                // example, fVielfaches 5 with a flash-lamp source searches with a
                                // step of 1.0.
                                if (isRelevant[i] && ss.FlashLamps.Count > 0)
                                    isTransmission = true;
                            }
                            DefaultMeasuringBeamState = MeasuringBeamState.Open;
                            OperationBehaviour = seekOperationBehaviour;
                            // The changed configuration has to be applied before the first reading
                            // inside AutoIntegInternal.
                            ApplyParameter();
                            result = AutoIntegInternal(fOptimalePercent, fTolerancePercent, isTransmission ? 1.0 : fVielfaches, timeoutInSeconds, out isModified);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                        finally
                        {
                            //alte, vorher gültige Konfiguration wiederherstellen
                            try
                            {
                                DefaultMeasuringBeamState = oldDefaultMeasuringBeamState;
                                
                                ReadMode = oldReadMode;
                                // A mismatch is only logged; the restore continues and sets
                                // oldOperationBehaviour regardless.
                                if (seekOperationBehaviour != OperationBehaviour)
                                    Logger.Warning(string.Format("OperationBehaviour was changed parallel to DetermineIntegrationTime (expected: {0}, current: {1}", seekOperationBehaviour, OperationBehaviour));

                                for (int i = 0; i < SpectrumSources.Count; i++) //Ursprüngliche Availables wiederherstellen
                                {
                                    ISpectrumSource ss = SpectrumSources[i];
                                    // Resetting the saved flag also clears the DontMeasure flags
                                    // that AutoIntegInternal set on finished sources.
                                    ss.OperationBehaviourMapping.SpectrumSourceSettings.DontMeasure(seekOperationBehaviour, isDontMeasure[i]);
                                    if (isRelevant[i])
                                    {
                                        // For relevant sources, the found time overwrites the
                                        // saved values. The restore loop below then writes the new
                                        // time back instead of the original one.
                                        oldIntegrationTimes[i] = ss.IntegrationTimeMs;
                                        if (isSampleMeasurement)
                                            oldSampleIntegrationTimes[i] = ss.IntegrationTimeMs;
                                        else
                                        {
                                            // Outside sample mode, the found time becomes the new
                                            // reference integration time.
                                            oldReferenceIntegrationTimes[i] = ss.IntegrationTimeMs;
                                            // An internal maximum reference search (the bypass)
                                            // also uses the new time as the sample time, so
                                            // reference and sample readings share one exposure.
                                            if (seekOperationBehaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
                                                oldSampleIntegrationTimes[i] = ss.IntegrationTimeMs;
                                        }
                                    }
                                }
                                // These assignments sit in their own try block. A failure is only
                                // logged, so LoadReferences and the per-source restore still run.
                                OperationBehaviour = oldOperationBehaviour;
                                RequestedCompensations = oldRequestedCompensations;
                                RequestedCompensationsForReferences = oldRequestedCompensationsForReferences;
                                ResultMode = oldResultMode;
                                ResultModeForReferences = oldResultModeForReferences;
                                RequiresInternalMaximumReference = requiresInternalMaximumReference;
                            }
                            catch (Exception ex)
                            {
                                Logger.Warning("Error restoring measurement parameters: " + ex.Message);
                            }
                            // The reload runs outside the inner try, so an exception here leaves
                            // the finally block.
                            LoadReferences(oldReferences);
                            
                            for (int i = 0; i < SpectrumSources.Count; i++) //Ursprüngliche Availables wiederherstellen
                            {
                                ISpectrumSource ss = SpectrumSources[i];
                                ss.Average = oldAverages[i];
                                ss.ReferenceMeasurementAverage = oldReferenceAverages[i];
                                ss.SampleMeasurementAverage = oldSampleAverages[i];
                                ss.ReferenceMeasurementModuleIntegrationTimeMs = oldReferenceIntegrationTimes[i];
                                ss.SampleMeasurementModuleIntegrationTimeMs = oldSampleIntegrationTimes[i];
                                // The active time follows the mode. In sample mode a relevant
                                // source ends with its found sample time; otherwise it ends with
                                // its reference time. Irrelevant sources get their original values
                                // back.
                                ss.IntegrationTimeMs = isSampleMeasurement? oldSampleIntegrationTimes[i]: oldReferenceIntegrationTimes[i];
                            }
                            Logger.Information(Name, String.Format("Determined integration times in {0}ms", sw.ElapsedMilliseconds));
                            // Without reapplyOldPara, the restored values are only set on the
                            // objects and are not pushed to the hardware here.
                            if (reapplyOldPara)
                            {
                                ApplyParameter();
                            }
                        }
                    }
                }

                // result is the code from AutoIntegInternal; isModified was set there as well.
                return result;
            }
            finally
            {
                if (connectionResetLockWasTaken)
                    Monitor.Exit(_connectionResetLockObject);
            }
        }

        /// <summary>
        /// Returns -5 on timeout, 1 when every source ended with code 1, and otherwise the first
        /// non-1 code in source order. isModified is set in every case.
        /// </summary>
        private int AutoIntegInternal(double fOptimalePercent, double fTolerancePercent, double fVielfaches, long timeoutInSeconds, out bool isModified)
        {
            isModified = false;
            // Seconds are converted to milliseconds. The limit is checked only after a whole
            // reading round, so the total run can exceed it by up to one round.
            long timeout = timeoutInSeconds * 1000;
            ActionPosition position = new ActionPosition();
            int[] checkResults = new int[SpectrumSources.Count];
            double[] integrationTimes = new double[SpectrumSources.Count];
            AutoIntegHelper[] autoIntegHelper = new AutoIntegHelper[SpectrumSources.Count];
            // -1 is passed to Init when integration-time verification is off; otherwise the
            // critical time is passed.
            double verifiedExternalIntegrationTimeMs = ReferenceVerification.VerifyIntegrationTime ? ReferenceVerification.CriticalIntegrationTime : -1;
            //Init
            for (int i = 0; i < SpectrumSources.Count; i++)
            {
                ISpectrumSource ss = SpectrumSources[i];
                // The starting times are stored before Init can change them, so isModified also
                // reports a change made by Init itself.
                integrationTimes[i] = ss.IntegrationTimeMs;
                // A source already off for the current behaviour starts with code 1 and gets no
                // helper. Its helper entry stays null and is never read, because helpers are used
                // only while the code is 0.
                checkResults[i] = ss.OperationBehaviourMapping.SpectrumSourceSettings.DontMeasure(OperationBehaviour) == true ? 1 : 0;
                if (checkResults[i] == 0)
                {
                    double it = ss.IntegrationTimeMs;
                    autoIntegHelper[i] = new AutoIntegHelper()
                    {
                        IntegrationTimeMsForAutoInteg = (ss as SpectralSpectrumSource)?.IntegrationTimeMsForAutoInteg ?? 0
                    };

                    // Example: fTolerancePercent 0.1 gives fVielfachesBis 0.0375. With
                    // fOptimalePercent 0.8, fOptimaleBis is 0.8375. Both are passed to Init
                    // instead of the raw percentages.
                    double fVielfachesBis = (3 * fTolerancePercent) / 8;
                    double fOptimaleBis = fOptimalePercent + fVielfachesBis;
                    // The step is fVielfaches when it is positive, and otherwise the range's
                    // StepWidth. Init may adjust it through ref, and the adjusted value is set on
                    // the source before the first reading.
                    autoIntegHelper[i].Init(ref it, ss.IntegrationTimeMsWithRange.Min, ss.IntegrationTimeMsWithRange.Max, ss.AdcMin, ss.AdcMax, fVielfaches > 0 ? fVielfaches : ss.IntegrationTimeMsWithRange.StepWidth, fOptimaleBis, fVielfachesBis, verifiedExternalIntegrationTimeMs);
                    ss.IntegrationTimeMs = it;
                }
            }

            bool allFinished = false;
            bool isTimeout = false;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            do
            {
                // Each round takes one reading at a default ActionPosition with the current times.
                // Listeners receive it through RaiseDataReadEvent before it is evaluated.
                ChannelScan result = ExecuteReadingInternal(position);
                SpectralChannelData[] data = result.GetSpectralChannelDataArray();
                RaiseDataReadEvent(result);

                // allFinished starts true each round, and any source that still returns 0 clears
                // it.
                allFinished = true;
                for (int i = 0; i < SpectrumSources.Count; i++)
                {
                    if (checkResults[i] == 0)
                    {
                        ISpectrumSource ss = SpectrumSources[i];

                        // Sources of a type flagged by the matching _ignore field are marked
                        // finished without evaluating their data, so they keep their current time.
                        if (ss.SpectralType == SpectralMeasurementChannelType.Bypass && _ignoreBypass)
                            checkResults[i] = 1;
                        else if (ss.SpectralType == SpectralMeasurementChannelType.Emission && _ignoreE)
                            checkResults[i] = 1;
                        else if(ss.SpectralType == SpectralMeasurementChannelType.Reflection && _ignoreR)
                            checkResults[i] = 1;
                        else if(ss.SpectralType == SpectralMeasurementChannelType.Transmission && _ignoreT)
                            checkResults[i] = 1;
                        else
                        {
                            // get spectrum
                            double[][] spectrum = (double[][])SpectralChannelData.GetSpecial(data, ss.UniqueID, ss.SpectralType, true, false, ModuleCompensationFlags.None)[0].Data;
                            // A null spectrum gives zero rows and an endIndex of -1, so the source
                            // is marked finished at the range check below.
                            int spectCount = spectrum?.GetLength(0) ?? 0;
                            int beginIndex = 0;
                            int endIndex = (spectrum?[0]?.Length ?? 0) - 1;
                            // The pixel range is narrowed only when interpolated result
                            // wavelengths are used and external ranges are ignored. Otherwise the
                            // whole first row's pixel range is searched.
                            if (UseInterpolatedResultWavelengths && IgnoreExternalRanges)
                            {
                                MergeSpectrumSources mergeSpectrumSources;
                                if (ss.SpectralType == SpectralMeasurementChannelType.Bypass)
                                    mergeSpectrumSources = BypassChannels;
                                else if (ss.SpectralType == SpectralMeasurementChannelType.Reflection)
                                    mergeSpectrumSources = ReflectionChannels;
                                else if (ss.SpectralType == SpectralMeasurementChannelType.Transmission)
                                    mergeSpectrumSources = TransmissionChannels;
                                else if (ss.SpectralType == SpectralMeasurementChannelType.Emission)
                                    mergeSpectrumSources = EmissionChannels;
                                else
                                    mergeSpectrumSources = null;
                                // GetPixelRange is called with the source index i. When it returns
                                // false, the full pixel range is kept.
                                if (mergeSpectrumSources?.GetPixelRange(i, out CALREFEN.Math.Compensation.Merge.PixelRange pixelRange) == true)
                                {
                                    // A missing destination range sets both indices to -1, which
                                    // marks the source finished without changing its time.
                                    if (pixelRange.DestWaves == null || pixelRange.DestEndIndex < 0)
                                        beginIndex = endIndex = -1;
                                    else
                                    {
                                        double[] srcWaves = pixelRange.SrcWaves;
                                        // Example with ascending source wavelengths
                                        // [400,410,420,430,440] and a destination range of 415 to
                                        // 425: two values are at or below 415, so beginIndex is 1.
                                        // Two values are at or above 425, so endIndex is 5-2=3.
                                        // The range covers one pixel beyond each edge.
                                        int c = srcWaves.Where(wave => wave <= pixelRange.DestWaves[0]).Count();
                                        if (c > 0)
                                            beginIndex = c - 1;
                                        c = srcWaves.Where(wave => wave >= pixelRange.DestWaves[pixelRange.DestEndIndex]).Count();
                                        if (c > 0)
                                            endIndex = srcWaves.Length - c;
                                    }
                                }
                            }

                            if (beginIndex < 0 || endIndex < 0)
                                checkResults[i] = 1;
                            else
                            {
                                int pos, wavePos;
                                // The peak is taken over every row and over pixels beginIndex
                                // through endIndex inclusive, and it is the only value handed to
                                // the helper.
                                double maximum = SpectrometerDeviceBase.GetMaximum(spectrum, 0, spectCount - 1, beginIndex, endIndex, out pos, out wavePos);
                                double integrationTime = ss.IntegrationTimeMs;
                                // CheckValues can change integrationTime through ref. A return of
                                // 0 means the search continues with that new time.
                                checkResults[i] = autoIntegHelper[i].CheckValues(maximum, ref integrationTime);
                                if (checkResults[i] == 0)
                                {
                                    // The new time is applied to the hardware by ApplyParameter at
                                    // the end of the round.
                                    ss.IntegrationTimeMs = integrationTime;
                                    allFinished = false;
                                }
                                else
                                {
                                    // Any nonzero code stops this source being measured in later
                                    // rounds. DetermineIntegrationTime restores the flag
                                    // afterwards.
                                    ss.OperationBehaviourMapping.SpectrumSourceSettings.DontMeasure(OperationBehaviour, true);
                                    // For -6, the helper's time is taken and the source counts as
                                    // finished successfully.
                                    if (checkResults[i] == -6)
                                    {
                                        ss.IntegrationTimeMs = integrationTime;
                                        checkResults[i] = 1;
                                    }
                                    else if (checkResults[i] == -3)
                                    {
                                        // Example: AdcMin 0, AdcMax 65535, fOptimalePercent 0.8
                                        // and fTolerancePercent 0.1 give 0.7*65535 = 45874.5. If
                                        // the peak reaches this value, the -3 becomes 1 and the
                                        // time is kept. Otherwise -3 remains and can be returned.
                                        double upper = (ss.AdcMax - ss.AdcMin) * (fOptimalePercent - fTolerancePercent) + ss.AdcMin;
                                        if (maximum >= upper) //obere toleranz überschritten
                                        {
                                            ss.IntegrationTimeMs = integrationTime;
                                            checkResults[i] = 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Timeout is checked only while sources remain unfinished. After a timeout, the
                // last changed times are not applied.
                if (!allFinished)
                {
                    isTimeout = sw.ElapsedMilliseconds > timeout;
                    if (!isTimeout)
                        ApplyParameter();
                }
            }
            while (!allFinished && !isTimeout);
            sw.Stop();

            for (int i = 0; i < SpectrumSources.Count; i++)
            {
                ISpectrumSource ss = SpectrumSources[i];
                // isModified becomes true if any source's time differs from its starting time by
                // more than 0.0001. It is computed before the timeout return, so it is valid
                // together with -5.
                if (!isModified)
                    isModified = System.Math.Abs(integrationTimes[i] - ss.IntegrationTimeMs) > 0.0001;
            }

            if (isTimeout)
                return -5;

            // Example: codes [1,-3,-2] return -3, the first non-1 code by source index.
            for (int i = 0; i < SpectrumSources.Count; i++)
            {
                if (checkResults[i] != 1)
                    return checkResults[i];
            }
            return 1;
        }

        #endregion

        #region Methods
        public ModuleCompensationFlags Int2ModuleCompensationFlags(Int32 value)
		{
			// Casting to UInt32 keeps the bit pattern of negative inputs. The mask then clears
			// every bit outside 0x7D70EEAA, so -1 yields exactly the mask's bits.
			UInt32 uint32_result = (UInt32)value & 0x7D70EEAA;
			return (ModuleCompensationFlags)uint32_result;
		}

        /// <summary>
        /// Both flags are computed from this unit's type before the base call applies the other
        /// composable's configuration. A transmission-only unit given a reflection-only
        /// configuration, or the reverse, then has its source types reset.
        /// </summary>
        public override void ApplyConfigurationFromComposable (IComposable composable, Dictionary<IComposable, IComposable> childReplacements = null)
        {
            bool isTransmissionToReflection=false;
            bool isReflectionToTransmission=false;
            SpectralMeasurementUnitBase spectralMeasurementUnitBase = composable as SpectralMeasurementUnitBase;
            // The checks run only when the composable is a SpectralMeasurementUnitBase; for any
            // other composable both flags stay false.
            if (spectralMeasurementUnitBase is object) { 
                isTransmissionToReflection = IsTransmissionOnlyUnit() && spectralMeasurementUnitBase.IsReflectionOnlyUnit();
                isReflectionToTransmission = IsReflectionOnlyUnit() && spectralMeasurementUnitBase.IsTransmissionOnlyUnit();
            }
            base.ApplyConfigurationFromComposable(composable, childReplacements);
            if (!isTransmissionToReflection && !isReflectionToTransmission)
                return;
            // The argument makes the sources take this unit's previous type: transmission when it
            // was transmission-only, reflection when it was reflection-only.
            SetSpectrumSourceSpectralType(isTransmissionToReflection);
        }

        protected void SetSpectrumSourceSpectralType(bool toTransmission)
        {
            // Every non-bypass source gets the same type, whatever type it had before.
            SpectralMeasurementChannelType type = toTransmission ? SpectralMeasurementChannelType.Transmission : SpectralMeasurementChannelType.Reflection;

            foreach (ISpectrumSource spectralSpectrumSource in SpectrumSources)
            {
                if(spectralSpectrumSource.SpectralType != SpectralMeasurementChannelType.Bypass) //Bypass-Kanal darf nicht umgeschaltet werden - er arbeitet immer als Bypass-Kanal
                    spectralSpectrumSource.SpectralType = type;
            }
        }

        /// <summary>
        /// Prüft, ob es sich um eine 3-Kanal-Einheit mit transmission, reflektion und Bypass handelt.
        /// </summary>
        public bool IsTripleBeam()
        {
	        // Each type needs at least one source delivering result values, and the checks stop at
	        // the first missing type.
	        if (SupportResultValuesFor(SpectralMeasurementChannelType.Transmission) <= 0) return false;
	        if (SupportResultValuesFor(SpectralMeasurementChannelType.Reflection) <= 0) return false;
	        return SupportResultValuesFor(SpectralMeasurementChannelType.Bypass) > 0;
        }

        /// <summary>
        /// Prüft, ob es sich um eine 3-Kanal-Einheit mit transmission, reflektion und Bypass handelt incl Schwarzreferenzverschwenkung.
        /// </summary>
        public bool IsTripleBeamWithSwivelingBlackReference()
        {
            // Without a BlackSwivel the result is false, and the channel types are not checked.
            if (this.BlackSwivel == null)
                return false;
            return IsTripleBeam();
        }

        protected bool IsReflectionOnlyUnit()
        {
            // Both methods use exact string equality against two composable type names each.
            bool result = ((IComposable)this).ComposableType == "Reflection";
                if (!result)
                result = ((IComposable)this).ComposableType == "Garmerio R";
            return result;
        }

        protected bool IsTransmissionOnlyUnit()
        {
            bool result = ((IComposable)this).ComposableType == "Transmission";
            if (!result)
                result = ((IComposable)this).ComposableType == "Garmerio T";
            return result;
        }

		public override string GenerateName(IComposable parent, string nameRoot, int sortNumber)
		{
			// Under a device parent the unit simply takes the parent's name, and nameRoot and
			// sortNumber are ignored.
			if (parent is IDevice)
				return parent.Name;
			return base.GenerateName(parent, nameRoot, sortNumber);
		}

        protected override void OnParentAdded(IComposable parent)
        {
	        // _deviceProfiles is set back to null whenever the parent changes, before the base
	        // handler runs.
	        _deviceProfiles = null;
	        base.OnParentAdded(parent);
        }

		protected override void OnParentRemoved(IComposable parent)
        {
	        _deviceProfiles = null;
			base.OnParentRemoved(parent);
        }

        public virtual bool ParkDevices()
        {
	        Logger.Information(Name, "Parking devices...");
            EnsureIsInitialized();

            // Parking is a single default-behaviour execution with a timeout argument of 30000,
            // and its result is returned directly.
            return DefaultBehaviourMapping.Execute(SpectralDefaultBehaviour.Park, 30000);
        }

        public virtual bool UnparkDevices()
        {
	        Logger.Information(Name, "Parking out devices...");
            EnsureIsInitialized();

            // The lamps and multiplexers of each successfully switched source are collected so
            // that later sources sharing them are skipped. For example, of two sources sharing one
            // lamp, only the first executes.
            List<ISpectralContinuousLampControl> continuousLamps = new List<ISpectralContinuousLampControl>();
            List<ISpectralMultiplexerControl> multiplexers = new List<ISpectralMultiplexerControl>();

            foreach (ISpectrumSource ss in SpectrumSources)
            {
                ISpectralContinuousLampControl lamp = ss.ContinuousLamps.FirstOrDefault();
                ISpectralMultiplexerControl mux = ss.Multiplexers.FirstOrDefault();
                // A source runs only when both its first lamp and its first multiplexer are absent
                // or not yet collected. A failed source adds nothing, so a later source sharing
                // its lamp still tries.
                if ((lamp == null || !continuousLamps.Contains(lamp)) && (mux == null || !multiplexers.Contains(mux)))
                {
                    if (ss.OperationBehaviourMapping.Execute(SpectralOperationBehavior.SampleMeasurementBehaviour, ss, 30000))
                    {
                        continuousLamps.AddRange(ss.ContinuousLamps);
                        multiplexers.AddRange(ss.Multiplexers);
                    }
                }
            }
            
            // The result is true whatever the individual executions returned.
            return true;
        }

        public virtual bool IsParked
		{
			get
			{
                // An uninitialized unit reports not parked without asking the mapping.
                if (!IsInitialized)
                    return false;
                return DefaultBehaviourMapping.IsSet(SpectralDefaultBehaviour.Park);
			}
		}

		/// <summary>
		/// Unlike IsParked, this does not check initialization.
		/// </summary>
		public bool IsParkingSupported => DefaultBehaviourMapping.GeneralSettings.IsSupported(SpectralDefaultBehaviour.Park);

        public override bool RefreshConfigurationProperties()
        {
            base.RefreshConfigurationProperties();
            List<PropertyAttribute> properties = ((IComposable)this).ComposableProperties;

            // The behaviour mapping is refreshed after the base refresh and before the visibility
            // rules below are evaluated.
            DefaultBehaviourMapping.Refresh(this);

            bool hasBypassSpectrumSource = SupportResultValuesFor(SpectralMeasurementChannelType.Bypass) > 0;
            bool hasReflectionSpectrumSource = SupportResultValuesFor(SpectralMeasurementChannelType.Reflection) > 0;
            bool hasTransmissionSpectrumSource = SupportResultValuesFor(SpectralMeasurementChannelType.Transmission) > 0;
            bool hasEmissionSpectrumSource = SupportResultValuesFor(SpectralMeasurementChannelType.Emission) > 0;
            bool show;
            if (this is IReflectionMeasurementUnit)
            {
                // For reflection units, the flag is shown only with reflection and bypass sources
                // and no transmission source. When shown, the return of ShowConfigurationProperty
                // decides whether the flag is forced to false or restored from
                // _ignoresMinimumReference4Normalization.
                show = hasReflectionSpectrumSource && hasBypassSpectrumSource && !hasTransmissionSpectrumSource;
                bool ignoresMinimumReferenceForNormalization = ComposableBase.ShowConfigurationProperty(properties, "IgnoresMinimumReferenceForNormalization", show);
                if (show)
                {
                    if (ignoresMinimumReferenceForNormalization)
                        IgnoresMinimumReferenceForNormalization = false;
                    else
                        IgnoresMinimumReferenceForNormalization = _ignoresMinimumReference4Normalization;
                }

                // && binds tighter than ||, so this reads: reflection and either (bypass and flag
                // not set) or (no bypass and no AutoDarkReference).
                bool show1 = hasReflectionSpectrumSource && (!IgnoresMinimumReferenceForNormalization && hasBypassSpectrumSource || !hasBypassSpectrumSource && !AutoDarkReference);
                ComposableBase.ShowConfigurationProperty(properties, "MinimumCertificateData", show1);
                ComposableBase.ShowConfigurationProperty(properties, "MaximumCertificateData", hasReflectionSpectrumSource);
                ComposableBase.ShowConfigurationProperty(properties, "AdditionalCorrectionDataT", hasTransmissionSpectrumSource);
            }
            else if (hasEmissionSpectrumSource)
            {
                ComposableBase.ShowConfigurationProperty(properties, "MaximumCertificateData", true);
            }

            // Outside service mode, show stays false for all five on-device properties. In service
            // mode, each property is shown only when its own data has content.
            show = ServiceMode;
            if (ServiceMode)
                show = NamedByteData.HasData(AdditionalCorrectionDataROnDevice);
            ComposableBase.ShowConfigurationProperty(properties, "AdditionalCorrectionDataROnDevice", show);

            if (ServiceMode)
                show = NamedByteData.HasData(AdditionalCorrectionDataTOnDevice);
            ComposableBase.ShowConfigurationProperty(properties, "AdditionalCorrectionDataTOnDevice", show);

            if (ServiceMode)
                show = NamedByteData.HasData(MinimumCertificateDataOnDevice);
            ComposableBase.ShowConfigurationProperty(properties, "MinimumCertificateDataOnDevice", show);

            if (ServiceMode)
                show = NamedByteData.HasData(MaximumCertificateDataOnDevice);
            ComposableBase.ShowConfigurationProperty(properties, "MaximumCertificateDataOnDevice", show);

            if (ServiceMode)
                show = NamedByteData.HasData(RfbCertificateDataOnDevice);
            ComposableBase.ShowConfigurationProperty(properties, "RfbCertificateDataOnDevice", show);

            // In service mode this only ever makes UseFixedDistanceMm visible; it never hides it.
            if (!ComposableBase.IsConfigurationPropertyVisible(properties, "UseFixedDistanceMm") && ServiceMode)
                ComposableBase.ShowConfigurationProperty(properties, "UseFixedDistanceMm", true);

            show = !hasBypassSpectrumSource;
            ComposableBase.ShowConfigurationProperty(properties, "VerifyExtendedLampSwitchTime", show);

            // The factors are hidden while the manual sample integration time is used.
            show = !SampleMeasurementUseManualIntegrationTime;
            ComposableBase.ShowConfigurationProperty(properties, "SampleMeasurementIntegrationTimeFactors", show);

            // The result is true whatever the visibility checks found.
            return true;
        }

        /// <summary>
        /// Indicates whether or not the spectral control is switching the lamp (a.k.a. shutterless gs device)
        /// </summary>
        public bool IsSwitchingLamp(ISpectralContinuousLampControl lamp)
        {
            // Collects the MeasuringBeamOpen value of every available behaviour configured for
            // this lamp across all sources. It returns true as soon as two values differ, for
            // example open for one behaviour and closed for another. With no matching settings, or
            // identical values, the result is false.
            bool? measuringBeamOpen = null;
            foreach (ISpectrumSource ss in SpectrumSources)
            {
                foreach (CALREFEN.Common.Data.OperationBehaviourMapping.OperationBehaviourLampSetting lampSetting in ss.OperationBehaviourMapping.LampSettings)
                {
                    if (lampSetting.LampGuid != lamp.UniqueID)
                        continue;
                    foreach (CALREFEN.Common.Data.OperationBehaviourMapping.OperationBehaviourLampSetting.LampSetting setting in lampSetting.Behaviour)
                    {
                        if (!AvailableOperationBehavior.Contains(setting.OperationBehaviour))
                            continue;
                        if (!measuringBeamOpen.HasValue)
                            measuringBeamOpen = setting.MeasuringBeamOpen;
                        else if (measuringBeamOpen.Value != setting.MeasuringBeamOpen)
                            return true;
                    }
                }
            }
            return false;
        }

        private bool HasSwitchingLampWithoutShutter()
        {
            IEnumerable<ISpectralContinuousLampControl> lamps = this.FindChildComponentsOfTypeRecursive<ISpectralContinuousLampControl>();
            // Child components are searched recursively. The result is true if any lamp is
            // switchable, has no shutter, and is switched by the beam state per IsSwitchingLamp.
            return lamps.Any(lamp => lamp.LampIsSwitchable && !lamp.LampHasShutter && IsSwitchingLamp(lamp));
        }
    }
    #endregion
}
