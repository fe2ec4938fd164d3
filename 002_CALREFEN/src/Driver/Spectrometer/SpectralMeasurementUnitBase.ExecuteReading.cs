/*
 * Runs one spectral reading and keeps the stored dark and bypass reference spectra current.
 * ExecuteReading chooses a path by trigger mode, holds the connection-reset lock and the reading
 * lock, and calls ExecuteReadingInternal. That method steps the action groups through
 * ExecuteReadingCore. Under the reference-check lock it then switches and compensates source
 * results, and merges and normalizes them when net signal rate is requested. It finally publishes
 * the last reflection, transmission and irradiance spectra as status values.
 * EvaluateBestInternalMax and EvaluateBestDark decide whether a newly measured bypass maximum or
 * dark spectrum should replace the one held in a compensation buffer.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Common;

namespace CALREFEN.Driver.Spectrometer
{
  public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase,
    ISpectralMeasurementUnit, ITimeStampSynchronize, IExternalReferenceVerificationSettings,
    IInternalReferenceVerificationSettings, ISpectralExternalReferenceMeasurementSettings,
    IBasicExternalReferenceMeasurementSettings, IReferenceMeasurementVerificationSettings,
    IInternalReferenceMeasurementRefreshTemperatures,
    IRemoveHardwareSpecificData
  {
    #region Private Properties/Methods 

    /// <summary>
    /// If any group throws, every group is reset before the exception is rethrown, so no group is
    /// left partway through its sequence for the next reading.
    /// </summary>
    private bool ExecuteReadingCore()
    {
      ActionCommandState scanState = ActionCommandState.Undefined;
      bool anyGroupAborted = false;
      try
      {
        foreach (var actionGroup in _actionGroups)
        {
          // Resetting first makes each reading start the group's command sequence from the
          // beginning.
          actionGroup.Reset();
          do
          {
            // Incremented once before every Do call, so it counts the Do calls made since the
            // Reset above.
            actionGroup.DestinationSpectrumSourceResultActionCommandState++;
            scanState = actionGroup.Do();
          } while (scanState != ActionCommandState.Finished && scanState != ActionCommandState.Aborted);
          // The |= keeps the remaining groups running after one aborts, while still remembering
          // that an abort happened.
          anyGroupAborted |= scanState == ActionCommandState.Aborted;
        }
      }
      catch (Exception)
      {
        // This resets groups that were never reached as well as the one that failed.
        foreach (var actionGroup in _actionGroups)
        {
          actionGroup.Reset();
        }

        throw;
      }

      // Every group runs its loop to the end; the reading fails if any of them ended Aborted.
      if (anyGroupAborted)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns the ceiling of the first Distance-type numerical value, for example 12.1 gives 13
    /// and 12.0 gives 12. It returns null when no such channel data exists.
    /// </summary>
    static int? GetFirstDistance(ChannelScan allRequestedResults)
    {
      foreach (var s in allRequestedResults.OfType<NumericalChannelData>().Where(num => num.NumericalMeasurementType == NumericalMeasurementType.Distance))
      {
        return (int)System.Math.Ceiling(s.Data);
      }

      return null;
    }

    #endregion 

    #region Data reception (to channel)

    /// <summary>
    /// Executes one reading. Manages reference checks which cannot be easily wrapped. 
    /// </summary>
    private ChannelScan ExecuteReadingInternal(ActionPosition currentPosition)
    {
      if (!AvailableOperationBehavior.Contains(OperationBehaviour))
        throw new ProgrammableChannelException(UniqueID,
          $"{OperationBehaviour.ToString().Localize()} not supported".Localize(), Name);

      //Check if a time resychronization is required
      if (OperationBehaviour == SpectralOperationBehavior.DarkMeasurementBehaviour)
      {
        // A time sync is forced when none has happened yet or when at least one day has passed
        // since the last one. When the stamp is null the difference is null and the >= test is
        // false, which is why HasValue is checked separately.
        var now = DateTime.UtcNow;
        var timeSpan = now - _lastSynchronizeTimeUtc;
        if (!_lastSynchronizeTimeUtc.HasValue || timeSpan >= TimeSpan.FromDays(1))
          SynchronizeTime();
      }


      var allRequestedResults = new ChannelScan(UniqueID, Name);

      BetweenResetResultsAndStartMeasurement(allRequestedResults, currentPosition);

      // On failure the lock block below still switches results and runs the end hook, then returns
      // early with whatever the hooks added.
      bool success = ExecuteReadingCore();

      // This lock serializes result switching and compensation with any other code that locks
      // _referenceCheckLock, so references are not replaced while this reading is being
      // compensated.
      lock (_referenceCheckLock)
      {
        foreach (SpectralSpectrumSource sss in SpectrumSources.OfType<SpectralSpectrumSource>())
        {
          // Results are switched before compensation and before Result is read for the sample
          // event below.
          sss.SwitchResult();
        }

        BetweenEndMeasurementAndAddResults(allRequestedResults, currentPosition);
        if (!success) //Problem! -> no more data!
          return allRequestedResults;

        ModuleCompensationFlags moduleCompensationFlags;
        ModuleResultFlags moduleResultFlags;
        // The returned behaviour is reused below to pick the compensation buffers for the
        // additional numerical results and for merging and normalization.
        SpectralOperationBehavior conventionalBehaviour =
          CompensateSpectrumSourcesAndAddResults(allRequestedResults, out moduleCompensationFlags, out moduleResultFlags);

        if (OperationBehaviour == SpectralOperationBehavior.SampleMeasurementBehaviour)
        {
          //Channel-Data PushSampleMeasurement event ("RawData") Fire Event ...
          SpectralChannelData[] spSig = SpectrumSources.OfType<SpectralSpectrumSource>().Select(x => x.Result).ToArray();
          // Raw data is pushed only when there is at least one spectral source and every one of
          // them has a result.
          if (spSig.Any() && (spSig.All(x => x != null)))
            PushSampleMeasurement(spSig);
        }

        if (AdditionalNumericalResultProvider != null)
        {
          // Sources that share a buffer contribute it only once.
          List<ModuleCompensationBuffer> compSignal = GetCompensationBuffersForLastResult(conventionalBehaviour);
          AdditionalNumericalResultProvider.AppendResultsForAdditionalSpectrumSourceValues(allRequestedResults,
            compSignal);
        }

        // The flags are passed by ref and may be changed, so the NettoSignalRate test below sees
        // the adjusted flags.
        CheckRequestedCompensationsConsistencyForNormalization(ref moduleCompensationFlags);

        if (moduleCompensationFlags.HasFlag(ModuleCompensationFlags.NettoSignalRate))
        {
          MergeSpectrumSourcesAndAddResults(allRequestedResults, conventionalBehaviour, moduleCompensationFlags,
            moduleResultFlags);
          NormalizeAndAddResults(allRequestedResults, conventionalBehaviour, moduleCompensationFlags,
            moduleResultFlags);
        }

        allRequestedResults.AddSpectrumMetaInfosAndSortModuleInfos(this); //Add Spectrum Meta Information

        AdditionalNumericalResultProvider?.UpdateSpectrumMetainfoWithConfiguredNumericalInputs(allRequestedResults);
      }

      if (_reflectionResultChannelStatusValueDescription != null)
      {
        // The last spectrum of the matching type wins. When there is none, the status value keeps
        // its previous content.
        Spectrum s = allRequestedResults.GetSpectralChannelDataArray().Where(scd => scd.Data.ExtendedInfo.SourceType == SpectralMeasurementChannelType.Reflection).LastOrDefault()?.Data;
        if (s != null)
          SetStatusValue(_reflectionResultChannelStatusValueDescription, s, true);
      }

      if (_transmissionResultChannelStatusValueDescription != null)
      {
        Spectrum s = allRequestedResults.GetSpectralChannelDataArray().Where(scd => scd.Data.ExtendedInfo.SourceType == SpectralMeasurementChannelType.Transmission).LastOrDefault()?.Data;
        if (s != null)
          SetStatusValue(_transmissionResultChannelStatusValueDescription, s, true);
      }

      if (_emissionResultChannelStatusValueDescription != null)
      {
        Spectrum s = allRequestedResults.GetSpectralChannelDataArray().Where(scd => scd.Data.ExtendedInfo.SourceType == SpectralMeasurementChannelType.Irradiance).LastOrDefault()?.Data;
        if (s != null)
          SetStatusValue(_emissionResultChannelStatusValueDescription, s, true);
      }

      // Reached only on the success path; the early return after a failed core run skips this
      // check and the status updates.
      if (allRequestedResults.OfType<SpectralChannelData>().Count() == 0)
      {
        throw new ProgrammableChannelException(UniqueID,
          "No spectrum results available. Please check operation behaviour mapping.", Name);
      }

      return allRequestedResults;
    }

    protected virtual ChannelScan ExecuteReading()
    {
      ChannelScan result = null;
      switch (TriggerMode)
      {
        case TriggerMode.None:
        case TriggerMode.Hardware:
        case TriggerMode.PlaterecognitionWithInterval:
        case TriggerMode.PlaterecognitionWithHardwareTrigger:
          // BlockWhileConnectionReset reports whether it acquired _connectionResetLockObject, and
          // the finally releases it only in that case. The connection-reset lock is always taken
          // before the reading lock.
          bool connectionResetLocked = BlockWhileConnectionReset();
          try
          {
            lock (ExecuteReadingInternalLockObject)
            {
              result = ExecuteReadingInternal(null);
            }
          }
          finally
          {
            if (connectionResetLocked)
              Monitor.Exit(_connectionResetLockObject);
          }
          break;

        // Software trigger: a reading is driven by the oldest queued subscription message.
        case TriggerMode.Software:
          bool waitForMessage = false;
          lock (SubscriptionMessageListLockObject)
          {
            // The event is reset while the list lock is held, so a message added after this check
            // still sets it and ends the wait.
            if (SubscriptionMessageList.Count == 0)
            {
              waitForMessage = true;
              SubscriptionMessageReceivedEvent.Reset();
            }
            else if (SubscriptionMessageList.Count > 1)
            {
              Logger.Warning("SpectralMeasurementUnitBase",
                $"Measurement Unit '{Name}' with {SubscriptionMessageList.Count} pending subscription messages. Possible system overload!");
            }
          }

          if (waitForMessage)
          {
            // Waits in 10 ms slices so that a cancellation request stops the wait promptly.
            while (!IsCancellationPending && !SubscriptionMessageReceivedEvent.WaitOne(10))
            {
            }
          }

          if (!IsCancellationPending)
          {
            SubscriptionMessage message = null;
            lock (SubscriptionMessageListLockObject)
            {
              // The oldest message is removed whatever its type. A message that does not carry
              // positional data is consumed without a reading, and the result stays null.
              if (SubscriptionMessageList.Count > 0)
                message = SubscriptionMessageList.First();
              if (message != null)
                SubscriptionMessageList.Remove(message);
            }

            if (message != null && message.Type == MessageType.PositionData)
            {
              if (message.Data is PositionalChannelData positionalData)
              {
                // A message without position data is measured at a default ActionPosition.
                ActionPosition currentPosition = positionalData.Data ?? new ActionPosition();
                if (currentPosition != null)
                {
                  bool locked = BlockWhileConnectionReset();
                  try
                  {
                    lock (ExecuteReadingInternalLockObject)
                    {
                      result = ExecuteReadingInternal(currentPosition);
                    }
                  }
                  finally
                  {
                    if (locked)
                      Monitor.Exit(_connectionResetLockObject);
                  }

                  // The positional data that triggered the reading is appended to the scan.
                  result?.Add(positionalData);
                }
                else
                {
                  DateTime now = CalrefenDateTime.Now;
                  Logger.Error("SpectralMeasurementUnitBase",
                    $"CurrentActionPosition null on channel {Name} [{now}:{now.Millisecond}]");
                }
              }
            }
          }
          break;
      }

      // Null when cancelled, when no usable message was found, or for a trigger mode not handled
      // above.
      return result;
    }

    /// <summary>
    /// Used only for bypass sources in wavelength or field verification. If the bypass maximum
    /// spectrum lies closer in time to the sample's raw spectrum than the current bypass check
    /// spectrum does, it is copied into the check buffer. Returns true when that copy is made.
    /// </summary>
    public static bool EvaluateBestInternalMax(SpectralOperationBehavior refToCheck,
      SpectrumSourceCompensation ssBypassCompensation, SpectrumSourceCompensation ssSampleCompensation)
    {
      // Only bypass sources, a present sample compensation, and the maximum or minimum reference
      // behaviour qualify; every other case returns false without changes.
      if (ssBypassCompensation.SpectrumSource.SpectralType != SpectralMeasurementChannelType.Bypass)
        return false;
      if (ssSampleCompensation == null)
        return false;
      if (refToCheck != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour &&
          refToCheck != SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
        return false;

      // The internal maximum buffer must hold data to serve as the candidate spectrum.
      var bypassBuf = ssBypassCompensation.GetCompensationBuffer(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);
      if (bypassBuf?.IsEmpty ?? true)
        return false;
      var bypassV2Chk = ssBypassCompensation.GetCompensationBuffer(refToCheck);

      if (bypassV2Chk == null)
        return false;

      var bestEmi = bypassBuf.RawSpectrum;
      bool isBestAkt;

      // A check buffer with no raw spectrum yet always takes the candidate.
      if (bypassV2Chk.Raw.Buffer == null)
      {
        isBestAkt = true;
      }
      else
      {
        var sampleV2Chk = ssSampleCompensation.GetCompensationBuffer(refToCheck);

        if (!sampleV2Chk.IsEmpty)
        {
          // Example: sample raw at 1000 ms, candidate at 990 ms and current check spectrum at 950
          // ms give 10 < 50, so the candidate is copied. On a tie the current spectrum is kept.
          TimeSpan dtBestTstSamRaw = sampleV2Chk.StampOfRaw - bestEmi.TimeStamp;
          TimeSpan dtAktTstSamRaw = sampleV2Chk.StampOfRaw - bypassV2Chk.StampOfRaw;
          isBestAkt = System.Math.Abs(dtBestTstSamRaw.TotalMilliseconds) < System.Math.Abs(dtAktTstSamRaw.TotalMilliseconds);
        }
        else
        {
          // Without a sample spectrum to compare against, the current check spectrum stays.
          isBestAkt = false;
        }
      }

      if (isBestAkt)
      {
        bypassV2Chk.SetSpectrum(bestEmi);
      }

      return isBestAkt;
    }
    #endregion

    #region Public Reference Handling Helper Methods

    /// <summary>
    /// Index i assumes SpectrumSourceCompensationList is ordered like SpectrumSources.
    /// </summary>
    private List<ModuleCompensationBuffer> GetCompensationBuffersForLastResult(
      SpectralOperationBehavior opBeh)
    {
      List<ModuleCompensationBuffer> buffers = new List<ModuleCompensationBuffer>();
      for (int i = 0; i < SpectrumSources.Count; i++)
      {
        ModuleCompensationBuffer buf = _compensationInfo.SpectrumSourceCompensationList[i].GetCompensationBuffer(opBeh);

        if (!buffers.Contains(buf))
          buffers.Add(buf);
      }
      return buffers;
    }

    /// <summary>
    /// Looks up the source by reference equality and returns a saved copy of the requested
    /// reference from its compensation entry. An unknown source throws DataServiceException.
    /// </summary>
    public Spectrum GetReference(ISpectrumSource ss, ReferenceBufferIndex referenceType)
    {
      int i;
      for (i = 0; i < SpectrumSources.Count; i++)
      {
        if (SpectrumSources[i] == ss)
          break;
      }

      if (i >= SpectrumSources.Count)
        throw new DataServiceException("Invalid spectrum source");

      return _compensationInfo.SpectrumSourceCompensationList[i].GetSpectrumCopyToSave4Cycle(referenceType, null, out bool _);
    }

    #endregion 

    #region Private Methods
    /// <summary>
    /// Decides whether newDark replaces the dark spectrum of the buffer for
    /// behaviourOfBuffer2Check, and returns true when it does. The decision sets one of three
    /// outcomes: unconditional replacement with a result reset, replacement by time proximity, or
    /// direct replacement.
    /// </summary>
    private static bool EvaluateBestDark(SpectralOperationBehavior behaviourOfBuffer2Check, SpectralOperationBehavior measuredBehaviour,
      SpectrumSourceCompensation ssComp, Spectrum newDark, bool useNettoSignalrate, bool useNettoSignal, bool supportsInternalMaximumReference)
    {
      // The dark buffer itself is never updated here.
      if (behaviourOfBuffer2Check == SpectralOperationBehavior.DarkMeasurementBehaviour)
        return false;

      ModuleCompensationBuffer cpb = ssComp.GetCompensationBuffer(behaviourOfBuffer2Check);
      if (cpb == null || newDark == null)
        return false;

      // First throws when ExtendedInfo exists but lists no module. mi is used only when
      // ExtendedInfo is present.
      ModuleInformation mi = newDark.ExtendedInfo?.ListMetaInfoModule.First();

      // Without extended info the buffer's own integration time is used, so every integration-time
      // tolerance test below passes.
      double darkIntegTime = (newDark.ExtendedInfo != null) ? mi.IntegTimeMs : cpb.LastIntegrationTimeMs;

      // A measurement counts as bypass here when the dark behaviour was measured.
      bool measureIsBypass = measuredBehaviour == SpectralOperationBehavior.DarkMeasurementBehaviour;
      bool oldValid = cpb.Dark != null;
      bool bestValid = cpb.Raw.Buffer != null;
      // The sample and internal maximum buffers are the bypass-type buffers being checked.
      bool isBypass2Check = behaviourOfBuffer2Check == SpectralOperationBehavior.SampleMeasurementBehaviour ||
                            behaviourOfBuffer2Check == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;

      bool unconditional = false;
      bool magnitude = false;
      bool time = false;

      if (oldValid)
      {
        if (bestValid)
        {
          if (measureIsBypass)
          {
            if (isBypass2Check)
            {
              unconditional = true;
              magnitude = true;
            }
            else
            {
              // With matching integration times, the choice between old and new dark is made on
              // time below. Otherwise the dark is replaced directly only for net signal without
              // net signal rate.
              if (System.Math.Abs(darkIntegTime - cpb.LastIntegrationTimeMs) <= MaxAllowedIntegTimeDifference)
              {
                time = true;
              }
              else
              {
                if (!useNettoSignalrate && useNettoSignal)
                {
                  magnitude = true;
                }
              }
            }
          }
          else
          {
            if (isBypass2Check)
            {
              if (System.Math.Abs(darkIntegTime - cpb.LastIntegrationTimeMs) <= MaxAllowedIntegTimeDifference)
              {
                // With matching integration times, the dark is replaced only when it is a
                // different instance from the stored one.
                magnitude = cpb.Dark != newDark;
              }
            }
            else
            {
              if (System.Math.Abs(darkIntegTime - cpb.LastIntegrationTimeMs) <= MaxAllowedIntegTimeDifference)
              {
                time = true;
              }
            }
          }
        }
        else
        {
          // A stored dark without a raw spectrum is always replaced.
          magnitude = true;
        }
      }
      else
      {
        if (bestValid)
        {
          if (System.Math.Abs(darkIntegTime - cpb.LastIntegrationTimeMs) <= MaxAllowedIntegTimeDifference)
          {
            magnitude = true;
          }
          else
          {
            // With differing integration times and no stored dark, the dark is replaced only for
            // net signal when the measurement was a bypass measurement.
            if (useNettoSignal)
            {
              magnitude = measureIsBypass;
            }
          }
        }
        else
        {
          // With neither a dark nor a raw spectrum stored, the new dark is taken.
          magnitude = true;
        }
      }

      if (unconditional)
      {
        // The buffer's results are reset before the new dark is stored.
        cpb.ResetResults();
        magnitude = true;
      }
      else if (time)
      {
        // Example: raw at 5000 ms, new dark at 4980 ms and old dark at 4900 ms give 20 < 100, so
        // the new dark replaces the old one.
        TimeSpan dtBestStampOfRawToDarkStampOfRaw = cpb.StampOfRaw - newDark.TimeStamp;
        TimeSpan dtBestStampOfRawToOldStampOfRaw = cpb.StampOfRaw - cpb.Dark.TimeStamp;

        magnitude = System.Math.Abs(dtBestStampOfRawToDarkStampOfRaw.TotalMilliseconds) <
                    System.Math.Abs(dtBestStampOfRawToOldStampOfRaw.TotalMilliseconds);
      }

      if (magnitude)
      {
        cpb.Dark = newDark;
      }

      return magnitude;
    }
    #endregion
  }
}
