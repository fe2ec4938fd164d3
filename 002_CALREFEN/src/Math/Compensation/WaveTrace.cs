/*
 * Locates a spectral peak near the nominal 1382.3 nm in compensated reference spectra, judges how
 * reliable it is, and stores the result and status flags on modules and compensation buffers.
 * Detection resamples a spectrum onto a fixed 2 nm grid, divides it by an end-to-end baseline,
 * chooses the strongest candidate in a ±10 nm window and refines it by parabolic interpolation.
 * The consistency check compares the found peak with the module's factory value to get a drift,
 * then applies shift and extrapolation limits to pick unsafe or invalid flags.
 * SynchronizeCurrentWaveTraceFromReferences runs this check on the sample channel and copies the
 * peak to the other full-range sources. Module and buffer check-wavelength properties are shared,
 * mutable state written by several methods here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using Merge = CALREFEN.Driver.Spectrometer.CalculationSource;
using CALREFEN.Math.Film.FFT;
using CALREFEN.Common;
using CALREFEN.IO;
using CALREFEN.IO.Extensions;

namespace CALREFEN.Math.Compensation
{
    public static class WaveTrace
    {
        /// <summary>
        /// IsRecommendedForModuleSerial rejects parsed serials below this value; no shown code
        /// writes it.
        /// </summary>
        private static long MinAllowedPgsSerialForWaveTrace = 125511L;

        /// <summary>
        /// Shared generator seeded from the tick count; it is used only to give simulated modules
        /// without a configured value an offset in [-2, 2) nm.
        /// </summary>
        private static Random _random = new Random(Environment.TickCount);

        /// <summary>
        /// The nominal wavelength of the H2O peak to be searched.
        /// </summary>
        public static double CheckWavelengthNominal
        {
            get
            {
                // Fixed centre of the peak search window, and the drift reference when a module
                // has no factory value.
                return 1382.3;
            }
        }

        /// <summary>
        /// Original (factory) checkwavelength is valid if it was detected and its difference from checkwavelength nominal is smaller than or equal to the given tolerance.
        /// </summary>
        /// <param name="peakX"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static bool IsOriginalCheckWavelengthOk(double? peakX, double? tolerance)
        {
            // A missing peak fails at once; a missing tolerance means no limit, so any detected
            // peak passes. Example: peakX 1383.0 with tolerance 0.5 gives diff 0.7 > 0.5, so
            // false.
            if (!peakX.HasValue)
            {
                return false;
            }
            else if (!tolerance.HasValue)
            {
                return true;
            }
            else
            {
                var diff = System.Math.Abs(CheckWavelengthNominal - peakX.Value);
                if(diff > tolerance.Value)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Check Waveelngth is valid if the peak was detected, was determined
        /// from an average value of 1 or more and its 2nd derivative is above
        /// the detection thresholdS
        /// </summary>
        /// <param name="deriv2nd"></param>
        /// <param name="average"></param>
        /// <param name="detectionThreshold"></param>
        /// <returns></returns>
        public static bool IsCheckWavelengthValid(double? deriv2nd, uint? average, out double? detectionThreshold)
        {
            // The threshold stays null on every early return, so callers must check it before use.
            detectionThreshold = null;
            if(!deriv2nd.HasValue)
            {
                return false;
            }
            // A missing or zero average is accepted without a threshold test, which also keeps the
            // square root below away from a divide by zero.
            if(!average.HasValue || average.Value == 0U)
            {
                return true;
            }
            var avgF = Convert.ToDouble(average);
            // The threshold shrinks with the square root of the averaging count: average 4 gives
            // 0.0016 / 2 = 0.0008, average 16 gives 0.0004.
            detectionThreshold = 0.0016 / System.Math.Sqrt(avgF);
            return deriv2nd >= detectionThreshold;
        }

        /// <summary>
        /// Preferable serial is 125511 or larger, as the old EEPROM storage is limited to positive height values and for the activation of feature checkwavelength is the only solution
        /// The detectionthreshold must still be respected
        /// </summary>
        /// <param name="moduleSerialAsString"></param>
        /// <returns></returns>
        public static bool IsRecommendedForModuleSerial(string moduleSerialAsString)
        {
            // Non-numeric or empty text fails the parse and returns false; a value equal to the
            // minimum returns true.
            if(long.TryParse(moduleSerialAsString, out long res))
            {
                if(res < MinAllowedPgsSerialForWaveTrace)
                {
                    // PGS-Mini-Serial is too small
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Find the maximum peak that matches the search window
        /// </summary>
        /// <param name="destX"></param>
        /// <param name="destY"></param>
        /// <param name="numberX"></param>
        /// <param name="searchDelta"></param>
        /// <returns></returns>
        public static int GetH2OPeakIndex(double[] destX, double[] destY, int numberX, double searchDelta)
        {
            // Stays -1 when no local peak lies inside the window, which callers treat as not
            // found.
            var peakIndex = -1;
            // Starting at the smallest double lets the first candidate always win; because the
            // comparison is >=, a later equal candidate replaces an earlier one.
            var deriv2ndMax = double.MinValue;
            var nominal = CheckWavelengthNominal;
            var lower = nominal - searchDelta;
            var higher = nominal + searchDelta;
            // Only grid points inside [nominal - searchDelta, nominal + searchDelta] are
            // considered. With the 1332–1444 grid and delta 10 this is 1374..1392 nm, so i-1 and
            // i+1 below stay inside the arrays.
            for (var i = 0; i < numberX; i++)
            {
                // find local maxima
                if (destX[i] < lower) { continue; }
                if (destX[i] > higher) { continue; }
                if (CalrefenFft.IsLocalPeak(destY, numberX, i, false))
                {
                    // Second difference of the three neighbouring samples; it reads destY[i - 1]
                    // and destY[i + 1], so candidates must not sit on the array ends.
                    double deriv2nd = destY[i - 1] - 2 * destY[i] + destY[i + 1];
                    // Dividing by the fourth power of the distance from nominal favours candidates
                    // close to 1382.3 heavily. A point 2 nm away is divided by 16, one 0.3 nm away
                    // by 0.0081. The grid values are integers, so the distance is never zero in
                    // the shown call.
                    deriv2nd = deriv2nd / System.Math.Pow(destX[i] - nominal, 4);
                    if (deriv2nd >= deriv2ndMax)
                    {
                        deriv2ndMax = deriv2nd;
                        peakIndex = i;
                    }
                }
            }
            return peakIndex;
        }

        /// <summary>
        /// Calculates the peak position of given spectrum to an accuracy of 1/1000
        /// The spectrum is linearized to the 2 nm.
        /// </summary>
        /// <param name="netto"></param>
        /// <param name="peakX"></param>
        /// <param name="deriv2nd"></param>
        /// <param name="toCheck"></param>
        /// <returns></returns>
        public static bool CalcH2oPeakPos(Spectrum netto, out double? peakX, out double? deriv2nd, out Spectrum toCheck)
        {
            // All outputs start as null so every false return leaves them unset, except toCheck
            // once it has been built.
            peakX = null;
            deriv2nd = null;
            toCheck = null;
            if (netto == null)
            {
                return false;
            }
            try
            {
                // The grid runs from 1332 to 1444 nm in 2 nm steps: (1444 - 1332) / 2 + 1 = 57
                // points.
                const int iMin = 1332;
                const int iMax = 1444;
                const int delta = 2;
                var numberX = (iMax - iMin) / delta + 1;
                var destX = new double[numberX];
                var destY = new double[numberX];

                for (int x = 0, i = iMin; x < numberX; x++, i += delta)
                {
                    destX[x] = i;
                }

                // Resamples the first data row of the input spectrum onto the fixed grid so that
                // the peak search works on even spacing.
                AdaptSpectrumToTargetLambdas.CubicSplineFree(destX, destY, netto.WavelengthArray, netto.Data[0], true, out int termination, out int fails);
                // A curve fitted through only the first and last resampled values serves as a
                // baseline; dividing by it makes the spectrum relative to its window ends.
                var filterRef = new double[numberX];
                var srcX = new double[] { destX[0], destX[numberX - 1] };
                var srcY = new double[] { destY[0], destY[numberX - 1] };
                AdaptSpectrumToTargetLambdas.CubicSplineFree(destX, filterRef, srcX, srcY, true, out fails, out termination);
                for (var x = 0; x < numberX; x++)
                {
                    destY[x] /= filterRef[x];
                }
                // Built before the search, so the normalized spectrum exists even when no peak is
                // found.
                toCheck = new Spectrum(destY, destX);
                var peakIndex = GetH2OPeakIndex(destX, destY, numberX, 10D);
                // Rejects both "not found" (-1) and index 0, because the interpolation below needs
                // a left neighbour.
                if (peakIndex < 1)
                {
                    return false;
                }
                // Second derivative per nm²: the second difference divided by 2² = 4. This value,
                // not the distance-weighted score used to pick the index, is returned and later
                // compared with the detection threshold.
                deriv2nd = destY[peakIndex - 1] - 2 * destY[peakIndex] + destY[peakIndex + 1];
                deriv2nd = deriv2nd / (delta * delta);
                // Parabolic vertex offset h·(y[-1] - y[+1]) / (2·D), where D is the raw second
                // difference. Example: y = 0.98, 0.95, 0.96 at 1380/1382/1384 gives D = 0.04,
                // deriv2nd = 0.01, offset 0.02 / 0.04 = 0.5, peak 1382.5.
                peakX = destY[peakIndex - 1] - destY[peakIndex + 1];
                peakX = peakX / (2 * delta * deriv2nd);
                peakX = peakX + destX[peakIndex];
                // Rounded with factor 1000, matching the 1/1000 accuracy stated in the summary.
                peakX = CalculationSource.RoundValue(peakX.Value, 1000);
                return true;
            }
            catch(Exception)
            {
                // Any exception from resampling or construction is reported as a plain failure.
                return false;
            }
        }

        /// <summary>
        /// Computes the peak position from a reference saved to a MeasResult
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        /// <param name="indexRefBuf"></param>
        /// <param name="peakX"></param>
        /// <param name="deriv2nd"></param>
        /// <param name="average"></param>
        /// <returns></returns>
        public static bool CalcH2oPeakPosFromSavedReferences(ISpectrumSource dest, ISpectrumSource src, ReferenceBufferIndex indexRefBuf, out double? peakX, out double? deriv2nd, out uint? average)
        {
            peakX = null;
            deriv2nd = null;
            average = null;
            // Without saved reference data there is nothing to compensate.
            if (!NamedByteData.HasData(src?.ReferenceData))
            {
                return false;
            }
            // The raw reference is read from src's saved data, while the compensation setup below
            // comes from dest, so the two sources may differ.
            var refRaw = src.ReferenceData.ExtractReference(indexRefBuf, src.SpectralType);
            if (refRaw == null)
            {
                return false;
            }
            // dark-reference, where indexRefBuf is mapped to
            Spectrum darkRaw;
            // Each external reference has its own dark. The internal maximum reference and any
            // missing specific dark fall back to the general dark, and every other index is
            // unsupported.
            if (indexRefBuf == ReferenceBufferIndex.MaxRefExt)
            {
                darkRaw = src.ReferenceData.ExtractReference(ReferenceBufferIndex.MaxRefExtDark, src.SpectralType);
            }
            else if (indexRefBuf == ReferenceBufferIndex.MinRefExt)
            {
                darkRaw = src.ReferenceData.ExtractReference(ReferenceBufferIndex.MinRefExtDark, src.SpectralType);
            }
            else if (indexRefBuf == ReferenceBufferIndex.MaxRefInt)
            {
                darkRaw = null;
            }
            else
            {
                return false;
            }
            if (darkRaw == null)
            {
                darkRaw = src.ReferenceData.ExtractReference(ReferenceBufferIndex.Dark, src.SpectralType);
            }
            if (darkRaw == null)
            {
                return false;
            }
            // A fresh buffer with a new Guid and dest's compensation settings and ADC limits, so
            // that computing from saved data does not touch dest's live buffers.
            var srcBuf = new ModuleCompensationBuffer(dest.CompensationInfo, dest.SpectralRange, dest.ReferenceVerification, dest.SpectralType,
            Guid.NewGuid(), dest.Name, SpectralOperationBehavior.UnknownBehaviour, null)
            {
                AdcMax = dest.AdcMax,
                AdcMin = dest.AdcMin,
                Dark = darkRaw
            };
            // Applies the saved raw reference with every compensation step except nonlinearity,
            // then takes the spectrum at the mFB0_UnsafeMask step as the net input for detection.
            srcBuf.Apply(refRaw, ModuleCompensationFlags.All_Without_Nonlinearity);
            var netto = srcBuf.CompensationStepSpectrum(ModuleCompensationFlags.mFB0_UnsafeMask);
            average = srcBuf.LastAverage;
            // The normalized intermediate spectrum is discarded here.
            return WaveTrace.CalcH2oPeakPos(netto, out peakX, out deriv2nd, out Spectrum _);
        }

        /// <summary>
        /// Computes the check-wavelength of the given measurement source from the reference buffers that are currently in use
        /// </summary>
        /// <param name="src"></param>
        /// <param name="indexRefBuf"></param>
        /// <returns></returns>
        public static bool CalcH2oPeakPosFromCurrentReferences(ISpectrumSource src, ReferenceBufferIndex indexRefBuf, out double? peakX, out double? deriv2nd, out uint? average)
        {
            peakX = null;
            deriv2nd = null;
            average = null;
            // Works on the live source compensation; the private overload takes the buffer for the
            // index and attaches a dark to it.
            var sscomp = src?.SourceCompensation;
            if (sscomp == null)
            {
                return false;
            }
            // from current references
            return CalcH2oPeakPos(sscomp, indexRefBuf, out peakX, out deriv2nd, out average);
        }

        /// <summary>
        /// Gets the wavelength information.
        /// </summary>
        /// <param name="dev">The dev.</param>
        /// <param name="supportsWaveTrace">if set to <c>true</c> [supports wave trace].</param>
        /// <param name="detectWaveTrace">if set to <c>true</c> [detect wave trace].</param>
        /// <param name="waveTraceNominal">The wave trace nominal.</param>
        /// <param name="waveTraceOrig">The wave trace orig.</param>
        /// <param name="waveTraceCurrent">The wave trace current.</param>
        /// <param name="maxAllowedWavelengthShift">Maximum allowed wavelength shift.</param>
        /// <param name="maxAllowedWavelengthExtrapolation">Maximum allowed wavelength extrapolation.</param>
        /// <param name="checkWavelengthToleranceOrig">Maximum allowed deviation of checkwavelength nominal</param>
        /// <param name="deriv2nd"></param>
        /// <param name="average"></param>
        /// <param name="fromSavedReferences">if set to <c>true</c> [from saved references].</param>
        /// <param name="serialPgs">The serial of the spectral module.</param>
        /// <returns></returns>
        public static bool GetWaveTraceInfo(this ISpectrometerDevice dev, bool fromSavedReferences,
            out bool? supportsWaveTrace, out bool? detectWaveTrace, out double? waveTraceNominal, out double? waveTraceOrig, out double? waveTraceCurrent,
            out double? maxAllowedWavelengthShift, out double? maxAllowedWavelengthExtrapolation, out double? checkWavelengthToleranceOrig,
            out string serialPgs, out double? deriv2nd, out uint? average)
        {
            // The nominal is filled on every path, and the other outputs stay null unless the
            // device supports the feature and the calculation runs.
            waveTraceNominal = CheckWavelengthNominal;
            waveTraceOrig = null;
            waveTraceCurrent = null;
            maxAllowedWavelengthShift = null;
            maxAllowedWavelengthExtrapolation = null;
            checkWavelengthToleranceOrig = null;
            serialPgs = null;
            detectWaveTrace = null;
            deriv2nd = null;
            average = null;
            var dev2 = dev as SpectrometerDeviceBase;
            // Null when the device is not a SpectrometerDeviceBase. Once mu0 below is non-null,
            // dev2 is non-null, so the cast at the next check has a value.
            supportsWaveTrace = dev2?.SupportsWaveTrace;
            var mu0 = dev2?.MeasurementUnits?.FirstOrDefault() as SpectralMeasurementUnitBase;
            // False only when no first measurement unit of the expected type exists.
            if(mu0 == null)
            {
                return false;
            }
            if((bool)supportsWaveTrace)
            {
                detectWaveTrace = mu0.DetectWaveTrace;
                var sSrc = mu0?.SpectrumSources.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Sample
                    && x.SpectralRange == SpectralRange.All);
                if (sSrc == null)
                {
                    // that should not happen
                    return false;
                }
                var success = false;
                double? pos = null;
                // Always measures from the internal maximum reference buffer.
                var index = ReferenceBufferIndex.MaxRefInt;
                if (fromSavedReferences)
                {
                    success = CalcH2oPeakPosFromSavedReferences(sSrc, sSrc, index, out pos, out deriv2nd, out average);
                }
                else
                {
                    success = CalcH2oPeakPosFromCurrentReferences(sSrc, index, out pos, out deriv2nd, out average);
                }
                var sm = sSrc.Module as SpectralModuleBase;
                // A failed detection is only logged; the method still returns true with
                // waveTraceCurrent left null.
                if (success && pos != null)
                {
                    Logger.Information($"CheckWavelengthCurrent: {pos} (average: {average}, 2nd derivative: {deriv2nd})", false);
                    waveTraceCurrent = pos;
                }
                else
                {
                    Logger.Warning("Could not determine CheckWavelengthCurrent from internal reference.");
                }
                waveTraceOrig = sm.CheckWavelengthOrig;
                // Replaces the device-level flag with the module's own value.
                supportsWaveTrace = sm.SupportsWaveTrace;
                maxAllowedWavelengthShift = sm.MaxAllowedWavelengthShift;
                maxAllowedWavelengthExtrapolation = sm.MaxAllowedWavelengthExtrapolation;
                checkWavelengthToleranceOrig = sm.CheckWavelengthToleranceOrig;
                serialPgs = sm.ModuleSerial;
            }
            // Also true when the device does not support the feature, in which case only the
            // nominal and the flag are filled.
            return true;
        }

        /// <summary>
        /// Runs the consistency check on the full-range sample compensation for each of three
        /// reference buffers, records resulting flags in the given collections keyed by operation
        /// behaviour, and copies each detected peak to all non-sample full-range sources.
        /// forceRecalc makes the check recalculate even when a current value is already stored.
        /// </summary>
        public static void SynchronizeCurrentWaveTraceFromReferences(this SpectralMeasurementUnitBase smub, bool forceRecalc = false, KeyedSpectralStatusFlagCollection unsafeFlags = null, KeyedSpectralStatusFlagCollection invalidFlags = null)
        {
            // A missing parent device counts as no support.
            if (!(smub.ParentDevice?.SupportsWaveTrace ?? false))
            {
                return;
            }
            // DetectWaveTrace is nullable, so the block runs when it is true or unset, or when
            // ApplyWaveTrace is set.
            if (!(smub.DetectWaveTrace == false) || smub.ApplyWaveTrace)
            {
                var sSrcs = smub.SpectrumSources;
                var sSrcA = sSrcs.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Sample
                    && x.SpectralRange == SpectralRange.All);
                var comp = sSrcA?.SourceCompensation;
                if (comp == null)
                {
                    return;
                }
                var sSrcUorB = sSrcs.Where(x => x.SpectralType != SpectralMeasurementChannelType.Sample
                    && x.SpectralRange == SpectralRange.All).ToList();
                // Without any non-sample full-range source the method returns before the check, so
                // the sample channel is not updated either.
                if (sSrcUorB.Count == 0)
                {
                    return;
                }
                // The internal reference comes first, so the module status it sets is in place
                // before the external references are checked.
                foreach (var index in new[] { ReferenceBufferIndex.MaxRefInt, ReferenceBufferIndex.MaxRefExt, ReferenceBufferIndex.MinRefExt })
                {
                    // Besides returning values, this call already stores the peak on the sample
                    // compensation and, for the internal reference, sets the module status.
                    if (comp.CheckWaveTraceConsistency(index, smub.BypassChannels, forceRecalc, out double? peakX, out double? _, out SpectralStatusFlags? flagCurrent, out SpectralStatusFlags? _))
                    {
                        // Each of the three loop indexes maps to its own behaviour key for the
                        // flag collections.
                        var mergeChannel = SpectralOperationBehavior.MergeSpectrumSources;
                        if (index == ReferenceBufferIndex.MaxRefExt)
                        {
                            mergeChannel = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                        }
                        else if (index == ReferenceBufferIndex.MinRefExt)
                        {
                            mergeChannel = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                        }
                        else if (index == ReferenceBufferIndex.MaxRefInt)
                        {
                            mergeChannel = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                        }
                        // Only unsafe or invalid results are recorded; None or null adds nothing,
                        // and null collections are skipped.
                        if (flagCurrent == SpectralStatusFlags.Unsafe_WaveTrace)
                        {
                            unsafeFlags?.Add(mergeChannel, flagCurrent.Value);
                        }
                        else if (flagCurrent == SpectralStatusFlags.Invalid_WaveTrace)
                        {
                            invalidFlags?.Add(mergeChannel, flagCurrent.Value);
                        }
                        // The peak is passed on even when flagged; UpdateCurrentWaveTrace decides
                        // per buffer whether to store it.
                        if (peakX.HasValue)
                        {
                            foreach (var ssUorB in sSrcUorB)
                            {
                                UpdateCurrentWaveTrace(ssUorB?.SourceCompensation, index, peakX.Value, flagCurrent);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the unsafe/invalid flags of all channels.
        /// </summary>
        /// <param name="unsafeFlags">The unsafe flags.</param>
        /// <param name="invalidFlags">The invalid flags.</param>
        public static void ClearWaveTraceFlags(KeyedSpectralStatusFlagCollection unsafeFlags, KeyedSpectralStatusFlagCollection invalidFlags)
        {
            // Keys are copied to a list first so that clearing does not change the collection
            // being enumerated; only the wave-trace flag is cleared for each key.
            foreach (var key in unsafeFlags.Select(x => x.Key).ToList())
            {
                unsafeFlags.Clear(key, SpectralStatusFlags.Unsafe_WaveTrace);
            }
            foreach (var key in invalidFlags.Select(x => x.Key).ToList())
            {
                invalidFlags.Clear(key, SpectralStatusFlags.Invalid_WaveTrace);
            }
        }

        /// <summary>
        /// Removes the hardware specific data.
        /// </summary>
        /// <param name="spectrumSources">The spectrum sources.</param>
        public static void RemoveHardwareSpecificData(this IEnumerable<ISpectrumSource> spectrumSources)
        {
            // Runs for each source's module in turn.
            foreach (var source in spectrumSources)
            {
                ((IRemoveHardwareSpecificData)source.Module)?.RemoveHardwareSpecificData();
            }
        }

        /// <summary>
        /// Removes the hardware specific data.
        /// </summary>
        /// <param name="sm">The spectral module.</param>
        public static void RemoveHardwareSpecificData(this ISpectralModule sm)
        {
            // Only the current check wavelength and its status are reset; the factory value
            // CheckWavelengthOrig is kept.
            if (sm is SpectralModuleBase x)
            {
                x.CheckWavelengthStatus = null;
                x.CheckWavelengthCurrent = null;
            }
        }

        /// <summary>
        /// Extrapolation of the nominal wavelengths contained in actualPixelRange and given waveShift required?
        /// Wavelengthshift/Drift may be negative or positive, e.g. checkwavelengthOriginal - checkWavelengthCurrent 
        /// or checkWavelengthCurrent - nominal wavelength (fm. 1382.3 nm)
        /// </summary>
        /// <param name="actPixel"></param>
        /// <param name="waveShift"></param>
        /// <param name="requiredExtrapolation"></param>
        /// <param name="maxAllowedWavelengthExtrapolation"></param>
        /// <returns></returns>
        public static bool IsExtrapolationPossible(Merge.PixelRange actPixel, double waveShift, double maxAllowedWavelengthExtrapolation, out double requiredExtrapolation)
        {
            // Reports 0 when the pixel range is unknown, and the check then passes.
            requiredExtrapolation = 0;
            if (actPixel?.DestWaves == null)
            {
                //that should never happen
                Logger.Warning("WaveTrace", "Extrapolation check not possible due to unknown pixel range.");
                return true;
            }
            var srcWaves = actPixel.SrcWaves;
            var destWaves = actPixel.DestWaves;
            // Source edges are moved by -waveShift; Min/Max handle a source grid in either order,
            // while the destination's first and last values are taken as its lower and upper ends.
            var wSrcMin = srcWaves.First() - waveShift;
            var wSrcMax = srcWaves.Last() - waveShift;
            var wSrcExtrapMin = System.Math.Min(wSrcMin, wSrcMax);
            var wSrcExtrapMax = System.Math.Max(wSrcMin, wSrcMax);
            var wDestExtrapMin = destWaves.First();
            var wDestExtrapMax = destWaves.Last();
            // The larger overhang of the destination beyond the shifted source at either end; a
            // negative value means fully covered. Example: source 1000–1700, shift 2 gives
            // 998–1698; destination 1000–1700 gives max(-2, 2) = 2, which fails with a 1.5 limit.
            requiredExtrapolation = System.Math.Max(wSrcExtrapMin - wDestExtrapMin, wDestExtrapMax - wSrcExtrapMax);
            requiredExtrapolation = CalculationSource.RoundValue(requiredExtrapolation, 1000);
            var success = requiredExtrapolation <= maxAllowedWavelengthExtrapolation;
            if (!success)
            {
                Logger.Warning("WaveTrace", $"Failed extrapolation check because destination range {wDestExtrapMin:F3} - {wDestExtrapMax:F3} partly outside of source range {wSrcExtrapMin:F3} - {wSrcExtrapMax:F3} (drift {waveShift:F3}).");
            }
            return success;
        }

        /// <summary>
        /// Is the wavelengthshift between orig and current possible for the given actual pixelrange
        /// </summary>
        /// <param name="actPixel"></param>
        /// <param name="orig"></param>
        /// <param name="current"></param>
        /// <param name="maxAllowedWavelengthShift"></param>
        /// <param name="maxAllowedWavelengthExtrapolation"></param>
        /// <returns></returns>
        public static double? IsWavelengthShiftPossible(Merge.PixelRange actPixel, double? orig, double? current, double maxAllowedWavelengthShift, double maxAllowedWavelengthExtrapolation, double checkWavelengthToleranceOrig)
        {
            // Null means "not possible" and also covers missing input; callers cannot tell which
            // limit failed.
            if(!orig.HasValue || !current.HasValue)
            {
                return null;
            }
            if (IsOriginalCheckWavelengthOk(orig, checkWavelengthToleranceOrig))
            {
                // Drift is current minus factory value, rounded with factor 1000. Example: orig
                // 1382.1, current 1382.6 gives 0.5, which must be within the shift limit and then
                // pass the extrapolation check.
                var drift = CalculationSource.RoundValue(current.Value - orig.Value, 1000);
                if (System.Math.Abs(drift) <= maxAllowedWavelengthShift)
                {
                    if (IsExtrapolationPossible(actPixel, drift, maxAllowedWavelengthExtrapolation, out _))
                    {
                        return drift;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Computes the peak position from a temporary source compensation. Parameter srcBuf remains untouched.
        /// </summary>
        /// <param name="srcBuf"></param>
        /// <param name="peakX"></param>
        /// <param name="deriv2nd"></param>
        /// <param name="average"></param>
        /// <returns></returns>
        private static bool CalcH2oPeakPos(this ModuleCompensationBuffer srcBuf, out double? peakX, out double? deriv2nd, out uint? average)
        {
            // Raw data is cloned into a temporary buffer so that computing the step spectrum
            // leaves srcBuf's state unchanged.
            var tmpBuf = new ModuleCompensationBuffer();
            tmpBuf.CloneRawData(srcBuf, ModuleCompensationFlags.All_Without_Nonlinearity);
            var netto = tmpBuf.CompensationStepSpectrum(ModuleCompensationFlags.mFB0_UnsafeMask);
            average = tmpBuf.LastAverage;
            var success = WaveTrace.CalcH2oPeakPos(netto, out peakX, out deriv2nd, out Spectrum _);
            if (success)
            {
                // A spectrum marked invalid turns success into failure, but peakX and deriv2nd
                // keep the values already computed.
                if (netto.ExtendedInfo?.IsInvalid ?? false)
                {
                    Logger.Warning($"Invalid spectrum for WaveTrace ({netto.ExtendedInfo.InvalidFlags})");
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Computes the check-wavelength of the given source
        /// </summary>
        /// <param name="comp"></param>
        /// <returns></returns>
        private static bool CalcH2oPeakPos(this SpectrumSourceCompensation comp, ReferenceBufferIndex index, out double? peakX, out double? deriv2nd, out uint? average)
        {
            // For the internal reference the dark is always replaced with the raw spectrum of the
            // Dark buffer; other indexes get it only when they have none. The buffer's Dark
            // property is changed permanently.
            var buf = comp.GetBuffer(index, out bool exists);
            if (exists)
            {
                if (buf.Dark == null || index == ReferenceBufferIndex.MaxRefInt)
                {
                    var darkBuf = comp.GetBuffer(ReferenceBufferIndex.Dark, out bool exists2);
                    if (exists2)
                    {
                        buf.Dark = darkBuf.RawSpectrum;
                    }
                }
            }
            // An empty buffer or one with no dark cannot be compensated, so every output is null.
            if(buf.IsEmpty || buf.Dark == null)
            {
                peakX = null;
                deriv2nd = null;
                average = null;
                return false;
            }
            // Simulated modules skip measurement: they use the configured value, or nominal ±2 nm
            // at random. deriv2nd is fixed at 100, far above any threshold, since 0.0016 /
            // sqrt(average) never exceeds 0.0016.
            if(comp.SpectrumSource.Module is ISimulatedModule simMod)
            {
                if(simMod.SimulatedCheckWavelength != null)
                {
                    peakX = simMod.SimulatedCheckWavelength.Value;
                }
                else
                {
                    var delta = (_random.NextDouble() * 4) - 2;
                    peakX = CheckWavelengthNominal + delta;
                }
                peakX = CalculationSource.RoundValue(peakX.Value, 1000);
                deriv2nd = 100;
                average = buf.LastAverage;
                return true;
            }
            return CalcH2oPeakPos(buf, out peakX, out deriv2nd, out average);
        }

        private static bool CheckWaveTraceConsistency(this SpectrumSourceCompensation ssc, ReferenceBufferIndex index, MergeSpectrumSources mergeChannels, bool forceRecalc, out double? peakX, out double? drift, out SpectralStatusFlags? flagCurrent, out SpectralStatusFlags? flagNext)
        {
            // Without merge channels the pixel range stays null, and IsExtrapolationPossible then
            // always passes.
            var pixelRange = default(Merge.PixelRange);
            mergeChannels?.GetPixelRange(ssc.SpectrumSource.OrderIndex.Value, out pixelRange);
            return ssc.CheckWaveTraceConsistency(index, pixelRange, forceRecalc, out peakX, out drift, out flagCurrent, out flagNext);
        }

        private static bool CheckWaveTraceConsistency(this SpectrumSourceCompensation ssc, ReferenceBufferIndex index, Merge.PixelRange pixelRange, bool forceRecalc, out double? peakX, out double? drift, out SpectralStatusFlags? flagCurrent, out SpectralStatusFlags? flagNext)
        {
            // On success with a peak, the sample compensation's own buffers are updated before the
            // values are returned.
            var success = ssc.CheckWaveTraceConsistencyBase(index, pixelRange, forceRecalc, out double? actualPeakX, out double? actualDrift, out SpectralStatusFlags? actualFlagCurrent, out SpectralStatusFlags? actualFlagNext);
            if(success && actualPeakX.HasValue)
            {
                ssc.UpdateCurrentWaveTrace(index, actualPeakX.Value, actualFlagCurrent);
            }
            // For the internal reference the module status is always replaced with flagNext. If no
            // recalculation ran it is the status read at the start; it becomes null when the
            // buffer or its dark was missing.
            if(index == ReferenceBufferIndex.MaxRefInt)
            {
                (ssc.SpectrumSource.Module as SpectralModuleBase).CheckWavelengthStatus = actualFlagNext;
            }
            peakX = actualPeakX;
            drift = actualDrift;
            flagCurrent = actualFlagCurrent;
            flagNext = actualFlagNext;
            return success;
        }

        /// <summary>
        /// Fills both flags: flagCurrent applies to the current spectra and flagNext to the stored
        /// status. Only bypass compensations with feature support are processed, and success turns
        /// false only when peak detection itself fails.
        /// </summary>
        private static bool CheckWaveTraceConsistencyBase(this SpectrumSourceCompensation ssc, ReferenceBufferIndex index, Merge.PixelRange pixelRange, bool forceRecalc, out double? peakX, out double? drift, out SpectralStatusFlags? flagCurrent, out SpectralStatusFlags? flagNext)
        {
            var success = true;
            flagCurrent = null;
            flagNext = null;
            peakX = null;
            drift = null;
            if (ssc.SpectrumSource.Module is SpectralModuleBase mod)
            {
                // hasWavelengthShift is true only for the internal reference with detection
                // enabled on the module.
                var hasWavelengthShift = (mod.DetectWaveTrace ?? false) && index == ReferenceBufferIndex.MaxRefInt;
                if((mod.SupportsWaveTrace || hasWavelengthShift) && ssc.IsBypass)
                {
                    // These defaults are what the caller gets whenever no recalculation happens.
                    peakX = mod.CheckWavelengthCurrent;
                    flagNext = mod.CheckWavelengthStatus;
                    var buf = ssc.GetBuffer(index, out var _);
                    // For the internal reference the module's current value decides; for external
                    // ones the buffer's own value does.
                    var curr = index == ReferenceBufferIndex.MaxRefInt ? peakX : buf.CheckWavelengthCurrent;
                    // Recalculates when forced or when no non-zero current value is stored.
                    if (forceRecalc || (curr ?? 0) == 0)
                    {
                        if(buf != null && !buf.IsEmpty && buf.Dark != null)
                        {
                            success = WaveTrace.CalcH2oPeakPos(ssc, index, out peakX, out double? deriv2nd, out uint? average);
                            if (success)
                            {
                                if (IsCheckWavelengthValid(deriv2nd, average, out double? threshold))
                                {
                                    // Drift is measured from the factory value, or from the
                                    // nominal when the module has none. Example: orig 1382.0 and
                                    // peak 1382.45 give drift 0.45.
                                    curr = mod.CheckWavelengthOrig;
                                    var checkwavelengthnominal = curr ?? CheckWavelengthNominal;
                                    drift = CalculationSource.RoundValue(peakX.Value - checkwavelengthnominal, 1000);
                                    if (System.Math.Abs(drift.Value) <= mod.MaxAllowedWavelengthShift)
                                    {
                                        if(!IsExtrapolationPossible(pixelRange, drift.Value, mod.MaxAllowedWavelengthExtrapolation, out double requiredExtrapolation))
                                        {
                                            Logger.Warning(mod.Name, string.Format("WaveTrace extrapolation too large: {0:F3} > {1:F3} nm".Localize(), requiredExtrapolation, mod.MaxAllowedWavelengthExtrapolation));
                                            // Too much extrapolation: current spectra become
                                            // unsafe and the stored status becomes invalid.
                                            flagCurrent = SpectralStatusFlags.Unsafe_WaveTrace;
                                            flagNext = SpectralStatusFlags.Invalid_WaveTrace;
                                        }
                                        else
                                        {
                                            Logger.Information(mod.Name, string.Format("WaveTrace updated to: {0:F2} nm".Localize(), peakX.Value), false);
                                            // All checks passed, so both flags are cleared to
                                            // None.
                                            flagCurrent = SpectralStatusFlags.None;
                                            flagNext = SpectralStatusFlags.None;
                                        }
                                    }
                                    else
                                    {
                                        Logger.Warning(mod.Name, $"WaveTrace difference too high: {drift} nm (detection quality: {deriv2nd})");
                                        // Drift beyond the module limit is handled like excessive
                                        // extrapolation: unsafe now, invalid next.
                                        flagCurrent = SpectralStatusFlags.Unsafe_WaveTrace;
                                        flagNext = SpectralStatusFlags.Invalid_WaveTrace;
                                    }
                                }
                                else
                                {
                                    Logger.Warning(mod.Name, $"Detected peak for WaveTrace ({peakX.Value:F2} nm) may be invalid (2nd derivative is {deriv2nd.Value:F5} and < {threshold.Value:F5}, average = {average})");
                                    // A weak peak (second derivative below the threshold) marks
                                    // both current and next as unsafe; the peak is still returned.
                                    flagCurrent = SpectralStatusFlags.Unsafe_WaveTrace;
                                    flagNext = SpectralStatusFlags.Unsafe_WaveTrace;
                                }
                            }
                            else
                            {
                                // Detection failed. Without a factory value both flags are
                                // invalid; with one both are unsafe, and a missing module current
                                // value is seeded from the factory value.
                                Logger.Warning(mod.Name, $"Could not detect peak for WaveTrace of reference buffer {index}");
                                curr = mod.CheckWavelengthOrig;
                                if(!curr.HasValue)
                                {
                                    flagCurrent = SpectralStatusFlags.Invalid_WaveTrace;
                                    flagNext = SpectralStatusFlags.Invalid_WaveTrace;
                                }
                                else
                                {
                                    flagCurrent = SpectralStatusFlags.Unsafe_WaveTrace;
                                    curr = mod.CheckWavelengthCurrent;
                                    if (!curr.HasValue)
                                    {
                                        mod.CheckWavelengthCurrent = mod.CheckWavelengthOrig;
                                    }
                                    flagNext = SpectralStatusFlags.Unsafe_WaveTrace;
                                }
                            }
                        }
                        else
                        {
                            // Nothing can be measured, so the next status is cleared and success
                            // stays true.
                            flagNext = null;
                            var msg = buf == null || buf.IsEmpty ? "WaveTrace can not be updated because of missing internal reference." : "WaveTrace can not be updated because of missing dark for internal reference.";
                            Logger.Information(mod.Name, msg, false);
                        }
                    }
                }
            }
            return success;
        }

        private static void UpdateCurrentWaveTrace(this SpectrumSourceCompensation ssc, ReferenceBufferIndex index, double peakX, SpectralStatusFlags? flagCurrent)
        {
            // Non-bypass compensations store the internal-reference result on their Dark buffer
            // instead.
            if (index == ReferenceBufferIndex.MaxRefInt)
            {
                if (!ssc.IsBypass)
                {
                    // defer update to the dark buffer
                    index = ReferenceBufferIndex.Dark;
                }
            }
            var buf = ssc.GetBuffer(index, out bool exists);
            if (exists)
            {
                // Reached only by a bypass compensation with the internal reference.
                if (index == ReferenceBufferIndex.MaxRefInt)
                {
                    var mod = ssc.SpectrumSource.Module as SpectralModuleBase;
                    // The buffer's existing value, current first and factory second, decides
                    // whether it may be overwritten.
                    var checkwavelengthnominal = buf.CheckWavelengthCurrent ?? buf.CheckWavelengthOrig;
                    // Module, buffer and dark buffer take the new peak only when the result is
                    // unflagged or nothing was stored, so an unsafe or invalid result never
                    // replaces an earlier value.
                    if (!flagCurrent.HasValue || flagCurrent == SpectralStatusFlags.None || !checkwavelengthnominal.HasValue)
                    {
                        mod.CheckWavelengthCurrent = peakX;
                        mod.CheckWavelengthStatus = flagCurrent;
                        buf.SetCheckWavelengthCurrent(peakX, flagCurrent);
                        var darkBuf = ssc.GetBuffer(ReferenceBufferIndex.Dark, out bool darkExists);
                        if (darkExists)
                        {
                            darkBuf.SetCheckWavelengthCurrent(peakX, flagCurrent);
                        }
                    }
                }
                else
                {
                    // Every other index, including the Dark redirect, always takes the new value
                    // and flag.
                    buf.SetCheckWavelengthCurrent(peakX, flagCurrent);
                }
            }
        }

        /// <summary>
        /// Starts true and only ever switches to false. Sample sources are checked first, then the
        /// unit's references, and either check can clear the result.
        /// </summary>
        public static bool IsBypassRefSafe(ISpectralMeasurementUnit smu)
        {
            var result = true;
            foreach (var ssc in smu.SpectrumSources)
            {
                if (ssc.SpectralType == SpectralMeasurementChannelType.Sample)
                {
                    var srcSsc = ssc.SourceCompensation;
                    // Empty maximum-reference or sample buffers, or any status bit outside
                    // FlagsExtension.NotUnsafeOrInvalidFlags, make the result unsafe.
                    if (srcSsc.BufferMaxRef.IsEmpty || (srcSsc.BufferMaxRef.StatusFlags & ~FlagsExtension.NotUnsafeOrInvalidFlags) != 0)// any flag expect unsafe or invalid
                    {
                        result = false;
                        break;
                    }
                    else if (srcSsc.BufferSample.IsEmpty || (srcSsc.BufferSample.StatusFlags & ~FlagsExtension.NotUnsafeOrInvalidFlags) != 0)// any flag expect unsafe or invalid
                    {
                        result = false;
                        break;
                    }
                    // The second and third references are checked only when their extended info
                    // says they came from a sample channel.
                    var srcSpectra = srcSsc.GetReferences().ToArray();
                    var srcSpectrumInformation = srcSpectra[1]?.ExtendedInfo;
                    if (srcSpectrumInformation != null && srcSpectrumInformation.SourceType == SpectralMeasurementChannelType.Sample)
                    {
                        if (srcSpectrumInformation.IsInvalid || srcSpectrumInformation.IsUnsafe)
                        {
                            result = false;
                            break;
                        }
                    }
                    var srcWhiteSpectrumInformation = srcSpectra[2]?.ExtendedInfo;
                    if (srcWhiteSpectrumInformation != null && srcWhiteSpectrumInformation.SourceType == SpectralMeasurementChannelType.Sample)
                    {
                        if (srcWhiteSpectrumInformation.IsInvalid || srcWhiteSpectrumInformation.IsUnsafe)
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }

            // The unit-level references get the same check; a break above leaves only the first
            // loop, so this loop still runs.
            var mu = smu as SpectralMeasurementUnitBase;
            if (mu != null)
            {
                foreach (var ssc in mu.GetReferences())
                {
                    var srcSpectra = ssc.ToArray();

                    var srcSpectrumInformation = srcSpectra[1]?.ExtendedInfo;
                    if (srcSpectrumInformation != null && srcSpectrumInformation.SourceType == SpectralMeasurementChannelType.Sample)
                    {
                        if (srcSpectrumInformation.IsInvalid)
                        {
                            result = false;
                            break;
                        }
                        if (srcSpectrumInformation.IsUnsafe)
                        {
                            result = false;
                            break;
                        }
                    }
                    var srcWhiteSpectrumInformation = srcSpectra[2]?.ExtendedInfo;
                    if (srcWhiteSpectrumInformation != null && srcWhiteSpectrumInformation.SourceType == SpectralMeasurementChannelType.Sample)
                    {
                        if (srcWhiteSpectrumInformation.IsInvalid)
                        {
                            result = false;
                            break;
                        }
                        if (srcWhiteSpectrumInformation.IsUnsafe)
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            return result;
        }
    }
}
