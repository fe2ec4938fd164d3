/*
 * Implements service-mode actions for a measuring head with a motor-driven mirror, a VIS spectral
 * module and a continuous lamp that combines halogen lamps and LEDs. MirrorAdjustmentR scans the
 * mirror over two increment ranges, finds a signal onset in each, derives five position increments
 * and can write them to the device. LedAdjustment runs once for the default and once for the spare
 * lamp, measuring dark, halogen and LED spectra and tuning each LED group's current through
 * MeasureLedWithoutSwitching. Both actions initialize the unit only if it was not already
 * initialized, restore what they changed in finally blocks, and bundle the spectrum files they
 * write into a saved result. MirrorAdjustmentT always reports "Not supported".
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Overrides the mirror and LED adjustment actions of A10DeviceBase. Every device access goes
    /// through an IDeviceControl created from the configured SpectralUnit. That control is also
    /// cast to DeviceCtrlBase to reach modules and lamps.
    /// </summary>
    public abstract class A10cDeviceBase : A10DeviceBase
    {
        /// <summary>
        /// Hidden action that ignores its parameter and returns a failed result with the text "Not
        /// supported".
        /// </summary>
        [ComposableAction("MirrorAdjustmentT", "://L/SAdjustMirrorPositionsT", "", IsVisible = false)]
        public override ComposableActionResult MirrorAdjustmentT(ServiceModeActionParameter parameter)
        {
            return new ComposableActionResult(false, "AdjustMirrorPositionsT".Localize(), "Not supported".Localize(), false);
        }

        /// <summary>
        /// Mirror increment calibration against a reflection standard. parameter.Value (doSave)
        /// redirects the command log to a file. When doSave is false, new increments are written to
        /// hardware without asking. When it is true, the user is asked before any write.
        /// </summary>
        [ComposableAction("MirrorAdjustmentR", "://L/SAdjustMirrorPositionsR", "://L/S")]
        public override ComposableActionResult MirrorAdjustmentR(ServiceModeActionParameter parameter)
        {
            // doSave also decides whether CenCommandLogger is redirected and stopped. The finally
            // block checks it again so it can restore the previous log file.
            bool doSave = parameter.Value;
            string std = "AdjustedMirrorPositionsR";
            string title = "AdjustMirrorPositionsR".Localize();

            ISpectralMeasurementUnit unit = SpectralUnit;
            // Checks run in order: unit present, unit enabled, at least one module, at least one
            // motor. Each failure returns at once, before the unit is initialized or any hardware
            // is touched.
            if (unit == null) return new ComposableActionResult(false, title, "Missing configured measurement unit".Localize(), true);
            if (!unit.IsEnabled) return new ComposableActionResult(false, title, "Configured measurement unit is not enabled".Localize(), true);

            IDeviceControl dmc = DeviceCtrlBase.CreateDeviceCtrl(unit);
            DeviceCtrlBase dev = dmc as DeviceCtrlBase;
            if (dmc.GetModuleNumb() < 1)
                return new ComposableActionResult(false, "Missing configured module".Localize(), "VIS module is required.".Localize(), true);
            if (dmc.GetMotorNumb() < 1)
                return new ComposableActionResult(false, "Missing configured multiplexer".Localize(), "Mirror is controlled by motor".Localize(), true);

            // This text is both the cancel message and the final message whenever nothing is saved
            // to hardware.
            string reason = "Aborted by user or error. No changes were made.";
            if (!OkCancelMsg("Please provide the reflection standard into measuring beam.".Localize(), "Standard has to be placed 30 mm in front of measuring head".Localize(), 3600))
                return new ComposableActionResult(false, reason.Localize(), "", true);

            // Percentage passed to EvaluatePeakPositionA10 for every onset evaluation in this
            // method.
            int percent = 5;

            // initFlag and defaultState are captured before the try so the finally block can
            // restore the beam state. It calls DeInit only if this method did the Init.
            bool initFlag = unit.IsInitialized;
            MeasuringBeamState defaultState = unit.DefaultMeasuringBeamState;
            string cenCommandLogger = CenCommandLogger.Logfile;
            try
            {
                var results = new List<string>();
                DateTime dateTime = CalrefenDateTime.Now;

                // An uninitialized unit is initialized with its default beam state forced to Off.
                // An already initialized unit instead has its motor re-synchronized to the zero
                // increment.
                if (!initFlag)
                {
                    unit.DefaultMeasuringBeamState = MeasuringBeamState.Off;
                    unit.Init();
                }
                else
                    FindZeroIncrement(dmc, 0);

                string sap = dmc.GetSapNoA8A10(0);
                // The part number read from the device must equal the one chosen by IsA10c
                // exactly. Otherwise the action returns before any lamp or motor is driven.
                if (sap.CompareTo(IsA10c ? "2312-490" : "2183-938") != 0)
                {
                    string s2 = string.Format("RequiredAvailable{0}{1}".Localize(), IsA10c ? "A10c (2312-490)" : "A10 (2183-938)", sap);
                    return new ComposableActionResult(false, "Not supported OFR".Localize(), s2, true);
                }
                uint indexModule = CentaurusDeviceBaseEthernet.GetVisModule(dmc);
                ISpectralModule module = dev.GetModule(indexModule);
                string moduleSerial = module.ModuleSerial;
                string deviceSerial = dmc.GetSerialNoA8A10(0);
                if (doSave)
                {
                    // The log file goes into the device's data directory, named CenCommands_ plus
                    // the start time formatted as yyyyMMdd-HHmmss.
                    string logfile = Path.Combine(
                        FileSystemUtility.GetDeviceDataDir(deviceSerial),
                        string.Format("CenCommands_{0:yyyyMMdd-HHmmss}.log", dateTime)
                    );
                    CenCommandLogger.Logfile = logfile;
                }

                uint indexLamp = 0;
                CenSpectrometerContinuousLampA10 lamp = dev.GetContinousLamp(indexLamp) as CenSpectrometerContinuousLampA10;
                lamp.Index = 1; // default lamp is left lamp
                dmc.SwitchLampOnOff(indexLamp, true);
                // All eight LEDs are switched off so the scans below see only the halogen lamp.
                for (uint id = 1; id <= 8; id++)
                {
                    lamp.SwitchLed(id, false);
                }

                double[] dwavelength = module.WavelengthArray;
                // Starting acquisition settings are 30 ms integration and 5 averages.
                // integtimeinms may be changed later by AutoInteg, and the changed value is used
                // in every file written afterwards.
                double integtimeinms = 30.0;
                uint average = 5;
                dmc.SetIntegrationTimeMs(indexModule, integtimeinms);
                dmc.SetAverage(indexModule, average);
                // increments receives the five stored position increments and is kept unchanged
                // for the result text. incrementsR starts as a copy. Entries 2, 3, 1 and 4 are
                // replaced by measured values, and entry 0 is set just before saving.
                int[] increments = new int[5];
                int[] incrementsR = new int[increments.Length];
                A10DeviceBase.GetAllIncrements(dmc, 0, increments, IsA10c);
                int incMax = dmc.GetMaxIncrement(0);
                const int incfirst = 0;
                for (int h = 0; h < increments.Length; h++)
                    incrementsR[h] = increments[h];
                incrementsR[4] = 10;
                // The first scan covers the upper quarter of the motor range. For example, incMax
                // 4000 gives increments 3000 to 4000, averaged over 5 sections.
                int begin1 = 3 * incMax / 4;
                int end1 = incMax;
                const int averagesectionscan1 = 5;
                double[] pixels, section;
                ScanAndBuildSection(dmc, indexModule, 0, begin1, end1, out int part, out pixels, out section, out List<SpectrometerDeviceBase.PosResult> scanbytesR, averagesectionscan1);
                EvaluatePeakPositionA10(pixels, section, percent, out double onset, out double peak, out int maxIndex);

                double maxSignal = section.Max();
                // Minimum acceptable peak is 10 % of the ADC span above AdcMin. For example,
                // AdcMin 0 and AdcMax 65535 give 6553.5.
                double threshold = 0.1 * (module.AdcMax - module.AdcMin) + module.AdcMin;
                // If the signal is too low, the raw scan and section files are still written and
                // saved with the reason. The action then returns a failure that names the saved
                // location and adds a hint about the lamp and an empty beam.
                if (maxSignal < threshold)
                {
                    string filename = WriteScanAsAspectFile(scanbytesR, dwavelength, deviceSerial, "FullScan Bypass", average, integtimeinms, dateTime, IsA8, IsA10c);
                    results.Add(filename);
                    filename = CentaurusDeviceBaseEthernet.WriteSectionAsAspectFile(pixels, section, average, integtimeinms, deviceSerial, moduleSerial, "Bypass", "", part, dateTime, IsA8, IsA10c);
                    results.Add(filename);

                    string reason1 = string.Format("Raw signal too low (maximum {0:F1} < {1:F1} for integration time {2:F1} ms).".Localize(), maxSignal, threshold, integtimeinms);
                    filename = SaveResult(deviceSerial, reason1, std, dateTime, results, IsA8, IsA10c, out var brd);
                    reason1 += Environment.NewLine;
                    reason1 += "Please check lamp and whether measuring beam is empty or not.".Localize();
                    return new ComposableActionResult(false, reason1, string.Format("Results are saved under '{0}'".Localize(), filename), true, brd);
                }

                const double min = 0.3;
                const double max = 0.9;
                const double integtimeinmsR = 100.0; // ms
                // Target window for the peak is 30 % to 90 % of the ADC span. With AdcMin 0 and
                // AdcMax 65535 this is 19660.5 to 58981.5.
                double thresholdMax = max * (module.AdcMax - module.AdcMin) + module.AdcMin;
                threshold = min * (module.AdcMax - module.AdcMin) + module.AdcMin;
                // Repeats until the scanned peak lies in the window. Each pass re-homes the motor
                // and parks it at the last onset. AutoInteg then searches an integration time up
                // to 100 ms, and the scan and onset evaluation are redone with that time.
                while (maxSignal < threshold || maxSignal > thresholdMax)
                {
                    FindZeroIncrement(dmc, 0);
                    dmc.DriveToIncrement(0, (int)onset);
                    // Any AutoInteg result other than 1 ends the action with diagnostic files. The
                    // reason is chosen in order: saturation (within 5 counts of AdcMax), below the
                    // lower threshold, or otherwise outside the window.
                    if (CentaurusDeviceBaseEthernet.AutoInteg(dev, indexModule, integtimeinmsR, min, max, ref integtimeinms, out maxSignal) != 1)
                    {
                        string reason1 = "Error determining integration time";
                        if (maxSignal >= module.AdcMax - 5)
                        {
                            reason1 = string.Format("Raw signal saturated (maximum {0:F1} for integration time {1:F1} ms).".Localize(), maxSignal, integtimeinms);
                        }
                        else if (maxSignal < threshold)
                        {
                            reason1 = string.Format("Raw signal too low (maximum {0:F1} < {1:F1} for integration time {2:F1} ms).".Localize(), maxSignal, threshold, integtimeinms);
                        }
                        else
                        {
                            reason1 = string.Format("Maximum level of raw signal ({3:F1}) was outside of range {0:F1} - {1:F1} for integration times <= {2:F1} ms.".Localize(), threshold, thresholdMax, integtimeinmsR, maxSignal);
                        }

                        string filename = WriteScanAsAspectFile(scanbytesR, dwavelength, deviceSerial, "FullScan Bypass", average, integtimeinms, dateTime, IsA8, IsA10c);
                        results.Add(filename);
                        filename = CentaurusDeviceBaseEthernet.WriteSectionAsAspectFile(pixels, section, average, integtimeinms, deviceSerial, moduleSerial, "Bypass", "", part, dateTime, IsA8, IsA10c);
                        results.Add(filename);

                        filename = SaveResult(deviceSerial, reason1, std, dateTime, results, IsA8, IsA10c, out var brd);

                        return new ComposableActionResult(false, reason1, string.Format("Results are saved under '{0}'".Localize(), filename), true, brd);
                    }
                    dmc.SetIntegrationTimeMs(indexModule, integtimeinms);

                    FindZeroIncrement(dmc, 0);
                    ScanAndBuildSection(dmc, indexModule, 0, begin1, end1, out part, out pixels, out section, out scanbytesR, averagesectionscan1);
                    EvaluatePeakPositionA10(pixels, section, percent, out onset, out peak, out maxIndex);

                    maxSignal = section.Max();
                }
                // The onset of the accepted upper-range scan becomes position 2, rounded to the
                // nearest increment. For example, 2987.6 becomes 2988.
                incrementsR[2] = (int)System.Math.Round(onset);
                string file = WriteScanAsAspectFile(scanbytesR, dwavelength, deviceSerial, "FullScan Bypass", average, integtimeinms, dateTime, IsA8, IsA10c);
                results.Add(file);
                file = CentaurusDeviceBaseEthernet.WriteSectionAsAspectFile(pixels, section, average, integtimeinms, deviceSerial, moduleSerial, "Bypass", "", part, dateTime, IsA8, IsA10c);
                results.Add(file);

                double[] pixelsR = null;
                double[] sectionR = null;
                int partR = -1;
                bool success = true;
                string msg = string.Empty;
                // The second scan uses a fixed threshold of 3500 counts. It covers increments 400
                // up to half the range, for example 400 to 2000 for incMax 4000, with 3 averages
                // per section.
                threshold = 3500.0;
                begin1 = System.Math.Max(incfirst, 400);
                end1 = System.Math.Min(incMax, incMax / 2);
                const int averagesectionscan2 = 3;
                List<SpectrometerDeviceBase.PosResult> scanbytesF = null;
                // Each attempt re-homes the motor first. A failed re-sync skips the scan and only
                // sets the message. After a failure, the loop repeats only while the user answers
                // the first button, Yes.
                do
                {
                    success = FindZeroIncrement(dmc, 0);
                    if (!success)
                    {
                        msg = string.Format("Error during resynchronization of motor.".Localize());
                    }
                    else
                    {
                        msg = string.Empty;
                        ScanAndBuildSection(dmc, indexModule, 0, begin1, end1, out partR, out pixelsR, out sectionR, out scanbytesF, averagesectionscan2);
                        EvaluatePeakPositionA10(pixelsR, sectionR, percent, out onset, out peak, out int maxIndexR);
                        // Position 3 is stored from the onset even when the peak is below the
                        // threshold. In that case success stays false, and nothing is saved later.
                        incrementsR[3] = (int)System.Math.Round(onset);
                        double valueR = sectionR[maxIndexR];
                        success = valueR > threshold;
                        if (!success)
                        {
                            msg = string.Format("Maximum ({0:F1}) for reflection position too low.".Localize(), valueR);
                        }
                    }
                } while (!success && 0 == SpectrometerDeviceBase.MsgBox("Use another reflection standard and/or check position of standard.".Localize() + "\n" + "Retry ?".Localize(), msg, MessageDialogStyle.AffirmativeAndNegative, 1,
                             new[] { "Button_Yes".Localize(), "Button_No".Localize() }));
                // scanbytesF stays null if every attempt failed at re-synchronization, so then no
                // reflection files are written.
                if (scanbytesF?.Count > 0)
                {
                    string fileScan = WriteScanAsAspectFile(scanbytesF, dwavelength, deviceSerial, "FullScan R", average, integtimeinms, dateTime, IsA8, IsA10c);
                    results.Add(fileScan);
                    string fileSection = CentaurusDeviceBaseEthernet.WriteSectionAsAspectFile(pixelsR, sectionR, average, integtimeinms, deviceSerial, moduleSerial, "R", "", partR, dateTime, IsA8, IsA10c);
                    results.Add(fileSection);
                }
                // Positions 1 and 4 are offsets from position 3, with position 4 kept at 5 or
                // more. For example, 1234 gives 1384 and 734, while 300 gives 450 and 5.
                incrementsR[1] = incrementsR[3] + 150;
                incrementsR[4] = System.Math.Max(5, incrementsR[3] - 500);
                string message = BuildResultTxtR(integtimeinms, partR, increments, incrementsR, msg);
                message += "SN A" + (IsA8 ? "8" : "10") + (IsA10c ? "c" : "") + ": " + deviceSerial;
                message += Environment.NewLine;
                message += "SN spectrometer: " + unit.DeviceSerial;
                message += Environment.NewLine;
                // Writing needs a successful reflection scan. Without doSave it proceeds unasked;
                // with doSave the dialog must return 0, the Yes button.
                bool saveToHardware = success && (!doSave || 0 == SpectrometerDeviceBase.MsgBox("Save new increments on hardware ?".Localize(),
                                                     message, MessageDialogStyle.NoAbort, 1,
                                                     new[] { "Button_Yes".Localize(), "Button_No".Localize() }));

                if (saveToHardware)
                {
                    try
                    {
                        // Position 0 sits 16 increments before position 3 and is clamped at 0. For
                        // example, 1234 gives 1218.
                        incrementsR[0] = System.Math.Max(0, incrementsR[3] - 16);

                        uint index = 3;
                        // When position 3 read with the last argument true gives 0, all five
                        // positions are first written with that argument true, in order 0, 3, 1,
                        // 2, 4.
                        if (dmc.GetIncrementsForPosition(0, index, true) == 0)
                        {
                            index = 0;
                            dmc.SaveIncrementsForPosition(0, index, incrementsR[index], false, true);
                            index = 3;
                            dmc.SaveIncrementsForPosition(0, index, incrementsR[index], false, true);
                            index = 1;
                            dmc.SaveIncrementsForPosition(0, index, incrementsR[index], false, true);
                            index = 2;
                            dmc.SaveIncrementsForPosition(0, index, incrementsR[index], false, true);
                            index = 4;
                            dmc.SaveIncrementsForPosition(0, index, incrementsR[index], false, true);
                        }

                        // All five positions are then written with the last argument false, in
                        // order 0, 2, 4, 3, 1. Only the final call for position 1 passes true as
                        // the fourth argument.
                        index = 0;
                        dmc.SaveIncrementsForPosition(0, index, incrementsR[index], false, false);
                        index = 2;
                        dmc.SaveIncrementsForPosition(0, index, incrementsR[index], false, false);
                        index = 4;
                        dmc.SaveIncrementsForPosition(0, index, incrementsR[index], false, false);
                        index = 3;
                        dmc.SaveIncrementsForPosition(0, index, incrementsR[index], false, false);
                        index = 1;
                        dmc.SaveIncrementsForPosition(0, index, incrementsR[index], true, false);
                    }
                    catch (Exception e)
                    {
                        saveToHardware = false;
                        message = e.Message;
                    }
                }
                if (doSave)
                {
                    CenCommandLogger.StopLogging();
                }

                // The result's success flag equals saveToHardware. The saved text is the message
                // plus either "Changes are saved on hardware." or the abort reason.
                string endMsg = saveToHardware ? "Changes are saved on hardware." : reason;
                string filenameResult = SaveResult(deviceSerial, message + endMsg.Localize(), std, dateTime, results, IsA8, IsA10c, out var md);
                message += Environment.NewLine;
                message += string.Format("Results are saved under '{0}'".Localize(), filenameResult);
                return new ComposableActionResult(saveToHardware, endMsg.Localize(), message, true, md);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs after every return and exception inside the try, including the early
                // unsupported-part and low-signal returns.
                unit.DefaultMeasuringBeamState = defaultState;
                if (!initFlag)
                {
                    unit.DeInit();
                }
                if (doSave)
                {
                    CenCommandLogger.StopLogging();
                    // Restores the log file path that was active before the action started.
                    CenCommandLogger.Logfile = cenCommandLogger;
                }
            }
        }

        /// <summary>
        /// Adjusts LED currents for the default and the spare lamp, presuming correct mirror
        /// positions. doSave false lets an error-free mode be stored without a prompt. doSave true
        /// asks for every mode and also skips the firmware version check.
        /// </summary>
        [ComposableAction("LedAdjustment", "://L/SAdjust LEDs", "://L/SCorrect mirror positions are presumed !")]
        public override ComposableActionResult LedAdjustment(ServiceModeActionParameter parameter)
        {
            bool doSave = parameter.Value;

            // Asked before any device check. The answer is button index 0 to 3: no lamp, left,
            // right, both. It is used only at the end, to reset halogen on-times.
            int answer = SpectrometerDeviceBase.MsgBox("AskHalogenChanged".Localize(), "AskHalogenChanged_Extended".Localize(), MessageDialogStyle.AbortAndNegativeAndAffirmative, 0, new[] { "Button_NoLampChanged".Localize(), "Button_LeftLampChanged".Localize(), "Button_RightLampChanged".Localize(), "Button_BothLampsChanged".Localize() });

            string title = "Adjust LEDs".Localize();
            ISpectralMeasurementUnit unit = SpectralUnit;
            if (unit == null) return new ComposableActionResult(false, title, "Missing configured measurement unit".Localize(), true);
            if (!unit.IsEnabled) return new ComposableActionResult(false, title, "Configured measurement unit is not enabled".Localize(), true);

            IDeviceControl dmc = DeviceCtrlBase.CreateDeviceCtrl(unit);
            DeviceCtrlBase dev = dmc as DeviceCtrlBase;
            if (dmc.GetModuleNumb() < 1)
                return new ComposableActionResult(false, "Missing configured module".Localize(), "VIS module is required.".Localize(), true);
            if (dmc.GetMotorNumb() < 1)
                return new ComposableActionResult(false, "Missing configured multiplexer".Localize(), "Mirror is controlled by motor".Localize(), true);

            uint indexLamp = 0;
            CenSpectrometerContinuousLampA10 lamp = dev.GetContinousLamp(indexLamp) as CenSpectrometerContinuousLampA10;
            // Remembers the lamp index so the finally block can restore it. A missing lamp or
            // index 0 leaves the index untouched.
            uint defaultLampIndex = lamp?.Index ?? 0;

            var results = new List<string>();
            bool initFlag = unit.IsInitialized;

            bool verifyIntegrationTime = unit.VerifyIntegrationTime;
            try
            {
                DateTime dateTime = CalrefenDateTime.Now;
                string noChanged = "AbortLED".Localize();
                if (!initFlag)
                {
                    unit.Init();
                }
                string sap = dmc.GetSapNoA8A10(0);
                if (sap.CompareTo(IsA10c ? "2312-490" : "2183-938") != 0)
                {
                    string s2 = string.Format("RequiredAvailable{0}{1}".Localize(), IsA10c ? "A10c (2312-490)" : "A10 (2183-938)", sap);
                    return new ComposableActionResult(false, "Not supported OFR".Localize(), s2, true);
                }
                uint indexModule = CentaurusDeviceBaseEthernet.GetVisModule(dmc);
                ISpectralModule module = dev.GetModule(indexModule);
                string moduleSerial = module.ModuleSerial;
                string deviceSerial = dmc.GetSerialNoA8A10(0);
                // 0x70 is the version 112 named in the message. A missing lamp counts as version
                // 0, so it is refused when doSave is false.
                if ((lamp?.ReadFirmwareBundleVersion() ?? 0) < 0x70 && !doSave)
                {
                    return new ComposableActionResult(false, "Not supported OFR firmware".Localize(), "Firmware bundle version less than 112".Localize(), true);
                }
                double[] dwavelength = module.WavelengthArray;
                const int waittime = 1000;
                int incrementNumber = 0;
                string msg = "SN A" + (IsA8 ? "8" : "10") + (IsA10c ? "c" : "") + ": " + deviceSerial;
                msg += Environment.NewLine;
                msg += "SN spectrometer: " + unit.DeviceSerial;
                msg += Environment.NewLine;
                // The mirror motor is driven to stored position 2 before any spectrum is taken,
                // and it stays there for all measurements of both modes.
                dmc.DriveToPosition(0, 2);
                const int modeNumber = 2;
                // Holds one flag per mode. A mode skipped for a weak halogen signal leaves its
                // flag false, which makes the overall result a failure.
                bool[] savedPerMode = new bool[modeNumber];
                int res;
                for (uint mode = 0; mode < modeNumber; mode++)
                {
                    // Mode 0 uses the default lamp (Index 1, LED device ids 1 to 4). Mode 1 uses
                    // the spare lamp (Index 2, device ids 5 to 8).
                    bool useSpare = mode != 0;
                    string lampName = useSpare ? "(Spare)" : "(Default)";
                    string errorText = "";
                    string modeText = "";
                    modeText += Environment.NewLine;
                    modeText += (useSpare ? "-> Spare lamp" : "-> Default lamp");
                    modeText += Environment.NewLine;

                    // Both halogen lamps and all LEDs are switched off, with a one-second wait, so
                    // the next measurement is a dark spectrum. It uses 3 ms integration and 10
                    // averages.
                    lamp.Index = 1;
                    dmc.SwitchLampOnOff(indexLamp, false);
                    lamp.Index = 2;
                    dmc.SwitchLampOnOff(indexLamp, false);
                    for (uint index = 1; index <= 8; index++)
                    {
                        lamp.SwitchLed(index, false);
                    }
                    Thread.Sleep(waittime);

                    uint average = 10;
                    double integTime = 3.0;
                    dmc.SetIntegrationTimeMs(indexModule, integTime);
                    dmc.SetAverage(indexModule, average);

                    var info = new SpectrumInformation(dateTime);
                    SpectralSpectrumSource.InitBasicInfoMembers(info, dateTime, module.Name, null,
                        SpectralMeasurementChannelType.Dark, module,
                        new ISpectralContinuousLampControl[] { lamp },
                        null,
                        new ISpectralMultiplexerControl[] { dmc.GetMultiplexer(0) }
                    );

                    double[] scanBytes = CentaurusDeviceBaseEthernet.MeasureModule(dmc, indexModule)[0];

                    string filename;
                    filename = WriteAspectFileToTempPath(dwavelength, scanBytes, average, integTime, deviceSerial, moduleSerial, "Dark " + lampName, "Dark " + lampName, "", dateTime, IsA8, IsA10c, info);
                    results.Add(filename);

                    // Only the selected halogen is switched on for the next spectrum. It is
                    // switched off again right after the measurement, so the LED measurements
                    // start dark.
                    lamp.Index = (uint)(useSpare ? 2 : 1);
                    dmc.SwitchLampOnOff(indexLamp, true);
                    for (uint index = 1; index <= 8; index++)
                    {
                        lamp.SwitchLed(index, false);
                    }
                    Thread.Sleep(waittime);

                    scanBytes = CentaurusDeviceBaseEthernet.MeasureModule(dmc, indexModule)[0];
                    dmc.SwitchLampOnOff(indexLamp, false);
                    Thread.Sleep(waittime);

                    filename = WriteAspectFileToTempPath(dwavelength, scanBytes, average, integTime, deviceSerial, moduleSerial, "Halogen " + lampName, "Halogen " + lampName, "", dateTime, IsA8, IsA10c, info);
                    results.Add(filename);

                    // Holds the maximum of the halogen spectrum, despite its name. Below 1000
                    // counts, the mode is reported as unchanged and skipped.
                    double minHalogen = scanBytes.Max();
                    if (minHalogen < 1000)
                    {
                        modeText += "Raw signal of halogen lamp < 1000 counts";
                        modeText += noChanged;
                        msg += modeText;
                        continue;
                    }

                    var ledInfos = new List<CenSpectrometerContinuousLampA10.LedInfo>();
                    uint deviceIdOffset = (uint)(useSpare ? 4 : 0);
                    // Reads four LED entries for the selected lamp. Entries with wavelength 0 are
                    // dropped, and each default current is clamped into its own min–max range.
                    for (uint ideviceId = 1; ideviceId <= 4; ideviceId++)
                    {
                        var ledInfo = lamp.GetLedInfoFromDeviceProperties(ideviceId + deviceIdOffset, ideviceId == 1);
                        if (ledInfo.Wave != 0)
                        {
                            ledInfo.CurrentDefault = System.Math.Min(ledInfo.CurrentMax, System.Math.Max(ledInfo.CurrentMin, ledInfo.CurrentDefault));
                            ledInfos.Add(ledInfo);
                        }
                    }
                    // Sorting by wavelength puts LEDs with equal wavelengths next to each other,
                    // which the grouping loop below relies on.
                    ledInfos.Sort((x, y) => x.Wave.CompareTo(y.Wave));
                    int count = ledInfos.Count;
                    var oldCurrents = new ushort[count];
                    var newCurrents = new ushort[count];
                    for (int i = 0; i < count; i++)
                    {
                        var ledInfo = ledInfos[i];
                        uint id = ledInfo.DeviceId;
                        // oldCurrents and newCurrents are indexed like the sorted ledInfos.
                        // newCurrents stays 0 for an LED whose group fails.
                        oldCurrents[i] = lamp.GetLedCurrent(id);
                    }

                    // The LED target window is the halogen peak as a fraction of AdcMax, from -3 %
                    // to +1 %. For example, 20000 / 65535 ≈ 0.305 gives 0.296 to 0.308.
                    double adcValueMinFromhalogen = minHalogen / module.AdcMax;
                    // Full-range limit passed on to AutoCurrent: the warning maximum plus one
                    // percentage point. For example, 90 % gives 0.91.
                    double maxFullRangePercentHalogen = unit.ReferenceVerification.WarningMaxSignalLevelPercent / 100.0 + 0.01;

                    bool checkMax = true;
                    bool autocurrent = true;
                    double minPercent = adcValueMinFromhalogen * 0.97;
                    double maxPercent = adcValueMinFromhalogen * 1.01;
                    double maxPercentMax = unit.ReferenceVerification.VerifyIntegrationTime ? unit.ReferenceVerification.CriticalIntegrationTime : 50;
                    double lastExtremum;
                    int n = 0;
                    // Walks the sorted list in groups of equal wavelength. For example, 450, 450,
                    // 520, 630 forms the groups {0,1}, {2} and {3}. Each group is switched on
                    // together, tuned to one shared current, then switched off.
                    while (n < count)
                    {
                        ushort ledWave = ledInfos[n].Wave;
                        var ledList = new List<int> { n++ }; // index of first led
                        while (n < count && ledInfos[n].Wave == ledWave) // find other leds with the same wave
                        {
                            ledList.Add(n++);
                        }
                        foreach (var index in ledList)
                        {
                            uint deviceId = ledInfos[index].DeviceId;
                            lamp.SwitchLed(deviceId, true);
                        }
                        // autocurrent is passed as saveAsDat, so each group's spectrum is written.
                        // The start current is the old current of the group's first LED.
                        res = MeasureLedWithoutSwitching(dev, indexModule, lamp, autocurrent,
                            ledList,
                            ledInfos,
                            checkMax, minPercent, maxPercent, maxFullRangePercentHalogen, results,
                            incrementNumber, dwavelength, average, integTime, deviceSerial, moduleSerial, dateTime,
                            oldCurrents[ledList[0]],
                            newCurrents,
                            out lastExtremum,
                            out string lamps, out string currents
                            );
                        foreach (var index in ledList)
                        {
                            uint deviceId = ledInfos[index].DeviceId;
                            lamp.SwitchLed(deviceId, false);
                        }
                        // Only a result of 1 counts as success. Failure text gets a saturation or
                        // too-low detail when lastExtremum explains it, and the text accumulates
                        // in errorText.
                        if (res != 1)
                        {
                            double minThreshold = minPercent * (module.AdcMax - module.AdcMin) + module.AdcMin;
                            errorText += string.Format("Error determining current for {0} ({1:F2} ms, {2} mA, {3})",
                                        lamps, integTime, currents, res);
                            if (lastExtremum >= module.AdcMax - 5)
                            {
                                errorText += string.Format("Raw signal saturated (maximum {0:F1}).".Localize(), lastExtremum);
                            }
                            else if (lastExtremum < minThreshold)
                            {
                                errorText += string.Format("Raw signal too low (maximum {0:F1} < {1:F1}).".Localize(), lastExtremum, minThreshold);
                            }
                            errorText += Environment.NewLine;
                            modeText += errorText;
                        }
                        else
                        {
                            // The reported allowed range is the intersection of the group's
                            // ranges. For example, 10–100 mA and 20–80 mA give 20–80 mA, the same
                            // limits MeasureLedWithoutSwitching applies.
                            int index = ledList[0];
                            ushort minCurrent = ledInfos[index].CurrentMin;
                            ushort maxCurrent = ledInfos[index].CurrentMax;
                            for (int j = 1; j < ledList.Count; j++)
                            {
                                index = ledList[j];
                                minCurrent = System.Math.Max(minCurrent, ledInfos[index].CurrentMin);
                                maxCurrent = System.Math.Min(maxCurrent, ledInfos[index].CurrentMax);
                            }
                            for (int j = 0; j < ledList.Count; j++)
                            {
                                index = ledList[j];
                                modeText += string.Format("LED{0} ({1} nm): {2} -> {3} mA", ledInfos[index].DeviceId, ledInfos[index].Wave, oldCurrents[index], newCurrents[index]);
                                modeText += string.Format(" (allowed range {0} - {1} mA)", minCurrent, maxCurrent);
                                modeText += Environment.NewLine;
                            }
                        }
                    }

                    // The final check switches the selected halogen and every LED of this mode on
                    // together, then waits one second before AutoInteg.
                    lamp.Index = (uint)(useSpare ? 2 : 1);
                    dmc.SwitchLampOnOff(indexLamp, true);
                    foreach (var ledInfo in ledInfos)
                    {
                        uint id = ledInfo.DeviceId;
                        lamp.SwitchLed(id, true);
                    }
                    Thread.Sleep(waittime); // 1seconds
                    // The combined spectrum is checked against the reference-verification warning
                    // levels. Any failure text is added to errorText.
                    minPercent = unit.ReferenceVerification.WarningMinSignalLevelPercent / 100.0; ;
                    maxPercent = unit.ReferenceVerification.WarningMaxSignalLevelPercent / 100.0;
                    // The integration limit is the critical integration time when reference
                    // verification checks it, otherwise 100 ms. AutoInteg may change integTime,
                    // and the combined spectrum file records the new value.
                    maxPercentMax = unit.ReferenceVerification.VerifyIntegrationTime ? unit.ReferenceVerification.CriticalIntegrationTime : 100;
                    res = CentaurusDeviceBaseEthernet.AutoInteg(dev, indexModule,
                                                                                    maxPercentMax, minPercent, maxPercent,
                                                                                    ref integTime, out lastExtremum);
                    if (res != 1)
                    {
                        double avg = maxPercent * (module.AdcMax - module.AdcMin) + module.AdcMin;
                        double adc = minPercent * (module.AdcMax - module.AdcMin) + module.AdcMin;
                        if (lastExtremum >= module.AdcMax - 5)
                        {
                            errorText += string.Format("Raw signal saturated (maximum {0:F1} for integration time {1:F1} ms).".Localize(), lastExtremum, integTime);
                        }
                        else if (lastExtremum < adc)
                        {
                            errorText += string.Format("Raw signal too low (maximum {0:F1} < {1:F1} for integration time {2:F1} ms).".Localize(), lastExtremum, adc, integTime);
                        }
                        else
                        {
                            errorText += string.Format("Maximum level of raw signal ({3:F1}) was outside of range {0:F1} - {1:F1} for integration times <= {2:F1} ms.".Localize(), adc, avg, maxPercentMax, lastExtremum);
                        }
                        errorText += Environment.NewLine;
                        errorText += "Please check lamp and mirror positions.".Localize();
                        errorText += Environment.NewLine;
                        modeText += errorText;
                    }
                    scanBytes = CentaurusDeviceBaseEthernet.MeasureModule(dmc, indexModule)[0];
                    var allNewCurrents = string.Join("/", newCurrents.Select(x => string.Format("{0}", x)));
                    var allLedNames = string.Join("/", ledInfos.Select(x => string.Format("LED{0}", x.DeviceId)));

                    filename = WriteAspectFileToTempPath(dwavelength, scanBytes, average, integTime, deviceSerial, moduleSerial, "All lamps new " + lampName,
                            "Halogen + " + allLedNames + " (" + allNewCurrents + " mA)",
                            "", dateTime, IsA8, IsA10c, info);
                    results.Add(filename);

                    // Checks only pixels between 364 and 750 nm. A single pixel below 10 % of the
                    // spectrum maximum adds one error, for example below 4000 when the maximum is
                    // 40000, and the scan stops at that pixel.
                    double halogenMax = 364;
                    double halogenMin = 750;
                    double threshold3 = 0.1 * scanBytes.Max(); // 10 % of Max
                    for (int i = 0; i < dwavelength.Length; i++)
                    {
                        if (dwavelength[i] >= halogenMax && dwavelength[i] <= halogenMin && scanBytes[i] < threshold3) // only in the range of 364-750 nm
                        {
                            errorText += string.Format("MinimumCheckLED{0}{1}{2}{3}".Localize(), threshold3, halogenMax, halogenMin, integTime);
                            errorText += Environment.NewLine;
                            modeText += errorText;
                            break;
                        }
                    }
                    // errorText collects every error from this mode. The save prompt's style and the
                    // unattended acceptance both depend on it staying empty.
                    bool photoResult = string.IsNullOrEmpty(errorText);
                    savedPerMode[mode] = (!doSave && photoResult) || 0 == SpectrometerDeviceBase.MsgBox("Save new currents on hardware ?".Localize(),
                                                                    modeText, photoResult ? MessageDialogStyle.NoAbort : MessageDialogStyle.AffirmativeAndNegative, 1,
                                                                     new[] { "Button_Yes".Localize(), "Button_No".Localize() });

                    // Writes every LED's new current as a device property in one call. This
                    // includes the 0 left for LEDs whose group failed.
                    if (savedPerMode[mode])
                    {
                        var buf = new List<KeyValuePair<uint, ushort>>();
                        for (int i = 0; i < ledInfos.Count; i++)
                        {
                            buf.Add(new KeyValuePair<uint, ushort>(ledInfos[i].DeviceId, newCurrents[i]));
                        }
                        lamp.SaveLedCurrentAsDeviceProperty(buf);
                        modeText += "Changes are saved on hardware.".Localize();
                    }
                    else
                    {
                        modeText += noChanged;
                    }

                    msg += modeText;
                }

                // Uses the answer from the first dialog: 1 or 3 resets the left lamp, and 2 or 3
                // resets the right lamp. A null argument leaves that lamp's on-time unchanged.
                bool adjustedHalogenLeft = answer == 1 || answer == 3;
                bool adjustedHalogenRight = answer == 2 || answer == 3;
                if (adjustedHalogenLeft || adjustedHalogenRight)
                {
                    msg += Environment.NewLine;
                    uint? halogenOnQH_0 = adjustedHalogenLeft ? 0u : (uint?)null;
                    uint? halogenOnQH_1 = adjustedHalogenRight ? 0u : (uint?)null;
                    lamp.SaveHalogenPowerOnTimeInQuarterHours(ref halogenOnQH_0, ref halogenOnQH_1);
                    if (adjustedHalogenLeft)
                    {
                        // After the call, the ref value is read as the previous on-time in quarter
                        // hours. For example, 1000 becomes 250.00 h in the message.
                        double oldLifeTimeH = halogenOnQH_0.Value;
                        oldLifeTimeH /= 4;
                        msg += string.Format("{0}{1} ({2:F2} -> 0.00 h)", Environment.NewLine, "ResetLifeTimeLampLeft".Localize(), oldLifeTimeH);
                    }
                    if (adjustedHalogenRight)
                    {
                        double oldLifeTimeH = halogenOnQH_1.Value;
                        oldLifeTimeH /= 4;
                        msg += string.Format("{0}{1} ({2:F2} -> 0.00 h)", Environment.NewLine, "ResetLifeTimeLampRight".Localize(), oldLifeTimeH);
                    }
                    msg += Environment.NewLine;
                }
                // Writes a device info snapshot to the temp directory so it is stored with the
                // other result files.
                string filename1 = Path.Combine(Path.GetTempPath(), string.Format("SN{0}_ResultingDeviceInfo_{1:yyyyMMdd-HHmmss}.ini", unit.DeviceSerial, dateTime));
                GetDeviceInfo(filename1);
                results.Add(filename1);

                string filenameResult = SaveResult(deviceSerial, msg, "AdjustedLEDs", dateTime, results, IsA8, IsA10c, out var md);
                msg += Environment.NewLine;
                msg += string.Format("Results are saved under '{0}'".Localize(), filenameResult);
                // The action reports success only when both the default and the spare mode saved
                // their currents.
                return new ComposableActionResult(savedPerMode[0] && savedPerMode[1], "Adjusted LEDs".Localize(), msg, true, md);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The lamp index and the VerifyIntegrationTime value are restored even when the
                // action fails. The unit is de-initialized only if this method initialized it.
                if (lamp != null && defaultLampIndex != 0)
                {
                    lamp.Index = defaultLampIndex;
                }
                unit.VerifyIntegrationTime = verifyIntegrationTime;
                if (!initFlag)
                {
                    unit.DeInit();
                }
            }
        }

        /// <summary>
        /// Tunes one group of LEDs, given as indices into ledInfos, to a single shared current with
        /// AutoCurrent. The caller must already have switched the group on, since this method never
        /// switches LEDs. It returns AutoCurrent's result, or -100 when ledInfos is empty or more
        /// indices than entries are given.
        /// </summary>
        protected static int MeasureLedWithoutSwitching(DeviceCtrlBase dcb, uint indexModule, CenSpectrometerContinuousLampA10 lamp, bool saveAsDat,
            List<int> leds, List<CenSpectrometerContinuousLampA10.LedInfo> ledInfos,
            bool checkMaxAsExtremum, double minPercent, double maxPercent, double maxFullrangePercent,
            List<string> resultFiles,
            int waitInMsAfterCurrentChange,
            double[] waves, uint average, double integTimeMs, string deviceSerial, string moduleSerial, DateTime date,
            ushort startCurrent,
            ushort[] newCurrents,
            out double lastExtremum,
            out string lamps,
            out string currents)
        {
            if (ledInfos.Count == 0 || leds.Count > ledInfos.Count)
            {
                lastExtremum = 0;
                currents = "";
                lamps = "";
                return -100;
            }
            // The shared range is the highest CurrentMin and the lowest CurrentMax in the group,
            // starting from 0 and 0xffff.
            var ledDevids = new List<uint>();
            ushort minCurrentP = 0;
            ushort maxCurrentP = 0xffff;
            foreach (var item in leds)
            {
                var ledInfo = ledInfos[item];
                if (ledInfo.CurrentMax < maxCurrentP)
                {
                    maxCurrentP = ledInfo.CurrentMax;
                }
                if (ledInfo.CurrentMin > minCurrentP)
                {
                    minCurrentP = ledInfo.CurrentMin;
                }
                ledDevids.Add(ledInfo.DeviceId);
            }

            // Clamps the start current into the shared range. For example, 120 mA with a range of
            // 20–80 mA starts at 80 mA.
            ushort curtmp = System.Math.Max(minCurrentP, System.Math.Min(maxCurrentP, startCurrent));

            var res = CentaurusDeviceBaseEthernet.AutoCurrent(dcb, indexModule, lamp, ledDevids, 0, -1, checkMaxAsExtremum, minCurrentP, maxCurrentP, minPercent, maxPercent, waitInMsAfterCurrentChange, ref curtmp, out lastExtremum, maxFullrangePercent, true);
            // Every LED in the group receives the same final current, in the caller's array and at
            // the caller's indices.
            foreach (var item in leds)
            {
                newCurrents[item] = curtmp;
            }
            // A fresh measurement at the final current provides the spectrum that is written when
            // saveAsDat is set.
            var bytes = CentaurusDeviceBaseEthernet.MeasureModule(dcb, indexModule);
            // Builds the LED names joined with "+" and the matching currents joined with "/". The
            // caller uses both for file titles and error text.
            currents = string.Join("/", leds.Select(x => string.Format("{0}", newCurrents[x])));
            lamps = string.Join("+", leds.Select(x => string.Format("LED{0}", ledInfos[x].DeviceId)));

            if (saveAsDat)
            {
                var info = new SpectrumInformation(date);
                var module = dcb.GetModule(indexModule);
                SpectralSpectrumSource.InitBasicInfoMembers(info, date, module.Name, null, SpectralMeasurementChannelType.Dark, module,
                    new ISpectralContinuousLampControl[] { lamp }, null, null);
                string filename = WriteAspectFileToTempPath(waves, bytes[0], average, integTimeMs, deviceSerial, moduleSerial, lamps, lamps + " (" + currents + " mA)", "", date, false, true, info);
                resultFiles.Add(filename);
            }
            return res;
        }
    }
}
