/*
 * Merges spectra from several calculation sources onto one destination wavelength grid, one
 * channel type at a time. The constructor sorts the sources by type (reflection, transmission,
 * bypass, emission) into nested SpectralTypeMerger objects. Each of these holds the indices of its
 * sources in CalculationSources plus a Merge engine. The constructor then builds the destination
 * grid from them. Later calls such as MergeAndInterpolate, CalculateCriticalNettoSignalLevel and
 * GetPixelRange use these index lists to pick matching entries from caller lists ordered like
 * CalculationSources. They also read per-source pixel ranges from the Merge engines.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Core;
using CALREFEN.Math.Compensation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer
{
    public class CalculationMerger
    {
        #region SpectralTypeMerger
        /// <summary>
        /// Groups the sources of one channel type. ListIndex maps merge position i to the source's
        /// index in CalculationSources, and that same position i is what the code passes to
        /// Merger.GetPixelRange.
        /// </summary>
        private class SpectralTypeMerger
        {
            public List<int> ListIndex { get; private set; }
            public SpectralMeasurementChannelType SpectralType { get; private set; }
            /// <summary>
            /// The wavelength bounds start at opposite extremes, so the first added source sets
            /// both.
            /// </summary>
            public double MinWave { get; private set; } = double.MaxValue;
            public double MaxWave { get; private set; } = double.MinValue;
            public Merge Merger { get; private set; }
            public bool IsEmpty
            {
                get
                {
                    // ListIndex is always created in the constructor, so this is true exactly when
                    // no source has been added.
                    return ListIndex?.Count == 0;
                }
            }

            public SpectralTypeMerger(SpectralMeasurementChannelType spectralType, double maxAllowedWavelengthShift,
                double maxAllowedWavelengthExtrapolation, double checkWavelengthToleranceOrig)
            {
                SpectralType = spectralType;
                ListIndex = new List<int>();
                Merger = new Merge(maxAllowedWavelengthShift, maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);
            }

            public void RefreshWaveTraceTolerances(double maxAllowedWavelengthShift,
                 double maxAllowedWavelengthExtrapolation, double checkWavelengthToleranceOrig)
            {
                Merger?.RefreshWaveTraceTolerances(maxAllowedWavelengthShift, maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);
            }

            public void AddCalculationSource(CalculationSource source, int index)
            {
                ListIndex.Add(index);
                double waveStart = source.Wavelengths.First();
                double waveEnd = source.Wavelengths.Last();
                // Both ends are tested against both bounds, so ascending and descending wavelength
                // arrays work alike. For example, a source running 900 → 400 yields MinWave 400
                // and MaxWave 900. First and Last throw on an empty wavelength array.
                if (waveStart < MinWave) MinWave = waveStart;
                if (waveEnd < MinWave) MinWave = waveEnd;
                if (waveStart > MaxWave) MaxWave = waveStart;
                if (waveEnd > MaxWave) MaxWave = waveEnd;
            }

            public double[][] GetWavelengthsToMerge(List<CalculationSource> listSources)
            {
                int len = ListIndex.Count;
                var waveToMerge = new double[len][];
                for (int i = 0; i < len; i++)
                {
                    // Output order follows ListIndex, so element i belongs to merge position i;
                    // GetSpectraToMerge keeps the same order.
                    waveToMerge[i] = listSources[ListIndex[i]].Wavelengths;
                }
                return waveToMerge;
            }

            public Spectrum[] GetSpectraToMerge(List<Spectrum> listSpectra)
            {
                int len = ListIndex.Count;
                var spectra = new Spectrum[len];
                for (int i = 0; i < len; i++)
                {
                    spectra[i] = listSpectra[ListIndex[i]];
                }
                return spectra;
            }
        } 
        #endregion

        /// <summary>
        /// One merger per supported channel type; all four exist even when a type has no sources,
        /// and IsEmpty tells them apart.
        /// </summary>
        private readonly SpectralTypeMerger _mergeReflexion;
        private readonly SpectralTypeMerger _mergeTransmission;
        private readonly SpectralTypeMerger _mergeBypass;
        private readonly SpectralTypeMerger _mergeEmission;

        public List<CalculationSource> CalculationSources { get; private set; }

        /// <summary>
        /// Taken from the first source only; null when there are no sources.
        /// </summary>
        public IReferenceMeasurementVerificationSettings ReferenceVerification =>
            CalculationSources?.FirstOrDefault()?.ReferenceVerification;

        public bool DoInterpol { get; private set; }
        private double _waveStart;
        private double _waveEnd;
        private readonly double _waveStep;
        private double[] _destWavelengths;
        public double[] DestWavelengths => _destWavelengths;
        public bool HasReflection => !_mergeReflexion.IsEmpty;
        public bool HasTransmission => !_mergeTransmission.IsEmpty;
        public bool HasBypass => !_mergeBypass.IsEmpty;
        /// <summary>
        /// Passed unchanged to every PrepareWavelengths call when the grid is built.
        /// </summary>
        public double[] WaveCut { get; private set; }

        public CalculationMerger(List<CalculationSource> calculationSources, bool doInterpol,
            double waveStart, double waveEnd, double waveStep, double[] waveCut, double maxAllowedWavelengthShift,
            double maxAllowedWavelengthExtrapolation, double checkWavelengthToleranceOrig)
        {
            CalculationSources = calculationSources;
            DoInterpol = doInterpol;
            // Start and end are swapped if given in reverse order, and the step is made positive,
            // so grid building always walks upward.
            _waveStart = System.Math.Min(waveStart, waveEnd);
            _waveEnd = System.Math.Max(waveStart, waveEnd);
            _waveStep = System.Math.Abs(waveStep);
            WaveCut = waveCut;
            _mergeReflexion = new SpectralTypeMerger(SpectralMeasurementChannelType.Reflection, maxAllowedWavelengthShift,
                maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);
            _mergeTransmission = new SpectralTypeMerger(SpectralMeasurementChannelType.Transmission, maxAllowedWavelengthShift,
                maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);
            _mergeBypass = new SpectralTypeMerger(SpectralMeasurementChannelType.Bypass, maxAllowedWavelengthShift,
                maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);
            _mergeEmission = new SpectralTypeMerger(SpectralMeasurementChannelType.Emission, maxAllowedWavelengthShift,
                maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);

            // Splitting must run first, because BuildDestinationWavelengths reads each merger's
            // IsEmpty, MinWave and MaxWave.
            SplitCalculationSourcesIntoSpectralTypes();
            BuildDestinationWavelengths();
        }

        /// <summary>
        /// Forwards new tolerances to all four Merge engines without rebuilding the destination
        /// grid.
        /// </summary>
        public void RefreshWaveTraceTolerances(double maxAllowedWavelengthShift,
             double maxAllowedWavelengthExtrapolation, double checkWavelengthToleranceOrig)
        {
            _mergeReflexion?.RefreshWaveTraceTolerances(maxAllowedWavelengthShift, maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);
            _mergeTransmission?.RefreshWaveTraceTolerances(maxAllowedWavelengthShift, maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);
            _mergeBypass?.RefreshWaveTraceTolerances(maxAllowedWavelengthShift, maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);
            _mergeEmission?.RefreshWaveTraceTolerances(maxAllowedWavelengthShift, maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);
        }

        public Spectrum MergeAndInterpolate(List<Spectrum> listSrc, SpectralMeasurementChannelType spectralType, bool applyWavelengthShift)
        {
            SpectralTypeMerger merger = GetMerger(spectralType);
            // listSrc is indexed by the same positions as CalculationSources. A type with no
            // sources, or any missing spectrum, makes the method return null.
            var spectra = merger.GetSpectraToMerge(listSrc);
            if (spectra != null && spectra.Length == 0)
                return null;

            if (spectra.Any(x => x == null)) return null;

            // taking the wavelength check of the first module metainfo
            Nullable<double>[] checkWaveOrig = new Nullable<double>[spectra.Length];
            Nullable<double>[] checkWaveCurrent = new Nullable<double>[spectra.Length];
            // Sources whose info has no module meta info leave null entries in both check arrays.
            for (int i = 0; i < spectra.Length; i++)
            {
                var metaInfoWave = spectra[i].ExtendedInfo.ListMetaInfoModule.FirstOrDefault();
                if (metaInfoWave != null)
                {
                    checkWaveOrig[i] = metaInfoWave.CheckWavelengthOrig;
                    checkWaveCurrent[i] = metaInfoWave.CheckWavelengthCurrent;
                }
            }

            var interplateMerger = merger.Merger;

            // The check wavelengths are passed only when applyWavelengthShift is set; otherwise
            // the Merge engine receives null for both.
            double[][] merged = interplateMerger.CombineValues(spectra, applyWavelengthShift ? checkWaveCurrent : null,
                applyWavelengthShift ? checkWaveOrig : null, out bool wavelengthExtrapolation, out bool wavelengthOutOfTolerance);

            MergeMetaInfos(spectra, spectralType, out SpectrumInformation spectrumInformationOverall,
                out DateTime dateTimeOverall, out SpectrumType spectrumTypeOverall);

            // Extrapolated wavelengths in a shifted merge mark the result invalid during reference
            // verification and only unsafe otherwise. Without shifting, reference verification
            // clears both wave-trace flags from the merged info.
            if (applyWavelengthShift)
            {
                if (wavelengthExtrapolation)
                {
                    if (spectrumInformationOverall.OperationBehaviour == SpectralOperationBehavior.ReferenceVerification)
                        spectrumInformationOverall.SetInvalidFlag(spectrumInformationOverall.OperationBehaviour, SpectralStatusFlags.Invalid_WaveTrace);
                    else
                        spectrumInformationOverall.SetUnsafeFlag(spectrumInformationOverall.OperationBehaviour, SpectralStatusFlags.Unsafe_WaveTrace);
                }
            }
            else if (spectrumInformationOverall.OperationBehaviour == SpectralOperationBehavior.ReferenceVerification)
            {
                spectrumInformationOverall.ClearUnsafeInvalidFlag(SpectralStatusFlags.Unsafe_WaveTrace |
                    SpectralStatusFlags.Invalid_WaveTrace);
            }

            // The merged data is placed on the shared destination grid, and the combined metadata
            // is attached.
            Spectrum s = new Spectrum(merged, _destWavelengths)
            {
                ExtendedInfo = spectrumInformationOverall,
                Type = spectrumTypeOverall,
                TimeStamp = dateTimeOverall
            };
            return s;
        }

        public double[] Interpolate(double[] srcX, double[] srcY)
        {
            // CalculateCubic takes the y values first, then the x values, then the target grid.
            return AdaptSpectrumToTargetLambdas.CalculateCubic(srcY, srcX, _destWavelengths, true);
        }

        public double[] CalculateCriticalNettoSignalLevel(SpectralMeasurementChannelType spectralType, double levelInPercent)
        {
            SpectralTypeMerger merger = GetMerger(spectralType);
            if (merger.IsEmpty)
                return null;
            // Grid points outside every source's range stay 0. Where ranges overlap, the later
            // entry in ListIndex overwrites the earlier one.
            var data = new double[_destWavelengths.Length];
            int len = merger.ListIndex.Count;
            for (int i = 0; i < len; i++)
            {
                CalculationSource s = CalculationSources[merger.ListIndex[i]];
                Merge.PixelRange pR = merger.Merger.GetPixelRange(i);
                // Only ranges with a non-negative SrcStartIndex and DestEndIndex are filled; the
                // others are skipped.
                if (pR.SrcStartIndex >= 0 && pR.DestEndIndex >= 0)
                {
                    // Linear position between the ADC limits. For example, AdcMin 0, AdcMax 4000
                    // and 75 % give 3000.
                    double criticalLevel = (s.AdcMax - s.AdcMin) * levelInPercent / 100 + s.AdcMin;
                    for (int d = pR.DestStartIndex; d <= pR.DestEndIndex; d++)
                        data[d] = criticalLevel;
                }
            }
            return data;
        }

        /// <summary>
        /// Finds the source's position inside its type's merger by linear search, then fetches the
        /// pixel range for that position. Returns false, with a null range, when the source is not
        /// listed.
        /// </summary>
        public bool GetPixelRange(int ssIndex, out Merge.PixelRange pixelRange)
        {
            pixelRange = null;
            CalculationSource s = CalculationSources[ssIndex];
            SpectralTypeMerger merger = GetMerger(s.SpectralType);
            int mergeIndex = -1;
            for (int i = 0; i < merger.ListIndex.Count; i++)
            {
                if (merger.ListIndex[i] == ssIndex)
                {
                    mergeIndex = i;
                    break;
                }
            }
            if (mergeIndex < 0)
                return false;
            pixelRange = merger.Merger.GetPixelRange(mergeIndex);
            return true;
        }

        public List<int> GetMaximumIndexFromAllMergeRanges(SpectralMeasurementChannelType spectralType, SpectralArgument spectrum)
        {
            List<int> maxIndexFromAllMergeRanges = new List<int>();
            SpectralTypeMerger merger = GetMerger(spectralType);
            if (merger.IsEmpty)
                return maxIndexFromAllMergeRanges;
            for (int i = 0; i < merger.ListIndex.Count; i++)
            {
                Merge.PixelRange pR = merger.Merger.GetPixelRange(i);
                if (pR.SrcStartIndex >= 0 && pR.DestEndIndex >= 0)
                {
                    double max = double.MinValue;
                    int indexOfMax = -1;
                    // Every data column is searched within each source's destination range. The
                    // strict '>' keeps the first occurrence of a tied maximum.
                    for (int c = 0; c < spectrum.Data.GetLength(0); c++)
                    {
                        var dataColumn = spectrum.Data[c];
                        for (int d = pR.DestStartIndex; d <= pR.DestEndIndex; d++)
                        {
                            if (dataColumn[d] > max)
                            {
                                max = dataColumn[d];
                                indexOfMax = d;
                            }
                        }
                    }
                    if (indexOfMax >= 0)
                        maxIndexFromAllMergeRanges.Add(indexOfMax);
                }
            }
            // Holds at most one index per usable source range, sorted ascending rather than in
            // source order.
            maxIndexFromAllMergeRanges.Sort();
            return maxIndexFromAllMergeRanges;
        }

        /// <summary>
        /// The first spectrum's cloned info is the base. Later sources contribute the earliest
        /// timestamp, OR-ed execution steps, flags, the OperationBehaviour of the last source that
        /// has info, and their module, lamp and head meta infos.
        /// </summary>
        void MergeMetaInfos(Spectrum[] sources, SpectralMeasurementChannelType spectralType,
            out SpectrumInformation info, out DateTime dateTime, out SpectrumType type)
        {
            info = null;
            dateTime = CalrefenDateTime.Now;
            type = SpectrumType.Energy;

            if (sources != null && sources.Length == 0)
                return;
            Spectrum first = sources[0];
            info = first.ExtendedInfo.Clone();
            type = first.Type;
            dateTime = first.TimeStamp;
            ModuleCompensationFlags execFlags = first.ExtendedInfo?.ExecutionStep ?? ModuleCompensationFlags.None;
            int sumOfDistance = 0;
            int nOfDistances = 0;
            // Only positive distances count toward the average; zero or missing values are
            // ignored.
            if (first.ExtendedInfo?.DistanceInMm.HasValue == true)
            {
                if (first.ExtendedInfo.DistanceInMm.Value > 0)
                {
                    sumOfDistance += first.ExtendedInfo.DistanceInMm.Value;
                    nOfDistances++;
                }
            }
            for (int i = 1; i < sources.Length; i++)
            {
                Spectrum s = sources[i];
                if (s.TimeStamp < dateTime)
                    dateTime = s.TimeStamp;
                if (s.ExtendedInfo != null)
                {
                    execFlags |= s.ExtendedInfo.ExecutionStep;
                    var sInfo = s.ExtendedInfo;
                    if (sInfo.IsUnsafe)
                        sInfo.CopyUnsafeFlags(info);
                    if (sInfo.IsInvalid)
                        sInfo.CopyInvalidFlags(info);
                    info.OperationBehaviour = sInfo.OperationBehaviour;
                    if (sInfo.DistanceInMm.HasValue)
                    {
                        if (sInfo.DistanceInMm.Value > 0)
                        {
                            sumOfDistance += sInfo.DistanceInMm.Value;
                            nOfDistances++;
                        }
                    }

                    info.AddModuleMetaInfos(sInfo);
                    info.AddLampMetaInfos(sInfo);
                    info.AddHeadMetaInfos(sInfo);
                }
            }
            // Interlink is always added on top of the OR of all sources' execution steps.
            info.ExecutionStep = execFlags | ModuleCompensationFlags.Interlink;
            info.SourceType = spectralType;
            // Integer average: 100 mm and 151 mm give 251 / 2 = 125. The distance is null when no
            // source had a positive one.
            info.DistanceInMm = (nOfDistances > 0) ? sumOfDistance / nOfDistances : (int?)null;
        }

        private void SplitCalculationSourcesIntoSpectralTypes()
        {
            // Each source joins at most one merger, keyed by its position in CalculationSources;
            // other channel types are ignored.
            for (int i = 0; i < CalculationSources.Count; i++)
            {
                CalculationSource s = CalculationSources[i];

                if (s.SpectralType == SpectralMeasurementChannelType.Reflection)
                    _mergeReflexion.AddCalculationSource(s, i);
                else if (s.SpectralType == SpectralMeasurementChannelType.Transmission)
                    _mergeTransmission.AddCalculationSource(s, i);
                else if (s.SpectralType == SpectralMeasurementChannelType.Bypass)
                    _mergeBypass.AddCalculationSource(s, i);
                else if (s.SpectralType == SpectralMeasurementChannelType.Emission)
                    _mergeEmission.AddCalculationSource(s, i);
            }
        }

        private void BuildDestinationWavelengths()
        {
            var listMergers = new List<SpectralTypeMerger>()
            {
                _mergeReflexion, _mergeTransmission, _mergeBypass, _mergeEmission
            };
            if (DoInterpol)
            {
                // With interpolation, the grid is limited to the overlap of all present types,
                // from the largest MinWave to the smallest MaxWave. At least one type must have
                // sources, since Max() throws on an empty sequence.
                double minWave = listMergers.Where(x => !x.IsEmpty).Select(x => x.MinWave).Max();
                double maxWave = listMergers.Where(x => !x.IsEmpty).Select(x => x.MaxWave).Min();
                // Start moves up in whole steps, so the grid stays on the requested raster.
                // Example: start 380, end 780, step 5 and overlap 400–760 give start 400, n = 72 +
                // 1 = 73, grid points 400…760, and _waveEnd 760.
                while (_waveStart < minWave)
                    _waveStart += _waveStep;
                // Adding 1.001 before the int cast counts both endpoints and absorbs a quotient
                // that falls just below a whole number.
                int n = (int)((System.Math.Truncate((System.Math.Min(maxWave, _waveEnd) - _waveStart) / _waveStep)) + 1.001);
                _destWavelengths = new double[n];
                _waveEnd = _waveStart;
                for (int i = 0; i < n; i++)
                {
                    _destWavelengths[i] = _waveEnd;
                    _waveEnd += _waveStep;
                }
                // The loop leaves _waveEnd one step past the last point, so one step is taken back
                // to make it the last grid value.
                _waveEnd -= _waveStep;
            }
            else
            {
                // Without interpolation, the Merge engines build the grid themselves: it starts
                // null, and the first PrepareWavelengths call fills it through ref.
                _destWavelengths = null;
                SpectralTypeMerger merger = null;
                if (!_mergeReflexion.IsEmpty && !_mergeTransmission.IsEmpty && !_mergeBypass.IsEmpty)
                {
                    // Add triple set first to get min noise of sensor A and max noise of sensor B in bypass area
                    merger = _mergeBypass;
                }
                else if (!_mergeReflexion.IsEmpty)
                    merger = _mergeReflexion;
                else if (!_mergeEmission.IsEmpty)
                    merger = _mergeEmission;
                else
                    merger = _mergeTransmission;
                merger.Merger.PrepareWavelengths(merger.GetWavelengthsToMerge(CalculationSources), WaveCut, ref _destWavelengths, DoInterpol);
            }
            // Every present type then prepares against the grid. In the non-interpolating case,
            // the merger that seeded the grid runs a second time, now with the grid already set.
            foreach (var m in listMergers)
            {
                if (!m.IsEmpty)
                    m.Merger.PrepareWavelengths(m.GetWavelengthsToMerge(CalculationSources), WaveCut, ref _destWavelengths, DoInterpol);
            }
        }

        // returns the merger of 'spectralType' if such exists, otherwise null
        private SpectralTypeMerger GetMerger(SpectralMeasurementChannelType spectralType)
        {
            if (spectralType == SpectralMeasurementChannelType.Bypass)
                return _mergeBypass;
            if (spectralType == SpectralMeasurementChannelType.Reflection)
                return _mergeReflexion;
            if (spectralType == SpectralMeasurementChannelType.Transmission)
                return _mergeTransmission;
            if (spectralType == SpectralMeasurementChannelType.Emission)
                return _mergeEmission;
            return null;
        }
    }
}
