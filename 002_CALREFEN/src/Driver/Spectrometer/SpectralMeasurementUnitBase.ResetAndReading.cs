/*
 * Coordinates a hardware reset across every spectral measurement unit under one parent device, and
 * lets normal readings wait while it runs. Reset collects the units, stops their streaming, and
 * waits until no reading is running and this thread holds each unit's reading lock. It then resets
 * the frames, re-initialises the modules, restores the saved unit parameters, releases the locks
 * and restarts the streams that were running. Read takes the same connection-reset lock while the
 * parent's ConnectionResetStarted flag is set, so a reading waits until the hardware reset is
 * done. The rest checks whether stored compensation buffers fit a sample measurement, and reads
 * integration times, averages and the oldest reference time from them.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer.Common;

#endregion

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// Abstract base class that implements all basic functionality of the ISpectralMeasurementUnit
    /// </summary>
    public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase, ISpectralMeasurementUnit
    {
        /// <summary>Disposing the driver at this time is not allowed. (<i>Overridden</i>)</summary>
        public override void PreSubcomponentsDeInit()
        {
            // Waits up to 25 s for a running Reset to give up the reset lock, then releases it at
            // once. If the timeout expires, de-initialisation goes on anyway.
            if (Monitor.TryEnter(_inResetLockObject, 25000))
            {
                Monitor.Exit(_inResetLockObject);
            }
        }

        /// <summary>Stats the device/s to synchronize their internal time to the system time</summary>
        /// <returns>Returns true if succeeded</returns>
        public bool SynchronizeTime()
        {
            var syncState = true;

            // Every source is asked even after an earlier one fails; a source that does not
            // implement ITimeStampSynchronize makes the cast throw.
            foreach (var source in SpectrumSources)
            {
                if (!((ITimeStampSynchronize)source).SynchronizeTime())
                {
                    syncState = false;
                }
            }

            // The sync time is stored only when all sources succeed; with no sources the method
            // returns true and still stores the time.
            if (syncState)
            {
                _lastSynchronizeTimeUtc = DateTime.UtcNow;
            }

            return syncState;
        }

        /// <summary>Resets the hardware sets the last settings if is enabled and starts the measurement again if a measurements was running</summary>
        public void Reset()
        {
            // Units under the same parent adopt the parent's lock objects, so Read, Reset and
            // de-init on any sibling use the same locks. A unit without a parent keeps its own.
            _inResetLockObject = ParentDevice?.InResetLockObject ?? _inResetLockObject;
            _connectionResetLockObject = ParentDevice?.ConnectionResetLockObject ?? _connectionResetLockObject;

            lock (_inResetLockObject)
            {
                Logger.Warning(Name, "Reset Start");

                var smus = new List<ISpectralMeasurementUnit>();
                if (ParentDevice != null)
                {
                    // One reset covers every measurement unit connected under the parent, because
                    // they share the hardware being reset.
                    GetConnectedChildObjectsOfType<ISpectralMeasurementUnit, ISpectralMeasurementUnit>(ParentDevice,
                        smus);
                    // The flag makes Read on every sibling block on the connection lock. The one
                    // second pause gives readings already in progress time to see it.
                    ParentDevice.ConnectionResetStarted = true;
                    Thread.Sleep(1000);
                }
                else
                {
                    smus.Add(this);
                }

                try
                {
                    // Disabled units get no entry in the list, so they are neither reset nor
                    // restarted.
                    var listSmuState = BuildResetListAndStopStreaming(smus);
                    lock (_connectionResetLockObject)
                    {
                        // Returns after 20 s even if readings are still running. The result is not
                        // checked, so the reset continues with whatever reading locks were
                        // obtained.
                        WaitForMeasEndAndEnterExecuteReadingLock(listSmuState, 20000);

                        try
                        {
                            ResetHardware(listSmuState);
                            ReInitModule(listSmuState);
                            ReInitSsPara(listSmuState);
                        }
                        catch (AggregateException e)
                        {
                            // Only the first underlying exception from the parallel frame reset
                            // reaches the caller; the others are dropped.
                            throw e.Flatten().InnerExceptions.First();
                        }
                        finally
                        {
                            // Runs on the same thread that entered the reading locks, which
                            // Monitor.Exit requires.
                            FreeExecuteReadingLock(listSmuState);
                        }
                    }

                    // Streaming restarts only after the reading locks and the connection lock are
                    // released, so the restarted readings can take them.
                    ReStartStreaming(listSmuState);
                }
                finally
                {
                    // Cleared even when the reset throws, otherwise every later Read would keep
                    // blocking on the connection lock.
                    if (ParentDevice != null) ParentDevice.ConnectionResetStarted = false;
                    Logger.Warning(Name, "Reset End");
                }
            }
        }

        /// <summary>
        /// Resets each frame once per shared connection. A frame is skipped when
        /// HasSharedChildObjectsOfType reports an IConnection it shares with a frame already
        /// chosen. If frames A and B share connection C, only A is reset. The chosen frames are
        /// reset in parallel.
        /// </summary>
        private static void ResetHardware(SynchronizedCollection<SmuState> listSmuState)
        {
            var listFrames = new List<SpectralFrameBase>();
            foreach (var smuState in listSmuState)
            {
                foreach (var frame in smuState.Frames)
                {
                    if (!HasSharedChildObjectsOfType<IConnection>(frame, listFrames))
                    {
                        listFrames.Add(frame);
                    }
                }
            }

            Parallel.ForEach(listFrames, frame => frame.ResetHardware());
        }

        private static bool ReInitModule(SynchronizedCollection<SmuState> listSmuState)
        {
            var listModule = new List<ISpectralModule>();
            foreach (var smuState in listSmuState)
            {
                foreach (var module in smuState.Modules)
                {
                    // A module shared by several units is handled once, and modules that are not
                    // initialised are left alone.
                    if (module.IsInitialized && !listModule.Contains(module))
                    {
                        listModule.Add(module);
                    }
                }
            }

            if (!listModule.Any())
                return true;

            Logger.Information("Reset: Synchronize time and set default para...");

            // Each module runs prepare, time sync and default parameters in that order. A failure
            // is logged and stops only that module's remaining steps, not the other modules. The
            // method returns true on every path.
            Parallel.ForEach(listModule, module =>
            {
                try
                {
                    module.PrepareHardware();
                    module.SynchronizeTime();
                    module.SetDefaultPara();
                }
                catch (Exception e)
                {
                    Logger.Warning(e.Message);
                }
            });
            return true;
        }

        /// <summary>
        /// Exits each reading lock that this thread holds. Because
        /// CheckExecuteReadingInternalLockRoot never enters a lock twice, one Exit per unit
        /// releases it fully. Using a parallel loop here would call Monitor.Exit on other threads,
        /// which throws.
        /// </summary>
        private static bool FreeExecuteReadingLock(SynchronizedCollection<SmuState> listSmuState)
        {
            var lockResult = true;
            foreach (var smuState in listSmuState)
            {
                var smu = smuState.Smu as SpectralMeasurementUnitBase;
                if (Monitor.IsEntered(smu.ExecuteReadingInternalLockObject))
                {
                    Monitor.Exit(smu.ExecuteReadingInternalLockObject);
                }
            }

            return lockResult;
        }

        /// <summary>
        /// Restores, one unit after another, the parameters captured before the reset. Para is
        /// passed on as it was captured, so it is null when the unit parameter was not a
        /// SpectralUnitParameter. A failing unit is logged and the rest continue.
        /// </summary>
        private static bool ReInitSsPara(SynchronizedCollection<SmuState> listSmuState)
        {
            var any = listSmuState.Any(x => x.Smu?.IsInitialized == true);
            if (!any) return true;

            Logger.Information("Reset: Set old parameter ...");

            foreach (var smuState in listSmuState)
            {
                try
                {
                    if (smuState.Smu.IsInitialized)
                        smuState.Smu.SetUnitParameter(smuState.Para);
                }
                catch (Exception e)
                {
                    Logger.Warning(e.Message);
                }
            }

            return true;
        }

        private static bool ReStartStreaming(SynchronizedCollection<SmuState> listSmuState)
        {
            // Only initialised units that were streaming before the reset are restarted; their
            // saved ReadMode is always Stream because WasStreaming requires it.
            var anyStreaming =
                listSmuState.Any(x => x.Smu?.IsInitialized == true && x.WasStreaming);
            if (!anyStreaming)
            {
                return true;
            }

            Logger.Information("Reset: Restart streaming ...");

            Parallel.ForEach(listSmuState, smuState =>
            {
                try
                {
                    if (smuState.Smu.IsInitialized && smuState.WasStreaming)
                    {
                        (smuState.Smu as SpectralMeasurementUnitBase).DoStartReading(smuState.ReadMode);
                    }
                }
                catch (Exception e)
                {
                    // The device name is added so a failed restart can be traced to its unit among
                    // the parallel attempts.
                    Logger.Warning("Reset: " + e.Message + " (" + smuState.Smu.DeviceName + ")");
                }
            });
            return true;
        }

        private static bool CheckExecuteReadingInternalLockRoot(ISpectralMeasurementUnit smu)
        {
            var spectralMeasurementUnitBase = smu as SpectralMeasurementUnitBase;
            // Monitor locks are re-entrant, so the IsEntered check keeps the lock count at one.
            // That lets the single Exit in FreeExecuteReadingLock release it. TryEnter without a
            // timeout does not wait.
            var lockResult = Monitor.IsEntered(spectralMeasurementUnitBase.ExecuteReadingInternalLockObject);
            if (!lockResult)
                lockResult = Monitor.TryEnter(spectralMeasurementUnitBase.ExecuteReadingInternalLockObject);

            return lockResult;
        }

        private static bool WaitForMeasEndAndEnterExecuteReadingLock(
            SynchronizedCollection<SmuState> listSmuState, long timeoutInMs)
        {
            Logger.Information("Reset: Wait for end of remaining readings (try to enter lock) ...");

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Polls every second until no unit is reading and this thread holds each unit's
            // reading lock. Any stops at the first unit not ready, so the locks are taken one unit
            // per pass. With a 20000 ms timeout that is at most about 21 checks. An empty list
            // ends the loop at once with a true result.
            while (sw.ElapsedMilliseconds <= timeoutInMs 
                && listSmuState.Any(x => x.Smu.IsReading || !CheckExecuteReadingInternalLockRoot(x.Smu)))
            {
                Thread.Sleep(1000);
            }

            // The result reports only whether readings ended, not whether every lock was obtained.
            var result = !listSmuState.Any(x => x.Smu.IsReading);
            Logger.Information($"Reset: Measurements ended {result}. Now reset hardware ...");
            return result;
        }

        private static SynchronizedCollection<SmuState> BuildResetListAndStopStreaming(
            List<ISpectralMeasurementUnit> smus)
        {
            // The single-argument SynchronizedCollection constructor takes smus as its sync root,
            // not as content. The collection starts empty and is filled only by the Add calls
            // below, which the sync root keeps thread-safe.
            var listSmuState = new SynchronizedCollection<SmuState>(smus);
            // If no unit is enabled, the empty list is returned and all later reset steps do
            // nothing.
            if (!smus.Any(x => x.IsEnabled))
            {
                return listSmuState;
            }

            Logger.Information("Reset: before Prepare and Stop Reading ... ", false);

            Parallel.ForEach(smus, smu =>
            {
                try
                {
                    if (smu.IsEnabled)
                    {
                        // Captures the parameters and read mode before any reset, so ReInitSsPara
                        // and ReStartStreaming can restore them afterwards.
                        var smuState = new SmuState
                        {
                            Smu = smu,
                            Para = smu.GetUnitParameter() as SpectralUnitParameter,
                            Frames = new List<SpectralFrameBase>(),
                            Modules = new List<ISpectralModule>(),
                            ReadMode = smu.ReadMode
                        };

                        GetConnectedChildObjectsOfType<SpectralFrameBase, SpectralFrameBase>(smu,
                            smuState.Frames);
                        GetConnectedChildObjectsOfType<ISpectralModule, ISpectralModule>(smu,
                            smuState.Modules);

                        // A unit that is already cancelling its stream is not counted as streaming
                        // and will not be restarted. Single readings are not stopped here; the
                        // wait step lets them finish.
                        smuState.WasStreaming = smu.IsInitialized && smu.IsReading
                                                                  && smu.ReadMode == ReadMode.Stream &&
                                                                  !(smu as SpectralMeasurementUnitBase)
                                                                      .IsCancellationPending;
                        if (smuState.WasStreaming)
                        {
                            smu.StopReading();
                        }

                        listSmuState.Add(smuState);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a unit that is not a SpectralMeasurementUnitBase, is
                    // logged and that unit is left out of the reset.
                    Logger.Warning(e.Message);
                }
            });

            Logger.Information("Reset: after Prepare and Stop Reading ...", false);
            return listSmuState;
        }

        /// <summary>
        /// While the parent flags a reset, blocks until Reset releases the connection lock. It
        /// returns true so that Read knows it holds that lock and must exit it.
        /// </summary>
        private bool BlockWhileConnectionReset()
        {
            if (ParentDevice?.ConnectionResetStarted == true)
            {
                Monitor.Enter(_connectionResetLockObject);
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        public virtual ChannelScan Read()
        {
            var waitedForReset = BlockWhileConnectionReset();
            try
            {
                // Locks are taken in the same order as in Reset: connection lock first, then this
                // unit's reading lock. While Reset holds the reading lock, Read waits here.
                lock (ExecuteReadingInternalLockObject)
                {
                    bool resetEvent = false;
                    try
                    {
                        DoStartReading(ReadMode.Single);
                        // The running event is reset only after DoStartReading succeeded. If
                        // starting throws, the event is left as it was.
                        resetEvent = true;
                        return ExecuteReading();
                    }
                    finally
                    {
                        if (resetEvent)
                        {
                            _readingRunning.Reset();
                        }

                        // Anti-solarisation switching is skipped while a reset is flagged, so no
                        // beam switching happens during the hardware reset.
                        if (ParentDevice?.ConnectionResetStarted != true)
                        {
                            AntiSolarization();
                        }
                    }
                }
            }
            finally
            {
                if (waitedForReset) Monitor.Exit(_connectionResetLockObject);
            }
        }

        /// <inheritdoc />
        public void StartReading(ReadMode readMode)
        {
            Logger.Trace(Name, "StartReading()");
            // Single readings go through Read. Only streaming runs in the background.
            if (readMode == ReadMode.Stream)
            {
                DoStartReading(ReadMode.Stream);
            }
            else
            {
                throw new NotSupportedException("Single measurement with background worker makes no sense");
            }
        }

        /// <inheritdoc />
        public void StopReading()
        {
            Logger.Trace(Name, "StopReading()");
            // Pending subscription messages are deleted only after reading has stopped.
            DoStopReading();
            DeleteSubscriptionMessages();
        }

        /// <summary>
        /// Sets the device/s to the behaviour that was defined in property DefaultMeasuringBeamState. If possible do not overwrite this method, otherwise the transmission measurement is inaccurate in some cases
        /// </summary>
        public virtual void AntiSolarization()
        {
            // Does nothing without an action group or with an undefined default beam state.
            if (_actionGroups.Count < 1)
                return;

            if (DefaultMeasuringBeamState == MeasuringBeamState.Undefined)
                return;

            var oldNm = OperationBehaviour;
            try
            {
                // Dark behaviour is used when the default beam state is DARK or the unit is
                // already in dark behaviour; otherwise sample behaviour is used. The previous
                // behaviour is restored in finally.
                OperationBehaviour = (DefaultMeasuringBeamState == MeasuringBeamState.DARK ||
                                      OperationBehaviour == SpectralOperationBehavior.DarkMeasurementBehaviour)
                    ? SpectralOperationBehavior.DarkMeasurementBehaviour
                    : SpectralOperationBehavior.SampleMeasurementBehaviour;
                var ag = _actionGroups[0];
                ag.Reset();
                ActionCommandState state;
                // Steps the first action group's destination state and switches until it reports
                // Prepared or Aborted. The loop stops only on those two states.
                do
                {
                    ag.DestinationSpectrumSourceResultActionCommandState++;
                    state = ag.Switch();
                } while (state != ActionCommandState.Prepared && state != ActionCommandState.Aborted);

                // Any exception while switching or swivelling is discarded, and the behaviour is
                // still restored.
                SwivelStart();
            }
            catch (Exception)
            {
            }
            finally
            {
                OperationBehaviour = oldNm;
            }
        }

        /// <summary>
        /// Returns false when a relevant source lacks a usable compensation buffer for the given
        /// behaviour, and true when every relevant source has one or the behaviour needs none.
        /// </summary>
        public bool HasValuesForOrDoNotNeedAny4SampleMeasurement(
            SpectralOperationBehavior opBeh,
            ModuleCompensationFlags requestedCompensations,
            UnitParameter unitParameter)
        {
            // Only dark, minimum, maximum and internal maximum reference behaviours need stored
            // buffers; every other behaviour returns true here.
            switch (opBeh)
            {
                case SpectralOperationBehavior.DarkMeasurementBehaviour:
                case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                    break;

                default:
                    return true;
            }

            if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern && !RequiresInternalMaximumReference)
                return true;

            bool referenceCompCanBeUsed =
                    (requestedCompensations & ModuleCompensationFlags.Normalized) ==
                    ModuleCompensationFlags.Normalized;
            if (opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
            {
                // A minimum reference is not needed when normalisation ignores it, when Normalized
                // is not requested, or when the unit has no bypass channels.
                if (IgnoresMinimumReferenceForNormalization || !referenceCompCanBeUsed ||
                    this.BypassChannels.Count == 0)
                    return true;
            }

            if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour && !referenceCompCanBeUsed)
            {
                return true;
            }

            var bypassCompensationCanBeUsed = (requestedCompensations & ModuleCompensationFlags.NettoSignal) ==
                                              ModuleCompensationFlags.NettoSignal;
            // Without NettoSignal requested, no dark buffer is needed.
            if (opBeh == SpectralOperationBehavior.DarkMeasurementBehaviour && !bypassCompensationCanBeUsed)
                return true;

            var done = false;
            var isDefaultDataCompensationWithOtherIntTime =
                (requestedCompensations & ModuleCompensationFlags.NettoSignalRate) ==
                ModuleCompensationFlags.NettoSignalRate;
            var isTripleBeam = this.IsTripleBeam();

            // The first non-bypass source's compensation is used below to check whether a min or
            // max reference exists at all for the internal maximum check.
            SpectrumSourceCompensation spectrumSourceCompensationForMax =
                this.SpectrumSources.FirstOrDefault(x => x.SpectralType != SpectralMeasurementChannelType.Bypass)?.SourceCompensation;

            for (var index = 0; index < this.SpectrumSources.Count; index++)
            {
                var spectrumSource = this.SpectrumSources[index];
                // Channel types switched off by their ignore flags are not checked.
                if (spectrumSource.SpectralType == SpectralMeasurementChannelType.Bypass && this._ignoreBypass)
                    continue;
                
                if (spectrumSource.SpectralType == SpectralMeasurementChannelType.Reflection && this._ignoreR)
                    continue;
                
                if (spectrumSource.SpectralType == SpectralMeasurementChannelType.Transmission && this._ignoreT)
                    continue;
                
                if (spectrumSource.SpectralType == SpectralMeasurementChannelType.Emission && this._ignoreE)
                    continue;
                
                // The internal maximum reference is checked only on bypass sources.
                if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern &&
                    spectrumSource.SpectralType != SpectralMeasurementChannelType.Bypass)
                    continue;
                
                // When an internal maximum is required, bypass sources are not checked for the
                // external min and max references.
                if (RequiresInternalMaximumReference && 
                    spectrumSource.SpectralType == SpectralMeasurementChannelType.Bypass)
                    if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour || 
                        opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                        continue;

                // With a triple beam and switched external references, transmission is skipped for
                // the maximum reference; otherwise it is skipped for the minimum reference.
                if (isTripleBeam && this.SwitchExternalMinAndMaxRefForTransmission)
                {
                    if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour &&
                        spectrumSource.SpectralType == SpectralMeasurementChannelType.Transmission)
                        continue;
                }
                else if (opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour &&
                         spectrumSource.SpectralType == SpectralMeasurementChannelType.Transmission)
                    continue;

                var spectrumSourceCompensation = spectrumSource.SourceCompensation;

                var comBuf =
                    spectrumSourceCompensation.GetCompensationBuffer(opBeh);
                // A missing or empty buffer marks the source as lacking values, which breaks the
                // loop and returns false.
                done = comBuf == null || comBuf.IsEmpty;
                if (!done)
                {
                    // Sources that are not SpectralSpectrumSource count as fine once their buffer
                    // is non-empty.
                    if (!(spectrumSource is SpectralSpectrumSource spectralSpectrumSource)) continue;
                    var integFlash = spectralSpectrumSource.GetIntegFlash(comBuf.LastIntegrationTimeMs);
                    var intTime = spectrumSource.IntegrationTimeMs;
                    if (unitParameter is SpectralUnitParameter para)
                    {
                        // The expected time comes from the parameter set at this source's index:
                        // the sample time for plain NettoSignal, the reference time for the
                        // external references, otherwise the sample time.
                        if (bypassCompensationCanBeUsed && !isDefaultDataCompensationWithOtherIntTime)
                            intTime = para.SampleMeasurementModuleIntegrationTimesMs[index];
                        else if (opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour || 
                                 opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                            intTime = para.ReferenceMeasurementModuleIntegrationTimesMs[index];
                        else
                            intTime = para.SampleMeasurementModuleIntegrationTimesMs[index];
                    }

                    // A stored value of 0, or a gap larger than MaxAllowedIntegTimeDifference,
                    // counts as wrong. For example, stored 100 against expected 102 with an
                    // allowed difference of 1 is wrong and the method returns false.
                    var integFlashWrong =
                        integFlash == 0d ||
                        System.Math.Abs(integFlash - intTime) > MaxAllowedIntegTimeDifference;
                    
                    if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
                    {
                        done = integFlashWrong;
                        if (!done && referenceCompCanBeUsed)
                        {
                            if (!IgnoresMinimumReferenceForNormalization)
                            {
                                var minRefBufferForMax =
                                    spectrumSourceCompensationForMax?.GetCompensationBuffer(
                                        SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);
                                // If the first non-bypass source has a minimum reference, this
                                // bypass source must have one too.
                                if (!(minRefBufferForMax?.IsEmpty ?? true))
                                {
                                    var referenceCompBuf =
                                        spectrumSourceCompensation.GetCompensationBuffer(
                                            SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);
                                    spectralSpectrumSource.GetIntegFlash(referenceCompBuf.LastIntegrationTimeMs);
                                    if (referenceCompBuf?.IsEmpty != false)
                                        done = true;
                                }
                            }

                            if (!done)
                            {
                                var maxRefBufferForMax =
                                    spectrumSourceCompensationForMax?.GetCompensationBuffer(
                                        SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour);
                                if (!(maxRefBufferForMax?.IsEmpty ?? true))
                                {
                                    var referenceCompBuf =
                                        spectrumSourceCompensation.GetCompensationBuffer(
                                            SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour);
                                    spectralSpectrumSource.GetIntegFlash(referenceCompBuf.LastIntegrationTimeMs);
                                    if (referenceCompBuf?.IsEmpty != false)
                                        done = true;
                                }
                            }
                        }
                    }
                    else if (opBeh == SpectralOperationBehavior.DarkMeasurementBehaviour)
                    {
                        // A dark buffer with the wrong time fails. Otherwise each stored reference
                        // without its own dark must have been taken at the same integration time
                        // or flash count as this dark, within 0.001.
                        done = integFlashWrong;
                        if (!done && referenceCompCanBeUsed)
                        {
                            if (!IgnoresMinimumReferenceForNormalization)
                            {
                                var minRefBuffer =
                                    spectrumSourceCompensation.GetCompensationBuffer(
                                        SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);
                                var integfTimeLast =
                                    spectralSpectrumSource.GetIntegFlash(minRefBuffer.LastIntegrationTimeMs);
                                if (minRefBuffer.Dark == null && System.Math.Abs(integfTimeLast - integFlash) > 0.001)
                                    done = true;
                            }

                            // With switched external references, transmission is not compared
                            // against the maximum reference.
                            if (!done && (spectrumSource.SpectralType != SpectralMeasurementChannelType.Transmission ||
                                          !this.SwitchExternalMinAndMaxRefForTransmission))
                            {
                                var maxRefBuffer =
                                    spectrumSourceCompensation.GetCompensationBuffer(
                                        SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour);
                                var integfTimeLast =
                                    spectralSpectrumSource.GetIntegFlash(maxRefBuffer.LastIntegrationTimeMs);
                                if (maxRefBuffer.Dark == null && System.Math.Abs(integfTimeLast - integFlash) > 0.001)
                                    done = true;
                            }
                        }
                    }
                    else
                    {
                        // The time check is skipped only when NettoSignalRate is requested and no
                        // unit parameter is given.
                        if (!isDefaultDataCompensationWithOtherIntTime || unitParameter != null)
                        {
                            done = integFlashWrong;
                        }
                    }
                }

                if (done)
                {
                    break;
                }
            }

            return !done;
        }

        /// <summary>
        /// Indicates how many result values are available of the requested SpectralType
        /// </summary>
        /// <param name="type">The SpectralType</param>
        /// <returns>An integer indicating how many result values are available of the requested SpectralType</returns>
        public virtual int SupportResultValuesFor(SpectralMeasurementChannelType type)
        {
            // Returns 0 when there are no sources.
            if (this.SpectrumSources == null)
                return 0;
            return this.SpectrumSources.Count(ss => ss.SpectralType == type);
        }

        /// <summary>
        /// Gets integration time or flash number and averages on last reference measurement
        /// </summary>
        /// <param name="integOrFlash">The integration time or flash number</param>
        /// <param name="average">The averages</param>
        /// <param name="index">The index of the spectrum source</param>
        public void GetIntegTimeAverageFromReference(ref double integOrFlash, ref uint average, int index)
        {
            // Both outputs stay 0 when there is no compensation information.
            integOrFlash = 0.0;
            average = 0U;
            
            if (_compensationInfo.SpectrumSourceCompensationList.Count <= 0) return;
            
            average = _compensationInfo.GetAverageFromReference(index);
            // A stored average of 0 falls back to the configured reference average at the same
            // index when that index exists. For example, with a stored average of 0, three
            // configured values and index 1, the second configured value is used.
            if (average == 0U && this.ReferenceMeasurementAverages?.Count > index)
            {
                average = this.ReferenceMeasurementAverages.ToArray()[index];
            }

            integOrFlash = _compensationInfo.GetIntTimeOrFlashNumbFromReference(index);
            // The integration time or flash number falls back to the configured reference
            // integration time in the same way.
            if (integOrFlash == 0.0 && this.ReferenceMeasurementModuleIntegrationTimesMs?.Count > index)
                integOrFlash = this.ReferenceMeasurementModuleIntegrationTimesMs.ToArray()[index];
        }

        /// <summary>
        /// Returns null when the source has no compensation, or when an internal maximum is
        /// requested for a non-bypass source.
        /// </summary>
        private ModuleCompensationBuffer GetCompensationBuffer(SpectralOperationBehavior beh, int ssIndex)
        {
            var ssComp = _compensationInfo.SpectrumSourceCompensationList[ssIndex];
            if (ssComp == null)
                return null;

            if (beh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern && !ssComp.IsBypass)
                return null;

            return ssComp.GetCompensationBuffer(beh);
        }

        /// <summary>
        /// Returns the earliest StampOfRaw among the non-empty buffers of every source and every
        /// given behaviour. It returns null when there is none or when no behaviour is passed.
        /// Given stamps t1 and t2 with t2 earlier, the result is t2.
        /// </summary>
        public DateTime? GetOldestReferenceTime(params SpectralOperationBehavior[] referenceBehaviors)
        {
            DateTime? result = null;
            for (var i = 0; i < SpectrumSources.Count; ++i)
            {
                foreach (var behavior in referenceBehaviors)
                {
                    var compensationBuffer = GetCompensationBuffer(behavior, i);
                    if (compensationBuffer != null && !compensationBuffer.IsEmpty)
                    {
                        if (result.HasValue && (result <= compensationBuffer.StampOfRaw)) continue;

                        result = compensationBuffer.StampOfRaw;
                    }
                }
            }

            return result;
        }
    }
}
