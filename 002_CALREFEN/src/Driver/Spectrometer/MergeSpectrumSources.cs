/*
 * Merges the spectra of several spectrum sources of one measurement channel into one spectrum on a
 * shared wavelength grid, and hands grid building and value combination to a Merge instance. Init
 * must run first: it records which source indexes belong to the channel and rejects two sources
 * that share a known spectral range. It then builds the destination wavelengths from the sources'
 * wavelength arrays. Later calls pick entries from incoming Spectrum arrays by those stored
 * indexes and pass each source's check wavelengths to Merge for optional shift compensation. The
 * sources' metadata and status flags are folded into the merged result, and Reset clears the merge
 * state so Init can run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Driver.Spectrometer
{
    public class MergeSpectrumSources
    {
        /// <summary>
        /// Positions into the caller's spectrum-source collection and Spectrum arrays. Their order
        /// sets the order of the arrays given to Merge, so merge position i stands for source
        /// _indexes[i].
        /// </summary>
        private List<int> _indexes;
        private Merge _merge;
        private SpectralMeasurementChannelType _channelType;
        /// <summary>
        /// Set by Init; when null, CheckInterpolatedNetto treats interpolated result wavelengths as
        /// in use and goes on to the level check.
        /// </summary>
        private IInterpolationSettings _iis = null;

        /// <summary>
        /// Null-safe: 0 before Init or after Reset, which the public methods treat as nothing to
        /// merge.
        /// </summary>
        public int Count => _indexes?.Count ?? 0;

        public double[] MergedWaves { get; private set; }

        /// <summary>
        /// Read without a null check by CheckInterpolatedNetto whenever interpolated wavelengths
        /// are in use.
        /// </summary>
        public IReferenceMeasurementVerificationSettings ReferenceVerification { set; get; } = null;

        public MergeSpectrumSources(SpectralMeasurementChannelType channelType)
        {
            _channelType = channelType;
        }

        public void Reset()
        {
            _indexes = null;
            _merge = null;
            MergedWaves = null;
        }

        public void Init(List<int> indexes, IComposableCollection<ISpectrumSource> ss, double[] mergeWave, bool requireOverlappedWaves, double maxAllowedWavelengthShift, double maxAllowedWavelengthExtrapolation, double checkWavelengthToleranceOrig, double[] destWaves, IInterpolationSettings iis)
        {
            // Stored before the early return, so an empty list leaves Count at 0 and keeps
            // whatever _merge was there before (null after Reset).
            _indexes = indexes;
            _iis = iis;
            if(Count <= 0)
                return;
            if (Count > 1)
            {
                // Checks every pair i<j, e.g. 3 sources give 3 comparisons; two sources that are
                // both UNKNOWN pass, because the check needs the first one's range to be known.
                for(var i = 0; i < Count - 1; i++)
                {
                    for (var j = i + 1; j < Count; j++)
                    {
                        var spectrumSourceIndexI = _indexes[i];
                        var spectrumSourceIndexJ = _indexes[j];
                        if (ss[spectrumSourceIndexI].SpectralRange != SpectralRange.UNKNOWN && ss[spectrumSourceIndexI].SpectralRange == ss[spectrumSourceIndexJ].SpectralRange)
                            throw new ComposableException($"{ss[spectrumSourceIndexI].Name} and {ss[spectrumSourceIndexJ].Name} are both {_channelType} and have an identical spectral range type. Is this intended ?");
                    }
                }
            }

            _merge = new Merge(maxAllowedWavelengthShift, maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);
            var w = new double[Count][];
            for(var i = 0; i < Count; i++)
            {
                var s = ss[_indexes[i]];
                w[i] = s.WavelengthArray;
            }
            // destWaves goes in by ref, and Merge may replace it; the resulting array becomes
            // MergedWaves, the grid for merged spectra and for DetermineRequiredSrcIndexRange.
            _merge.PrepareWavelengths(w, mergeWave, ref destWaves, requireOverlappedWaves);
            MergedWaves = destWaves;
        }

        /// <summary>
        /// Delegates to Merge to take destination info from another channel's merge, so both
        /// instances need a prior Init with sources.
        /// </summary>
        public void GetDestinationInfoFrom(MergeSpectrumSources srcCh)
        {
            _merge.GetDestinationInfoFrom(srcCh._merge);
        }

        /// <summary>
        /// A linear search turns a collection index into a merge position; it returns false with a
        /// null range when the source is not in this channel.
        /// </summary>
        public bool GetPixelRange(int ssIndex, out Merge.PixelRange pixelRange)
        {
            pixelRange = null;
            var index = -1;
            for (var i = 0; i < Count; i++)
                if (_indexes[i] == ssIndex)
                {
                    index = i;
                    break;
                }
            if (index < 0)
                return false;
            pixelRange = _merge.GetPixelRange(index);
            return true; 
        }

        public double[] MergeValuesOnly(Spectrum[] values, bool applyWavelengthShift, out bool unsafeWavelengthDrift, out bool doneWavelengthDrift)
        {
            unsafeWavelengthDrift = false;
            doneWavelengthDrift = false;
            if(Count <= 0)
                return null;
            if(values == null)
                return null;
            // Returns null when every entry is null; otherwise the loop below still returns null
            // as soon as a source of this channel has no spectrum.
            var firstSpectrum = values.FirstOrDefault(x => x != null);
            if(firstSpectrum == null)
                return null;
            var v = new double[Count][];
            var wShiftCheckMeasured = new double?[Count];
            var wShiftCheckOrig = new double?[Count];
            for(var i = 0; i < Count; i++)
            {
                var srcSpec = values[_indexes[i]]; 
                if (srcSpec == null)
                    return null;
                v[i] = srcSpec;
                // The check wavelengths come from the first module meta info and stay null when
                // there is none; with shift disabled, null arrays go to CombineValues instead.
                wShiftCheckOrig[i] = srcSpec.ExtendedInfo?.ListMetaInfoModule.FirstOrDefault()?.CheckWavelengthOrig;
                wShiftCheckMeasured[i] = srcSpec.ExtendedInfo?.ListMetaInfoModule.FirstOrDefault()?.CheckWavelengthCurrent;
            }
            return _merge.CombineValues(v, applyWavelengthShift ? wShiftCheckMeasured : null, applyWavelengthShift ? wShiftCheckOrig : null, out unsafeWavelengthDrift, out doneWavelengthDrift);
        }

        /// <summary>
        /// Changes the tolerances of the existing Merge without rebuilding the wavelength grid, so
        /// Init must have created _merge.
        /// </summary>
        public void RefreshWaveTraceTolerances(double maxAllowedWavelengthShift, double maxAllowedWavelengthExtrapolation, double checkWavelengthToleranceOrig)
        {
            _merge.RefreshWaveTraceTolerances(maxAllowedWavelengthShift, maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);
        }

        public Spectrum MergeAndCheckInterpolatedNetto(Spectrum[] lastProcessedStep, Spectrum[] nettoValuesToCheck, bool applyWavelengthShift, out bool nettoOk)
        {
            var mergedSpectrum = MergeWithFlags(lastProcessedStep, applyWavelengthShift);
            // The check counts as passed when no merged spectrum was produced; its merged netto
            // values are discarded.
            nettoOk = mergedSpectrum == null || CheckInterpolatedNetto(nettoValuesToCheck, mergedSpectrum.ExtendedInfo, applyWavelengthShift, out var nettoRed);
            return mergedSpectrum;
        }

        public bool CheckInterpolatedNetto(Spectrum[] nettoValuesToCheck, SpectrumInformation info, bool applyWavelengthShift, out double[] mergedValues)
        {
            mergedValues = MergeValuesOnly(nettoValuesToCheck, applyWavelengthShift, out var unsafeWavelengthDrift, out var doneWavelengthDrift);
            // Nothing merged (no sources or a missing spectrum) counts as a pass.
            if (mergedValues == null)
                return true;
            if (unsafeWavelengthDrift && info != null)
            {
                info.SetUnsafeFlag(info.OperationBehaviour,
                    SpectralStatusFlags.Unsafe_WaveTrace);
            }
            if (!(_iis?.UseInterpolatedResultWavelengths ?? true) || !ReferenceVerification.VerifyNettoSignalLevel)
                return true; // not need to check negative netto

            // Compares each merged value with the critical level for the same destination index,
            // e.g. values [5, 0.5] with levels [1, 1] fail at index 1.
            var nettoOk = !mergedValues.Where((t, i) => t < _merge.DestCriticalNettoSignalInInterpolRange[i]).Any();
            if (!nettoOk)
                if (info != null)
                {
                    // A low netto is flagged only for the internal maximum reference behaviour, or
                    // for transmission on the main channel; in other cases it is accepted. With
                    // info null the failure is returned unchanged.
                    if (info.OperationBehaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern ||
                        ((_channelType == SpectralMeasurementChannelType.ChannelMain) &&
                         (info.OperationBehaviour == SpectralOperationBehavior.Transmission)))
                    {
                        info.SetUnsafeFlag(info.OperationBehaviour,
                            SpectralStatusFlags.Unsafe_NettoTooLowInInterpolationRange);
                    }
                    else
                    {
                        nettoOk = true;
                    }
                }
            return nettoOk;
        }

        private Spectrum MergeWithFlags(Spectrum[] lastProcessedStep, bool applyWavelengthShift)
        {
            if (Count == 0)
                return null;

            if(Count <= 0)
                return null;

            // Metadata starts from the first source's info, or from a new one with its timestamp.
            // The result takes the earliest timestamp and OR-ed execution steps. Unsafe and
            // invalid flags from all sources are carried over. OperationBehaviour comes from the
            // last source that has info, and Type comes from the last source.
            var s1 = lastProcessedStep[_indexes[0]];
            if(null == s1)
                return null;
            var timestamp = s1.TimeStamp;
            var si = s1.ExtendedInfo != null ? s1.ExtendedInfo.Clone() : new SpectrumInformation(timestamp);
            si.CheckCorrectness();

            var executionSteps = ModuleCompensationFlags.None;
            var sumDist = 0;
            var sumCount = 0;
            var destSpectrumType = SpectrumType.Unknown;
            var sl = new SpectralArgument[Count];
            var wShiftCheck = new double?[Count];
            var wShiftCheckOrig = new double?[Count];
            for(var i = 0; i < Count; i++)
            {
                var s = lastProcessedStep[_indexes[i]];
                if(null == s)
                    return null;
                sl[i] = s;
                if(timestamp > s.TimeStamp)
                    timestamp = s.TimeStamp;
                if(s.ExtendedInfo != null)
                {
                    s.ExtendedInfo.CheckCorrectness();
                    executionSteps |= s.ExtendedInfo.ExecutionStep;
                    if(s.ExtendedInfo.IsUnsafe)
                        s.ExtendedInfo.CopyUnsafeFlags(si);
                    if (s.ExtendedInfo.IsInvalid)
                        s.ExtendedInfo.CopyInvalidFlags(si);
                    si.OperationBehaviour = s.ExtendedInfo.OperationBehaviour;
                    if (s.ExtendedInfo.DistanceInMm.HasValue)
                        if (s.ExtendedInfo.DistanceInMm.Value > 0)
                        {
                            sumDist += s.ExtendedInfo.DistanceInMm.Value;
                            sumCount++;
                        }
                    wShiftCheckOrig[i] = s.ExtendedInfo.ListMetaInfoModule.FirstOrDefault()?.CheckWavelengthOrig;
                    wShiftCheck[i] = s.ExtendedInfo.ListMetaInfoModule.FirstOrDefault()?.CheckWavelengthCurrent;
                    si.AddModuleMetaInfos(s.ExtendedInfo);
                    si.AddLampMetaInfos(s.ExtendedInfo);
                    si.AddHeadMetaInfos(s.ExtendedInfo);
                }
                destSpectrumType = s.Type;
            }
            var destValues = _merge.CombineValues(sl, applyWavelengthShift ? wShiftCheck : null, applyWavelengthShift ? wShiftCheckOrig : null, out var unsafeWavelengthDrift, out var doneWavelengthDrift);
            si.SourceType = _channelType;
            if(doneWavelengthDrift)
                executionSteps |= ModuleCompensationFlags.InterpolateFlatAreas;
            si.ExecutionStep = executionSteps | ModuleCompensationFlags.Interlink;

            // With shift applied, unsafe drift turns into Invalid_General (with Unsafe_WaveTrace
            // cleared) when the behaviour is unknown, and into Unsafe_WaveTrace otherwise. Without
            // shift, both flags are cleared even when copied from sources.
            if (applyWavelengthShift)
            {
                if (unsafeWavelengthDrift)
                {
                    if (si.OperationBehaviour == SpectralOperationBehavior.UnknownBehaviour)
                    {
                        si.SetInvalidFlag(si.OperationBehaviour,
                            SpectralStatusFlags.Invalid_General);
                        si.ClearUnsafeInvalidFlag(SpectralStatusFlags.Unsafe_WaveTrace);
                    }
                    else
                    {
                        si.SetUnsafeFlag(si.OperationBehaviour,
                            SpectralStatusFlags.Unsafe_WaveTrace);
                    }
                }
            }
            else
            {
                si.ClearUnsafeInvalidFlag(SpectralStatusFlags.Invalid_General |
                                          SpectralStatusFlags.Unsafe_WaveTrace);
            }
            si.CheckCorrectness();

            // Only positive distances are averaged, by integer division: 300 and 301 give 300.
            if(sumCount > 0)
                si.DistanceInMm = sumDist / sumCount;
            else
                si.DistanceInMm = null;

            return new Spectrum(destValues, MergedWaves) {ExtendedInfo = si, Type = destSpectrumType, TimeStamp = timestamp};
        }

        /// <summary>
        /// Finds the source pixels that bracket the destination span this source covers, widened by
        /// one pixel on each side. For example, wv=[400,410,420,430] with wStart=415 and wEnd=425:
        /// the forward scan stops at 420 and steps back to index 1, the backward scan stops at 420
        /// and steps up to index 3.
        /// </summary>
        public bool DetermineRequiredSrcIndexRange(int ssIndex, out int indexStart, out int indexEnd, double criticalNettoSignalInInterpolRange)
        {
            indexStart = -1;
            indexEnd = -1;
            var indexMerge = _indexes?.IndexOf(ssIndex) ?? -1;
            if (indexMerge < 0)
                return false;
            var pr = _merge.GetPixelRange(indexMerge);
            // Set before the range check, so it is stored even when the method then returns false.
            pr.CriticalNettoSignalInInterpolRange = criticalNettoSignalInInterpolRange;
            if(pr.DestStartIndex < 0 || pr.DestEndIndex < 0)
                return false;
            var wStart = MergedWaves[pr.DestStartIndex];
            var wEnd = MergedWaves[pr.DestEndIndex];
            var wv = pr.SrcWaves;
            if (wv.Length != 0)
            {
                if (wStart <= wv[0])
                    indexStart = 0;
                else
                {
                    indexStart = 0;
                    while (indexStart < (wv.Length - 1))
                    {
                        if (wv[indexStart] > wStart)
                            break;
                        indexStart++;
                    }
                    indexStart--;
                }
                if (wEnd >= wv[wv.Length - 1])
                    indexEnd = wv.Length - 1;
                else
                {
                    indexEnd = wv.Length - 1;
                    while (indexEnd >= 0)
                    {
                        if (wv[indexEnd] < wEnd)
                            break;
                        indexEnd--;
                    }
                    indexEnd++;
                }
            }
            else
            {
                // An empty source grid gives the empty range 0..-1.
                indexStart = 0;
                indexEnd = -1;
            }

            // Runs only on the success path; it refreshes Merge's per-destination critical levels
            // that CheckInterpolatedNetto reads.
            _merge.PrepareCriticalNettoSignalInInterpolRangeValues();
            return true;
        }

        public List<Merge.PixelRange> UsedPixelRanges()
        {
            // A new list holding the ranges in Merge's ArrayOrder; it stays empty when no sources
            // were set.
            var l = new List<Merge.PixelRange>();
            if(Count > 0)
                l.AddRange(_merge.ArrayOrder);
            return l;
        }
    }
}
