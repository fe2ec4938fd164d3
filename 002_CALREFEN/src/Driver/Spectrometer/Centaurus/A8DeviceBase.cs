/*
 * Adds service-mode mirror routines for A8 units on top of the A10 device base.
 * MirrorPositioningTest drives the mirror repeatedly through every stored position and saves one
 * spectrum file per position. MirrorAdjustmentR scans the mirror range, locates the zero-order and
 * reflection peaks and an S point between them, and can store the new increments on the hardware.
 * Both initialize the unit with a closed beam if needed, or re-zero the mirror otherwise, and
 * restore the beam state and initialization in finally. EvaluatePeakPositionA8 fits a parabola
 * over the half-maximum window, and SearchNearestPlateau snaps its vertex to a flat stretch of the
 * scan.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using CALREFEN.Babel;
    using CALREFEN.Common;
    using CALREFEN.Common.Constants;
    using CALREFEN.Common.Data;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Common.UI;
    using CALREFEN.Common.Utility;
    using CALREFEN.Composables;
    using CALREFEN.Composables.Action;
    using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
    using CALREFEN.Math.Derivation;
    using MathNet.Numerics;
    using SpectrometerDeviceBase = CALREFEN.Driver.Spectrometer.SpectrometerDeviceBase;

    public abstract class A8DeviceBase : A10DeviceBase
    {
        /// <summary>
        /// A8 devices report true here; the routines below use it for the "SN A8" label and pass it
        /// to the file writers.
        /// </summary>
        public override bool IsA8
        {
            get { return true; }
        }

        #region Mirror positioning test

        /// <summary>
        /// Service-mode repeatability test. It asks for an integration time and a cycle count, then
        /// records one raw spectrum at every distinct mirror position in each cycle. Each
        /// position's spectra go to a separate file, and the files are saved with a summary of the
        /// stored increments.
        /// </summary>
        [ComposableAction("MirrorPositioningTest", "://L/SMirrorPositioningTest", IsServiceModeOnly = true)]
        public ComposableActionResult MirrorPositioningTest()
        {
            var mainDescr = StringExtensions.Localize("Create mirror scan");
            var msgAborted = "Aborted by user or error. No changes were made.";
            var spec = this.SpectralUnit;
            if (spec == null)
            {
                return new ComposableActionResult(false, mainDescr, StringExtensions.Localize("Missing configured measurement unit"));
            }

            if (!spec.IsEnabled)
            {
                return new ComposableActionResult(false, mainDescr, StringExtensions.Localize("Configured measurement unit is not enabled"));
            }

            // jdc gives access to GetModule, which supplies the VIS module's serial, wavelength
            // array and integration-time range.
            var dc = DeviceCtrlBase.CreateDeviceCtrl(spec);
            var jdc = dc as DeviceCtrlBase;
            // At least one spectrometer module and one motor are required, because the mirror is
            // moved by the motor at multiplexer index 0.
            if (dc.GetModuleNumb() < 1)
            {
                return new ComposableActionResult(false,
                    StringExtensions.Localize("Missing configured module"),
                    StringExtensions.Localize("VIS module is required."));
            }

            if (dc.GetMotorNumb() < 1)
            {
                return new ComposableActionResult(false,
                    StringExtensions.Localize("Missing configured multiplexer"),
                    StringExtensions.Localize("Mirror is controlled by motor"));
            }

            // Both values are captured before anything changes, so the finally block can restore
            // the beam state and de-initialize only when this method did the initialization.
            var wasInit = ((IIsInitialized)spec).IsInitialized;
            var ofrStateDefault = spec.DefaultMeasuringBeamState;
            try
            {
                var resultFiles = new List<string>();
                var measTime = CalrefenDateTime.Now;

                // An uninitialized unit is brought up with the measuring beam closed; an already
                // running unit is re-referenced instead, so later absolute increments refer to a
                // fresh zero.
                if (!wasInit)
                {
                    spec.DefaultMeasuringBeamState = MeasuringBeamState.Closed;
                    spec.Init();
                }
                else
                {
                    FindZeroIncrement(dc, 0); // zero is an official must before we drive to positions
                }

                // Only the VIS module is measured, and its wavelength array labels every saved
                // spectrum.
                var indexModule = CentaurusDeviceBaseEthernet.GetVisModule(dc);
                var module = jdc.GetModule(indexModule);
                var moduleSn = module.ModuleSerial;
                var defaultIndexMuxMirror = 0u;
                // Index 0 selects the mirror on the multiplexer; the same index is used for the
                // serial number, the increment table and every DriveToIncrement call.
                var sn = dc.GetSerialNoA8A10(defaultIndexMuxMirror);
                var wavelengthArray = module.WavelengthArray;

                var inputRequests = new List<SpectrometerDeviceBase.InputRequest>();
                var cycleNumb = 100;
                inputRequests.Add(new SpectrometerDeviceBase.InputRequest(StringExtensions.Localize("Integration time"), "20"));
                inputRequests.Add(new SpectrometerDeviceBase.InputRequest(StringExtensions.Localize("Number of cycles"), "100"));
                // GetInputs returns false when the user cancels; the action then ends before
                // integration time or averaging are changed.
                if (!SpectrometerDeviceBase.GetInputs(StringExtensions.Localize("Mirror parameters"), inputRequests))
                    return new ComposableActionResult(false, StringExtensions.Localize(msgAborted), "");

                // Requests are read back by position: index 0 holds the integration time and index
                // 1 the cycle count.
                var index = 0;
                if (!double.TryParse(inputRequests[index].Value, out double integTimeMs))
                    return new ComposableActionResult(false, StringExtensions.Localize("Invalid integration time"), "(" + inputRequests[index].Value + " ms)");
                var integRange = module.IntegrationTimeMsWithRange;
                // The integration time must lie inside the module's inclusive range. With a 1–1000
                // ms range, 20 ms passes, while 0.5 ms is rejected and the bounds are reported.
                if (integTimeMs < integRange.Min || integTimeMs > integRange.Max)
                    return new ComposableActionResult(false, StringExtensions.Localize("Invalid integration time"), string.Format(StringExtensions.Localize("({0:F1} outside of range {1:F1} - {2:F1})"), integTimeMs, integRange.Min, integRange.Max));
                index = 1;
                // Any integer is accepted. A count of zero or less makes ScanPositions measure
                // nothing, so every position file is written from an empty list.
                if (!Int32.TryParse(inputRequests[index].Value, out cycleNumb))
                    return new ComposableActionResult(false, StringExtensions.Localize("Invalid cycle number"), "(" + inputRequests[index].Value + ")");

                // Each spectrum averages five readings, and the same count is written into the
                // files.
                var numbAverage = 5u;

                dc.SetIntegrationTimeMs(indexModule, integTimeMs);
                dc.SetAverage(indexModule, numbAverage);

                // One slot per mirror position, indexed by the MirrorPos value cast to uint, so
                // those values must stay within 0..4; GetAllIncrements fills the slots with the
                // increments currently stored for mux index 0.
                var posIncrements = new int[5];
                GetAllIncrements(dc, defaultIndexMuxMirror, posIncrements, IsA10c);

                var resultList = new Dictionary<MirrorPos, List<SpectrometerDeviceBase.PosResult>>();
                // Distinct guards against enum members that share a value; without it, Add would
                // throw on a duplicate key.
                foreach (MirrorPos elem in Enum.GetValues(typeof(MirrorPos)).Cast<MirrorPos>().Distinct())
                    resultList.Add(elem, new List<SpectrometerDeviceBase.PosResult>());
                ScanPositions(dc, indexModule, defaultIndexMuxMirror, posIncrements, cycleNumb,
                    resultList);
                // One file per position, named by the enum description, or by an empty string when
                // there is none.
                foreach (MirrorPos elem in Enum.GetValues(typeof(MirrorPos)).Cast<MirrorPos>().Distinct())
                {
                    var desc = elem.ToDescription() ?? "";
                    var resultFile = WriteScanAsAspectFile(resultList[elem],
                        wavelengthArray, sn, desc, numbAverage, integTimeMs,
                        measTime, IsA8, IsA10c);
                    resultFiles.Add(resultFile);
                }

                // The summary lists the integration time, the A8/A10 serial, the spectrometer
                // serial and then each position with its stored increment; it is both saved and
                // shown.
                var infoResult0 = string.Format(StringExtensions.Localize("Integration time (ms): {0:F1}"), integTimeMs);
                infoResult0 += Environment.NewLine;
                infoResult0 += "SN A" + (IsA8 ? "8" : "10") + ": " + sn;
                infoResult0 += Environment.NewLine;
                infoResult0 += "SN spectrometer: " + spec.DeviceSerial;
                infoResult0 += Environment.NewLine;
                foreach (MirrorPos elem in Enum.GetValues(typeof(MirrorPos)).Cast<MirrorPos>().Distinct())
                {
                    infoResult0 += $"{Environment.NewLine}{elem.ToDescription()}: {posIncrements[(uint)elem]}";
                }

                // SaveResult stores the summary and files under the A8/A10 serial and returns the
                // folder; zipData1 travels with the result so the caller receives the archive.
                var resultFolder = SaveResult(sn, infoResult0, "MirrorPositioningTest", measTime, resultFiles, true,
                    false, out var zipData1);
                var msg = infoResult0 + Environment.NewLine;
                msg += Environment.NewLine;
                msg += string.Format(StringExtensions.Localize("Results are saved under '{0}'"), resultFolder);
                return new ComposableActionResult(true, StringExtensions.Localize("Mirror positioning test complete"), msg, true, zipData1);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // This runs on success, on the early returns inside try and on exceptions alike,
                // so the default beam state is always restored.
                spec.DefaultMeasuringBeamState = ofrStateDefault;
                if (!wasInit)
                {
                    spec.DeInit();
                }
            }
        }

        /// <summary>
        /// Measures cycle by cycle: each cycle visits every position once, so 3 cycles over 5
        /// positions make 15 moves and leave one spectrum per cycle in each list. Increment holds
        /// the cycle number rather than a motor increment, and only the first row of each raw
        /// measurement is kept.
        /// </summary>
        private static void ScanPositions(IDeviceControl dc, uint indexModule, uint indexMuxMirror,
            int[] posIncrements, int cycleNumb, Dictionary<MirrorPos, List<SpectrometerDeviceBase.PosResult>> resultList)
        {
            for (var cycle = 0; cycle < cycleNumb; cycle++)
            {
                foreach (MirrorPos elem in Enum.GetValues(typeof(MirrorPos)).Cast<MirrorPos>().Distinct())
                {
                    dc.DriveToIncrement(indexMuxMirror, posIncrements[(uint)elem]);
                    var rawSpec = CentaurusDeviceBaseEthernet.MeasureModule(dc, indexModule);

                    resultList[elem].Add(
                        new SpectrometerDeviceBase.PosResult()
                        {
                            Increment = cycle,
                            Values = rawSpec[0],
                        });
                }
            }
        }
        #endregion

        #region Mirror adjustment

        /// <summary>
        /// The transmission variant is hidden and always reports failure for this device family.
        /// </summary>
        [ComposableAction("MirrorAdjustmentT", "://L/SAdjustMirrorPositionsT", IsVisible = false)]
        public override ComposableActionResult MirrorAdjustmentT(ServiceModeActionParameter parameter)
        {
            return new ComposableActionResult(false, "not available yet");
        }


        /// <summary>
        /// Reflection adjustment. It rejects units whose A8/A10 SAP number differs from the A8 one
        /// and coarse-scans the upper third of the range to set the integration time on the lamp
        /// peak. It then repeats full scans until zero order, R and S are found or the user stops.
        /// parameter.Value decides whether the user must confirm before the increments are saved.
        /// </summary>
        [ComposableAction("MirrorAdjustmentR", "://L/SAdjustMirrorPositions", "://L/S")]
        public override ComposableActionResult MirrorAdjustmentR(ServiceModeActionParameter parameter)
        {
            const string dataResultName = "AdjustedMirrorPositionsR";
            var mainDescr = StringExtensions.Localize("AdjustMirrorPositionsR");

            var spec = this.SpectralUnit;
            if (spec == null)
            {
                return new ComposableActionResult(false, mainDescr, StringExtensions.Localize("Missing configured measurement unit"));
            }

            if (!spec.IsEnabled)
            {
                return new ComposableActionResult(false, mainDescr, StringExtensions.Localize("Configured measurement unit is not enabled"));
            }

            var dc = DeviceCtrlBase.CreateDeviceCtrl(spec);
            var jdc = dc as DeviceCtrlBase;
            if (dc.GetModuleNumb() < 1)
            {
                return new ComposableActionResult(false,
                    StringExtensions.Localize("Missing configured module"),
                    StringExtensions.Localize("VIS module is required."));
            }

            if (dc.GetMotorNumb() < 1)
            {
                return new ComposableActionResult(false,
                    StringExtensions.Localize("Missing configured multiplexer"),
                    StringExtensions.Localize("Mirror is controlled by motor"));
            }

            var wasInit = ((IIsInitialized)spec).IsInitialized;
            var ofrStateDefault = spec.DefaultMeasuringBeamState;
            try
            {
                var resultFiles = new List<string>();
                var measTime = CalrefenDateTime.Now;
                var msgAborted = "Aborted by user or error. No changes were made.";

                if (!wasInit)
                {
                    spec.DefaultMeasuringBeamState = MeasuringBeamState.Closed;
                    spec.Init();
                }
                else
                {
                    FindZeroIncrement(dc, 0); // zero is an official must before we drive to positions
                }

                // CompareTo returns 0 only on an exact match, so any other part number ends the
                // action here; the return is inside try, so the unit is still restored.
                var sap = dc.GetSapNoA8A10(0);
                if (sap.CompareTo("2206-975") != 0)
                {
                    var msgSap = string.Format(StringExtensions.Localize("RequiredAvailable{0}{1}"), $"A8 (2206-975)", sap);
                    return new ComposableActionResult(false, StringExtensions.Localize("Not supported OFR"), msgSap);
                }

                var indexModule = CentaurusDeviceBaseEthernet.GetVisModule(dc);
                var module = jdc.GetModule(indexModule);
                var moduleSn = module.ModuleSerial;
                var defaultIndexMuxMirror = 0u;
                var sn = dc.GetSerialNoA8A10(defaultIndexMuxMirror);
                var wavelengthArray = module.WavelengthArray;
                // These are only starting values for the coarse scan; AutoInteg later replaces the
                // integration time.
                var integTimeMs = 10.0;
                var averageCount = 5u;
                dc.SetIntegrationTimeMs(indexModule, integTimeMs);
                dc.SetAverage(indexModule, averageCount);
                var posIncrements = new int[5];
                // newIncrements starts as a copy of the stored values, so any slot not re-measured
                // keeps its old increment. utilized marks the results that the summary flags as
                // possibly unsafe.
                var newIncrements = new int[posIncrements.Length];
                var utilized = new bool[posIncrements.Length];
                GetAllIncrements(dc, defaultIndexMuxMirror, posIncrements, IsA10c);
                for (var i = 0; i < posIncrements.Length; i++)
                {
                    newIncrements[i] = posIncrements[i];
                }
                // If the user declines, the action ends and nothing is written to the hardware.
                if (!SpectrometerDeviceBase.OkCancelMsg(StringExtensions.Localize("Please provide the reflection standard into measuring beam."), ""))
                    return new ComposableActionResult(false, StringExtensions.Localize(msgAborted), "");

                // we do a big scan first
                var endInc = dc.GetMaxIncrement(defaultIndexMuxMirror);
                // The coarse scan covers only the upper third, where the zero-order peak lies,
                // with a step of endInc/300. For endInc 30000 it runs from 20000 to 30000 in steps
                // of 100, giving about 100 samples.
                var startInc = 2 * endInc / 3;
                ScanAndBuildSection(dc, indexModule, defaultIndexMuxMirror, startInc, endInc, out var pixel4Scan, out var sectX, out var sectY, out var fullScanResult, (int)Math.Round(endInc / 300.0));
                EvaluatePeakPositionA8(sectX, sectY, out var incMaxY, out var maxYOfIncMaxY, startInc, endInc);
                var maxRawSignal = sectY.Max(); // maximum raw signal at lamp position
                // The lamp check threshold is 10% of the ADC span above AdcMin, for example 6553.5
                // for AdcMin 0 and AdcMax 65535. Below it, the raw scan and section are still
                // saved for diagnosis before the action fails.
                var minLevel4Signal = 0.1 * (module.AdcMax - module.AdcMin) + module.AdcMin;
                if (maxRawSignal < minLevel4Signal)
                {
                    // no lamp ? no result !
                    // not enough signal...don't try to evaluate
                    var resultFile2 = WriteScanAsAspectFile(fullScanResult,
                        wavelengthArray, sn, "FullScan R", averageCount, integTimeMs,
                        measTime, IsA8, IsA10c);
                    resultFiles.Add(resultFile2);
                    var resultFile = CentaurusDeviceBaseEthernet.WriteSectionAsAspectFile(sectX, sectY, averageCount, integTimeMs, sn, moduleSn, "R", "", pixel4Scan, measTime, IsA8, IsA10c);
                    resultFiles.Add(resultFile);
                    var msg2 = string.Format(StringExtensions.Localize("Raw signal too low (maximum {0:F1} < {1:F1} for integration time {2:F1} ms)."), maxRawSignal, minLevel4Signal, integTimeMs);
                    var resultFolder2 = SaveResult(sn, msg2, $"{dataResultName}", measTime, resultFiles, true,
                        false, out var zipData2);
                    msg2 += Environment.NewLine;
                    msg2 += StringExtensions.Localize("Please check lamp.");
                    return new ComposableActionResult(false, msg2, string.Format(StringExtensions.Localize("Results are saved under '{0}'"), resultFolder2), true, zipData2);
                }


                // very purist method for finding a higher peak
                dc.DriveToIncrement(defaultIndexMuxMirror, Math.Min(endInc, (int)Math.Round(incMaxY)));

                // AutoInteg looks for an integration time of up to 50 ms that puts the live
                // maximum at the peak between 50% and 90% of the ADC span; integTimeMs is updated
                // by ref, and maxLive returns the last maximum.
                var minVal = 0.5;
                var maxVal = 0.9;
                var maxInteg = 50.0;

                // These two levels are used to classify and report a failed AutoInteg.
                var maxLevel = maxVal * (module.AdcMax - module.AdcMin) + module.AdcMin;
                minLevel4Signal = minVal * (module.AdcMax - module.AdcMin) + module.AdcMin;
                var res = CentaurusDeviceBaseEthernet.AutoInteg(jdc, indexModule, maxInteg, minVal, maxVal, ref integTimeMs, out var maxLive);
                // Any result other than 1 is a failure. maxLive within 5 counts of AdcMax is
                // reported as saturation, a value below the 50% level as too low, and anything
                // else as outside the target band.
                if (res != 1)
                {
                    var msg2 = "Error determining integration time";
                    if (maxLive >= module.AdcMax - 5.0) // that measurement was wild;
                    {
                        msg2 = string.Format(StringExtensions.Localize("Raw signal saturated (maximum {0:F1} for integration time {1:F1} ms)."), maxLive, integTimeMs);
                    }
                    else if (maxLive < minLevel4Signal)
                    {
                        msg2 = string.Format(StringExtensions.Localize("Raw signal too low (maximum {0:F1} < {1:F1} for integration time {2:F1} ms)."), maxLive, minLevel4Signal, integTimeMs);
                    }
                    else
                    {
                        msg2 = string.Format(StringExtensions.Localize("Maximum level of raw signal ({3:F1}) was outside of range {0:F1} - {1:F1} for integration times <= {2:F1} ms."), minLevel4Signal, maxLevel, maxInteg, maxLive);
                    }

                    return new ComposableActionResult(false, mainDescr, msg2);
                }

                // full range once more...
                startInc = 0;
                string msg;
                bool ok;
                // Each pass re-zeroes the mirror, scans the whole range with a step of endInc/500
                // and evaluates it. A failed check sets msg, and continue jumps straight to the
                // loop condition, which offers a retry. The loop ends when all checks pass or the
                // user answers No.
                do
                {
                    FindZeroIncrement(dc, 0);
                    msg = "";
                    ScanAndBuildSection(dc, indexModule, defaultIndexMuxMirror, -1, -1, out pixel4Scan, out sectX, out sectY, out fullScanResult, (int)Math.Round((endInc - startInc) / 500.0));

                    // zero order and position
                    var rangeStart = endInc * 2 / 3;
                    var rangeEnd = endInc;
                    // Zero order is searched in the top third and needs a fitted peak above 20% of
                    // the ADC span; for endInc 30000 the search range is 20000 to 30000.
                    minLevel4Signal = 0.2 * (module.AdcMax - module.AdcMin) + module.AdcMin;
                    var found = EvaluatePeakPositionA8(sectX, sectY, out incMaxY,
                        out maxYOfIncMaxY, rangeStart, rangeEnd);
                    ok = (maxYOfIncMaxY > minLevel4Signal);
                    if (!ok)
                    {
                        msg = string.Format(StringExtensions.Localize("Maximum ({0:F1}) for position of internal reference too low."), maxYOfIncMaxY);
                        continue;
                    }

                    // Peaks are stored rounded to whole increments.
                    newIncrements[(uint)MirrorPos.Zero] = (int)Math.Round(incMaxY);
                    // This is true when SearchNearestPlateau found no flat stretch; the fitted
                    // vertex is then used and the summary flags the value as possibly unsafe.
                    utilized[(uint)MirrorPos.Zero] = !found;

                    // reflection position
                    rangeStart = Math.Max(startInc, endInc / 5); // there should be more space to reflection at this point
                    rangeEnd = endInc * 2 / 3; // but not too close to zero order
                    found = EvaluatePeakPositionA8(sectX, sectY, out incMaxY,
                        out maxYOfIncMaxY, rangeStart, rangeEnd);
                    ok = (incMaxY > rangeStart && incMaxY < rangeEnd); // actually just to spare log entries we compare whether peak was found here
                    if (!ok)
                    {
                        msg = string.Format(StringExtensions.Localize("No valid peak in range from {0} to {1} increments."), rangeStart, rangeEnd);
                        continue;
                    }

                    // The reflection threshold is 6% of the peak height above AdcMin, with the
                    // peak capped at AdcMax; for example, AdcMin 100 and a peak of 1100 give 160.
                    minLevel4Signal = 0.06 * (Math.Min(maxYOfIncMaxY, module.AdcMax) - module.AdcMin) + module.AdcMin;
                    ok = (maxYOfIncMaxY > minLevel4Signal);
                    if (!ok)
                    {
                        msg = string.Format(StringExtensions.Localize("Maximum ({0:F1}) for reflection position too low."), maxYOfIncMaxY);
                        continue;
                    }

                    // R is recorded like Zero: the rounded vertex, flagged when no plateau was
                    // found.
                    newIncrements[(uint)MirrorPos.R] = (int)Math.Round(incMaxY);
                    utilized[(uint)MirrorPos.R] = !found;

                    // get S position
                    var incLeft = CentaurusDeviceBaseEthernet.DetermineIncrementIndexForMinMax(sectX, sectY, 5, true, newIncrements[(uint)MirrorPos.R], newIncrements[(uint)MirrorPos.Zero]);
                    newIncrements[(uint)MirrorPos.S] = (int)Math.Round(sectX[incLeft]);
                    utilized[(uint)MirrorPos.S] = false;
                } while (!ok && (SpectrometerDeviceBase.MsgBox(StringExtensions.Localize("Use another reflection standard and/or check position of standard.") + "\n" + StringExtensions.Localize("Retry ?"), msg, MessageDialogStyle.AffirmativeAndNegative,
                             1, new[] { StringExtensions.Localize("Button_Yes"), StringExtensions.Localize("Button_No") }) ==
                         MessageDialogResult.Affirmative));

                // T from Null
                newIncrements[(uint)MirrorPos.T] = 0;
                utilized[(uint)MirrorPos.T] = false;

                // The last full scan and section are saved whether or not the loop succeeded, and
                // msg carries the last failure into the summary.
                var resultFile3 = WriteScanAsAspectFile(fullScanResult,
                    wavelengthArray, sn, "FullScan R", averageCount, integTimeMs,
                    measTime, IsA8, IsA10c);
                resultFiles.Add(resultFile3);
                var resultFile4 = CentaurusDeviceBaseEthernet.WriteSectionAsAspectFile(sectX, sectY, averageCount, integTimeMs, sn, moduleSn, "R", "", pixel4Scan, measTime, IsA8, IsA10c);
                resultFiles.Add(resultFile4);
                var msg1 = BuildResultTxtA8(integTimeMs, pixel4Scan, posIncrements, newIncrements,
                    utilized, msg);
                msg1 += "SN A" + (IsA8 ? "8" : "10") + ": " + sn;
                msg1 += Environment.NewLine;
                msg1 += "SN spectrometer: " + spec.DeviceSerial;
                msg1 += Environment.NewLine;
                // Saving requires a successful loop, and with parameter.Value false it proceeds
                // without asking. When the user is asked, a No button is offered only if some
                // value is flagged unsafe; otherwise the dialog has only the affirmative choice.
                var saved = ok && (!parameter.Value || SpectrometerDeviceBase.MsgBox(StringExtensions.Localize("Save new increments on hardware ?"),
                                  msg1, (utilized.Any(x => x) ? MessageDialogStyle.AffirmativeAndNegative : MessageDialogStyle.Affirmative),
                                  1, new[] { StringExtensions.Localize("Button_Yes"), StringExtensions.Localize("Button_No") }) ==
                          MessageDialogResult.Affirmative);
                if (saved)
                {
                    try
                    {
                        const uint indexIfrPosFw = 3u;
                        // A nonzero read-back for index 3, with the third argument true, is taken
                        // to mean firmware values exist. If they do not, each position is first
                        // also written with the last argument true; index 3 is written last with
                        // the first flag set.
                        var ifpFwIndicesAvailable = (dc.GetIncrementsForPosition(defaultIndexMuxMirror, indexIfrPosFw, true) != 0);
                        foreach (uint elem in Enum.GetValues(typeof(MirrorPos)).Cast<MirrorPos>().Distinct())
                        {
                            if (!ifpFwIndicesAvailable)
                            {
                                // dirty hack (that's possibly the only safe way to make it work)
                                dc.SaveIncrementsForPosition(defaultIndexMuxMirror, elem, newIncrements[elem],
                                    false, true);
                            }

                            dc.SaveIncrementsForPosition(defaultIndexMuxMirror, elem, newIncrements[elem], false, false);
                        }

                        dc.SaveIncrementsForPosition(defaultIndexMuxMirror, indexIfrPosFw, newIncrements[indexIfrPosFw],
                            true, false); // save ZS finally, so all params are okay if power fails during this action
                    }
                    catch (Exception e)
                    {
                        // A failure while writing marks the result as not saved and replaces the
                        // summary with the exception text.
                        saved = false;
                        msg1 = e.Message;
                    }
                }

                // The returned success flag means the increments were written, not merely that the
                // peaks were found.
                var extension = saved ? "Changes are saved on hardware." : msgAborted;
                var resultFolder = SaveResult(sn, msg1 + StringExtensions.Localize(extension), dataResultName, measTime, resultFiles, true,
                    false, out var zipData1);
                msg1 += Environment.NewLine;
                msg1 += string.Format(StringExtensions.Localize("Results are saved under '{0}'"), resultFolder);
                return new ComposableActionResult(saved, StringExtensions.Localize(extension), msg1, true, zipData1);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                spec.DefaultMeasuringBeamState = ofrStateDefault;
                if (!wasInit)
                {
                    spec.DeInit();
                }
            }
        }

        /// <summary>
        /// Formats the adjustment summary: integration time, scan pixel, one "description: old
        /// -&gt; new" line per distinct position with a warning suffix where maybeUnsafeResult is
        /// set, and finally errMsg when it is not blank. Both increment arrays are indexed by the
        /// MirrorPos value.
        /// </summary>
        protected static string BuildResultTxtA8(double integTimeMs, int pixel4Scan, int[] oldIncrements,
            int[] newIncrements, bool[] maybeUnsafeResult, string errMsg)
        {
            var msg1 = string.Format(StringExtensions.Localize("Integration time (ms): {0}"), integTimeMs);
            msg1 += Environment.NewLine;
            msg1 += string.Format(StringExtensions.Localize("Pixel (R) = {0}"), pixel4Scan);
            msg1 += Environment.NewLine;

            foreach (var elem in Enum.GetValues(typeof(MirrorPos)).OfType<MirrorPos>().Distinct())
            {
                var ii = (uint) elem;
                msg1 += Environment.NewLine;
                msg1 += $"{elem.ToDescription()}: {oldIncrements[ii]} -> {newIncrements[ii]}";
                if (maybeUnsafeResult[ii])
                    msg1 += StringExtensions.Localize(" (value may be unsafe)");
            }

            msg1 += Environment.NewLine;
            if (!string.IsNullOrWhiteSpace(errMsg))
            {
                msg1 += errMsg;
                msg1 += Environment.NewLine;
            }

            return msg1;
        }

        /// <summary>
        /// Computes the area centre of origY over the inclusive index range as the y-weighted mean
        /// of origX, after subtracting the window minimum when useBaseline is set. For x 10, 11, 12
        /// with y 2, 4, 2, both ways give 11. Weights that sum to zero, such as a flat window with
        /// baseline, give 0/0, which is NaN.
        /// </summary>
        private static void CorrectPeakWithAreaCentre(out double peakX, double[] origX,
            double[] origY, int startIndex, int endIndex, bool useBaseline)
        {
            var baselineY = 0.0;
            if (useBaseline)
            {
                var sect = new double[endIndex - startIndex + 1];
                Array.Copy(origY, startIndex, sect, 0, sect.Length);
                baselineY = sect.Min();
            }
            var nominator = 0.0;
            var denominator = 0.0;
            for (var i = startIndex; i <= endIndex; i++)
            {
                var value = origY[i] - baselineY;
                denominator += value;
                nominator += value * origX[i];
            }

            peakX = nominator / denominator;

        }

        /// <summary>
        /// Locates one peak between startX and endX. It starts from the sample picked by
        /// DetermineIncrementIndexForMinMax, widens the window until the signal falls to half that
        /// sample or the array ends, and fits a quadratic there. The vertex x = -c1/(2·c2) and its
        /// fitted y are then refined by SearchNearestPlateau, whose result is returned.
        /// Coefficients -2400, 100, -1, for example, give x 50 and y 100.
        /// </summary>
        private static bool EvaluatePeakPositionA8(double[] sectX, double[] sectY, out double peakX,
            out double peakY, double startX, double endX)
        {
            var incMax = CentaurusDeviceBaseEthernet.DetermineIncrementIndexForMinMax(sectX, sectY, 5, false, startX, endX);
            // A negative index means no candidate in the range; the exception propagates out of
            // the mirror action.
            if (incMax < 0)
                throw new ArgumentOutOfRangeException();
            var halfMaxY = sectY[incMax] / 2.0;
            var incLeft = incMax;
            // The window includes the first sample at or below half maximum on each side, or stops
            // at the array end.
            while (incLeft > 0 && sectY[incLeft] > halfMaxY)
                incLeft--;
            var incRight = incMax;
            while (incRight < sectY.Length - 1 && sectY[incRight] > halfMaxY)
                incRight++;
            var numbAround = incRight - incLeft + 1;
            var beforeX = new double[numbAround];
            var beforeY = new double[numbAround];
            Array.Copy(sectX, incLeft, beforeX, 0, numbAround);
            Array.Copy(sectY, incLeft, beforeY, 0, numbAround);
            var coeffs = Fit.Polynomial(beforeX, beforeY, 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.Svd);
            peakX = -1.0 * coeffs[1] / (2.0 * coeffs[2]);
            peakY = coeffs[0] + coeffs[1] * peakX + coeffs[2] * Math.Pow(peakX, 2.0);

            // search nearest valid point with smooth surrounding
            return SearchNearestPlateau(sectX, sectY, incLeft, incRight, ref peakX, ref peakY);
        }

        /// <summary>
        /// Moves peakX and peakY from the fitted vertex onto a real sample. It picks the window
        /// sample nearest the vertex, finds the nearest stretch where the smoothed slope magnitude
        /// stays below 7 per increment, and takes that stretch's midpoint. It returns false with
        /// the values unchanged when there are fewer than two samples, when no sample reaches the
        /// vertex, or when no candidate lies within a third of the window. It also returns false,
        /// with the values already moved, when the stretch spans fewer than two steps.
        /// </summary>
        private static bool SearchNearestPlateau(double[] sectX, double[] sectY, int pixLeft,
            int pixRight, ref double peakX, ref double peakY)
        {
            if (sectX.Length < 2)
                return false;

            // sectX must ascend. The first sample at or past peakX is compared with its left
            // neighbour, and the closer one wins; peakX 50.4 between samples 50 and 51 picks 50.
            var middleInc = -1;
            for (var i = pixLeft; i <= pixRight; i++)
            {
                if (sectX[i] >= peakX)
                {
                    if (i > 0)
                    {
                        if (Math.Abs(sectX[i] - peakX) > Math.Abs(sectX[i - 1] - peakX))
                        {
                            middleInc = i - 1;
                            break;
                        }
                        middleInc = i;
                        break;
                    }

                    middleInc = 0;
                    break;
                }
            }

            if (middleInc < 0)
                return false;
            var deri = SmoothDerivate.Calculate(sectY, DerivationMode.Derivation1, 4);
            var deri2 = new double[deri.Length];
            // Dividing by the spacing of the first two samples turns the per-sample derivative
            // into a slope per increment, which requires uniform spacing.
            var dx = sectX[1] - sectX[0];
            for (var i = 0; i < deri2.Length; i++)
            {
                deri2[i] = Math.Abs(deri[i] / dx);
            }

            // accepted hypotheses:
            // left and/or right of 'middleInc' there is a peak. The nearer to middleInc it is found is the preferred one.
            var plateauBound = 7.0;
            int bestLeftInc;
            int bestRightInc;
            // If the nearest sample is already flat, it is the start point; otherwise the search
            // runs outward each way to the first flat sample. An edge sample reached this way is
            // taken even if it is not flat, and its stretch then fails the final length check.
            if (deri2[middleInc] < plateauBound)
            {
                bestLeftInc = bestRightInc = middleInc;
            }
            else
            {
                var t1 = middleInc;
                for (; t1 > pixLeft; t1--)
                {
                    if (deri2[t1] < plateauBound)
                    {
                        break;
                    }
                }
                var t2 = middleInc;
                for (; t2 < pixRight; t2++)
                {
                    if (deri2[t2] < plateauBound)
                    {
                        break;
                    }
                }
                bestLeftInc = t1;
                bestRightInc = t2;
            }

            // Candidates beyond a third of the window are rejected. With pixLeft 10 and pixRight
            // 40, d is 10, so from middleInc 25 a left candidate at 15 or above and a right one
            // below 35 qualify. When both qualify the closer wins, and a tie goes right.
            var d = (pixRight - pixLeft)/3;
            var leftFound = (bestLeftInc >= middleInc - d);
            var rightFound = (bestRightInc < middleInc + d);
            int bestInc;
            if (leftFound && rightFound)
                bestInc = (middleInc - bestLeftInc < bestRightInc - middleInc)
                    ? bestLeftInc
                    : bestRightInc;
            else if (leftFound)
                bestInc = bestLeftInc;
            else if (rightFound)
                bestInc = bestRightInc;
            else
                return false;
            var left = bestInc;
            while (left > pixLeft && deri2[left] < plateauBound)
                left--;
            var right = bestInc;
            while (right < pixRight && deri2[right] < plateauBound)
                right++;

            // The integer midpoint of the flat stretch; left 20 and right 27 give 23.
            middleInc = (left + right) / 2;

            peakX = sectX[middleInc];
            peakY = sectY[middleInc];
            return (right - left >= 2);
        }
        #endregion
    }
}
