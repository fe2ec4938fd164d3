/*
 * Provides shared service-mode actions for OFR 104 and 155 devices: defaults and digital I/O
 * wiring for the measurement unit, an LED current adjustment for the OFR light source, and a
 * change of the continuous lamp target voltage. LedAdjustment drives the main flow. It opens a
 * separate USB LED lamp and reads and sorts the LED descriptors through GetInfoAndSwitchLedsOff.
 * It then measures the halogen and each LED, and calls MeasureLed repeatedly until the currents
 * settle. Every spectrum is written by WriteAspectFileToTempPath, and SaveResult bundles the files
 * into a zip. LED arrays use slots 1 to 4, with neighbour entries at slots 0 and 5 that bound the
 * wavelength windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Common.Data;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Common.IO;
using CALREFEN.Composables.Action;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.UI;
using CALREFEN.Driver.Core;
using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
 
    #region OFR 104 and 155

    // ************************************************************************
    public abstract class Ofr104155Base : CentaurusDeviceBaseEthernet
    //===================================
    {
        /// <summary>
        /// Lower bound for the integration-time ceiling passed to AutoInteg in LedAdjustment. If
        /// reference verification yields a smaller ceiling, or the 100 ms fallback is smaller, this
        /// value replaces it.
        /// </summary>
        public double MaxIntegMsHalogen { get; set; } = 50;


        protected bool IsOfr104
        {
            get
            {
                // True when SpectralUnit is an Ofr104MeasurementUnit of type Ofr104. It is also
                // true when SpectralUnit is null or of another type, because the null-coalescing
                // fallback is Ofr104. Result files use it to choose the "104" or "155" label.
                return ((SpectralUnit as Ofr104MeasurementUnit)?.Type ?? OfrType.Ofr104) == OfrType.Ofr104;
            }
        }

        /// <summary>
        /// Applies type-dependent defaults. Only an Ofr104 unit gets the compensation data, which
        /// is extracted from an embedded resource. Both reference delays are 100 ms for Ofr104 and
        /// 500 ms for any other type.
        /// </summary>
        protected void PrepareOthers(Ofr104MeasurementUnit unit)
        {
            if (unit.Type == OfrType.Ofr104)
            {
                unit.RfbCertificateData = new NamedByteData() { Name = "RFB_compensation_OFR_BK7_specular.dat", Data = ResourceHelper.ExtractFile("RFB_compensation_OFR_BK7_specular.dat") };
            }

            unit.WhiteReferenceDelayMs = unit.Type == OfrType.Ofr104 ? 100 : 500;
            unit.BlackReferenceDelayMs = unit.Type == OfrType.Ofr104 ? 100 : 500;
        }

        /// <summary>
        /// Marks the white reference as swiveling and binds it to the unit's first digital output
        /// and input channels. Values and Mask are both the given bit mask, so exactly those bits
        /// are driven or tested. Only Ofr104 inverts the feedback. If the unit has no channel of a
        /// kind, that configuration is left unchanged. Because the unit's own channel lists are
        /// read, call MoveDioChannelsToMeasurementUnit first.
        /// </summary>
        protected void PrepareSwivelingWhite(Ofr104MeasurementUnit unit, WordBitMask whiteOut, WordBitMask whiteIn)
        {
            unit.HasSwivelingWhiteReference = true;

            Guid? idDigitalInputChannel = unit.DigitalInputChannels.FirstOrDefault()?.UniqueID;
            Guid? idDigitalOutputChannel = unit.DigitalOutputChannels.FirstOrDefault()?.UniqueID;

            if (idDigitalOutputChannel.HasValue)
            {
                unit.WhiteReferenceBitConfiguration = new DigitalOutConfiguration() { Values = whiteOut, Mask = whiteOut, Invert = false, DigitalOutputChannelId = idDigitalOutputChannel.Value };
            }
            if (idDigitalInputChannel.HasValue)
            {
                unit.WhiteReferenceFeedbackBitConfiguration = new DigitalInConfiguration() { Values = whiteIn, Mask = whiteIn, Invert = unit.Type == OfrType.Ofr104, DigitalInputChannelId = idDigitalInputChannel.Value };
            }
        }
        /// <summary>
        /// Same scheme as PrepareSwivelingWhite, applied to the black reference and its feedback
        /// bits.
        /// </summary>
        protected void PrepareSwivelingBlack(Ofr104MeasurementUnit unit, WordBitMask blackOut, WordBitMask blackIn)
        {
            unit.HasSwivelingBlackReference = true;

            Guid? idDigitalInputChannel = unit.DigitalInputChannels.FirstOrDefault()?.UniqueID;
            Guid? idDigitalOutputChannel = unit.DigitalOutputChannels.FirstOrDefault()?.UniqueID;
            if (idDigitalOutputChannel.HasValue)
            {
                unit.BlackReferenceBitConfiguration = new DigitalOutConfiguration() { Values = blackOut, Mask = blackOut, Invert = false, DigitalOutputChannelId = idDigitalOutputChannel.Value };
            }
            if (idDigitalInputChannel.HasValue)
            {
                unit.BlackReferenceFeedbackBitConfiguration = new DigitalInConfiguration() { Values = blackIn, Mask = blackIn, Invert = unit.Type == OfrType.Ofr104, DigitalInputChannelId = idDigitalInputChannel.Value };
            }
        }

        /// <summary>
        /// Moves the first digital output channel and the first digital input channel from this
        /// device to the unit. Each channel is linked to the unit before it is unlinked here. First
        /// throws InvalidOperationException if this device has no channel of that kind.
        /// </summary>
        protected void MoveDioChannelsToMeasurementUnit(Ofr104MeasurementUnit unit)
        {
            unit.AddLink(DigitalOutputChannels.First(), false);
            RemoveLink(DigitalOutputChannels.First());
            unit.AddLink(DigitalInputChannels.First(), false);
            RemoveLink(DigitalInputChannels.First());
        }

        /// <summary>
        /// Acts only when lamp (0,0) is a CenSpectrometerContinuousNot711LampBase. It sets the lamp
        /// to type CLH and makes initialization open the measuring beam. Any other lamp type is
        /// left as it is.
        /// </summary>
        protected void SetDefaultLampStateToOn()
        {
            if (GetContinousLamp(0, 0) is CenSpectrometerContinuousNot711LampBase lamp)
            {
                lamp.Type = SpectralContinuousLampBase.LampTypeContinousCen.CLH;
                lamp.InitOpensMeasuringbeam = true;
            }
        }

        /// <summary>
        /// Sets the index only when lamp (0,0) is a CenSpectrometerContinuousLampBase; otherwise it
        /// does nothing.
        /// </summary>
        protected void SetDefaultLampIndex(uint defaultLampIndex)
        {
            if (GetContinousLamp(0, 0) is CenSpectrometerContinuousLampBase lamp)
            {
                lamp.Index = defaultLampIndex;
            }
        }

        /// <summary>
        /// Shows a localized on/off notice for a manual lamp change. The lamp name fills the
        /// message format, and an empty name is used if the sender is not an ILampControl.
        /// </summary>
        private void ManualLampStateChangedHandler(object sender, ManualLampStateChangedEventArgs e)
        {
           var lamp = sender as ILampControl;
           string title = (e.On ? "ManualLampStateOnDialogMessage" : "ManualLampStateOffDialogMessage").Localize();
           string name = lamp?.Name ?? String.Empty;
           string message = string.Format(title, name);
            MsgBox((e.On ? "ManualLampStateOnDialogTitle" : "ManualLampStateOffDialogTitle").Localize(), message, MessageDialogStyle.Default, 0, new string[] { "Button_Ok".Localize() });
        }

        /// <summary>
        /// Prompts for the four LED adjustment parameters, showing the current values as defaults,
        /// then parses and range-checks them in order. The first invalid value returns a failure
        /// naming that value. Accepted ranges are 1 to 100 percent, 1 to 300 s, 0 to 100 mA and 2
        /// to 100 tries. TryParse writes to the ref variables even when it fails, so the caller
        /// must stop on failure, which LedAdjustment does.
        /// </summary>
        private ComposableActionResult InteractiveChangeAdjustmentParameter(string abortMsg, ref double lowerAdcLimitPercent, ref int stabilityTimeInSeconds, ref int maxCurrentDifference, ref int maxAdjustmentTries)
        {
            List<InputRequest> inputs = new List<InputRequest>()
                                        {
                                          new InputRequest("Lower limit for LED energy in %".Localize(), lowerAdcLimitPercent.ToString(), ""),
                                          new InputRequest("Stability interval in seconds between 2 successive adjustments".Localize(), stabilityTimeInSeconds.ToString(), ""),
                                          new InputRequest("Allowed maximum current difference between 2 successive adjustments in mA".Localize(), maxCurrentDifference.ToString(), ""),
                                          new InputRequest("Maximum number of adjustment tries".Localize(), maxAdjustmentTries.ToString(), "")
                                        };
            // A cancelled or failed dialog returns the abort message, and no parameter is changed.
            if (!GetInputs("LED adjustment parameters".Localize(), inputs, 3600))
            {
                return new ComposableActionResult(false, abortMsg.Localize());
            }
            int i = 0;
            if (!double.TryParse(inputs[i].Value, out lowerAdcLimitPercent) || (lowerAdcLimitPercent < 1) || (lowerAdcLimitPercent > 100))
            {
                return new ComposableActionResult(false, "Invalid lower limit for required energy".Localize(), String.Format("({0} %)", inputs[i].Value));
            }
            i = 1;
            if (!int.TryParse(inputs[i].Value, out stabilityTimeInSeconds) || (stabilityTimeInSeconds < 1) || (stabilityTimeInSeconds > 300))
            {
                return new ComposableActionResult(false, "Invalid stability time between 2 successive adjustments".Localize(), String.Format("({0} s)", inputs[i].Value));
            }
            i = 2;
            if (!int.TryParse(inputs[i].Value, out maxCurrentDifference) || (maxCurrentDifference < 0) || (maxCurrentDifference > 100))
            {
                return new ComposableActionResult(false, "Invalid maximum increment difference".Localize(), String.Format("({0})", inputs[i].Value));
            }
            i = 3;
            if (!int.TryParse(inputs[i].Value, out maxAdjustmentTries) || (maxAdjustmentTries < 2) || (maxAdjustmentTries > 100))
            {
                return new ComposableActionResult(false, "Invalid maximum number of adjustment tries".Localize(), String.Format("({0})", inputs[i].Value));
            }
            return new ComposableActionResult(true, null, null);
        }

        /// <summary>
        /// Adjusts the four OFR LED currents against the spectrometer signal. The halogen is
        /// measured first to fix the integration time. Each LED is then located by its peak
        /// wavelength, and MeasureLed runs in repeated passes until the currents stop changing by
        /// more than the allowed difference. The new currents are written to the LED descriptors,
        /// with confirmation in interactive mode. Every step produces a spectrum file, and all
        /// files are zipped into the result.
        /// </summary>
        [ComposableAction("LedAdjustment", "://L/SAdjust LEDs", "://L/S")]
        public ComposableActionResult LedAdjustment(ServiceModeActionParameter parameter)
        {
            string actionName = "Adjust LEDs".Localize();
            string abortMsg = "Aborted by user or error. No changes were made.".Localize();
            var unit = SpectralUnit;
            if (unit == null)
            {
                return new ComposableActionResult(false, actionName, "Missing configured measurement unit".Localize());
            }
            if (!unit.IsEnabled)
            {
                return new ComposableActionResult(false, actionName, "Configured measurement unit is not enabled".Localize());
            }
            // Registered so that manual lamp state changes during the action show the notice
            // dialog.
            unit.AddManualLampStateChangedHandler(ManualLampStateChangedHandler);
            SpectralMeasurementUnitBase unitBase = unit as SpectralMeasurementUnitBase;
            var ctrl = DeviceCtrlBase.CreateDeviceCtrl(unit);

            DeviceCtrlBase ctrlBase = ctrl as DeviceCtrlBase;
            // At least one spectrometer module is required; GetVisModule picks one of them below.
            if (ctrl.GetModuleNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured module".Localize(), "VIS module is required.".Localize());
            }
            uint indexLamp = 0;
            if (ctrlBase.GetContinousLamp(indexLamp) == null)
            {
                return new ComposableActionResult(false, "Missing configured lamp".Localize(), "Continous lamp is required.".Localize());
            }
            // The LED lamp uses its own USB interface and is created fresh on each call. If Init
            // fails, it is deinitialized and the action returns before the unit is touched.
            CenSpectrometerContinuousLampA10 lampLed = DriverComposableFactory.CreateContinuousLampA10(new CenSpectrometerInterfaceUsb() { Name = "USB connection to OFR".Localize() + (IsOfr104 ? "104" : "155") });
            try
            {
                lampLed.Type = SpectralContinuousLampBase.LampTypeContinousCen.OFR104LED;
                lampLed.InitOpensMeasuringbeam = true;
                lampLed.Init();
            }
            catch (Exception e)
            {
                lampLed.DeInit();
                return new ComposableActionResult(false, "Error initializing USB connection to OFR".Localize(), e.Message);
            }
            // Remembered so that the finally block only deinitializes a unit that this action
            // initialized itself.
            bool unitIsInitialized = unit.IsInitialized;
            ISpectralModule module = null;
            try
            {
                DateTime now = CalrefenDateTime.Now;
                if (!unitIsInitialized)
                {
                    unit.Init();
                }

                uint indexModule = GetVisModule(ctrl);

                module = ctrlBase.GetModule(indexModule);

                string moduleSerial = module.ModuleSerial;
                string lampSerial = lampLed.ReadSerialNo();

                double[] waves = module.WavelengthArray;

                // For a non-bypass module the unit swivels to the measurement beam. The finally
                // block swivels it back to the reference beam.
                if (!module.IsBypass)
                {
                    unit.OperationBehaviour = SpectralOperationBehavior.AlwaysMovesToMeasurementBeam;
                    unitBase.SwivelStart();
                }

                // Default adjustment parameters, used as they stand when the action is not
                // interactive.
                double lowerAdcLimitPercent = 15;
                int stabilityTimeInSeconds = 30;
                int maxIncrementDifference = 2;
                int maxAdjustmentTries = 5;

                // A true value turns on parameter prompts, per-LED intermediate files and the save
                // confirmation. A false value saves without asking.
                bool interactive = parameter.Value;

                if (interactive)
                {
                    ComposableActionResult acResult = InteractiveChangeAdjustmentParameter(abortMsg, ref lowerAdcLimitPercent, ref stabilityTimeInSeconds, ref maxIncrementDifference, ref maxAdjustmentTries);
                    if (!acResult.IsSuccessful)
                    {
                        return acResult;
                    }
                }

                // Converts the percentage to a fraction, for example 15 becomes 0.15. MeasureLed
                // expects the fraction.
                lowerAdcLimitPercent = lowerAdcLimitPercent / 100;

                // Used as the lowest wavelength of any LED search window and as the mirror point
                // for the slot-0 neighbour below. maxCurrent is passed to GetInfoAndSwitchLedsOff,
                // where it becomes the Wave of the slot-5 neighbour.
                ushort maxWave = 365;
                ushort maxCurrent = 750;
               
                // Settling wait used after each lamp or LED switch or current change.
                int indexLampSwitchWarmUpMs = 300;
                
                // turn halogen on for a longer time before since it warms up the optical bench
                ctrl.SwitchLampOnOff(indexLamp, true);
                ushort[] oldCurrents;
                // Switches all LEDs off so that the halogen is measured alone. oldCurrents keeps
                // the clamped default currents for the reports.
                CenSpectrometerContinuousLampA10.LedInfo[] ledInfos = GetInfoAndSwitchLedsOff(lampLed, maxCurrent, out oldCurrents);

                // The halogen gets 5300 ms in total before AutoInteg starts.
                System.Threading.Thread.Sleep(indexLampSwitchWarmUpMs + 5000);

                // Signal level limits become fractions, for example 80 becomes 0.8.
                // WarningMinSignalLevelPercent is passed as AutoInteg's first limit argument and
                // WarningMaxSignalLevelPercent as its second.
                double maxWarningRawAdcLimitPercent = unit.ReferenceVerification.WarningMinSignalLevelPercent / 100;
                double minWarningRawAdcLimitPercent = unit.ReferenceVerification.WarningMaxSignalLevelPercent / 100;
                // Integration-time ceiling: the critical time if verification is on, otherwise 100
                // ms. It is then raised to at least MaxIntegMsHalogen. For example, a critical
                // time of 30 ms with the default of 50 gives 50 ms.
                double maxFullMs = unit.ReferenceVerification.VerifyIntegrationTime ? unit.ReferenceVerification.CriticalIntegrationTime: 100;

                if (maxFullMs < MaxIntegMsHalogen)
                {
                    maxFullMs = MaxIntegMsHalogen;
                }
             
                // Starting integration time. AutoInteg replaces it through ref, and the result is
                // used for every later measurement and file.
                double integMsHalogen = 14.0;

                int result = AutoInteg(ctrlBase, indexModule, maxFullMs, maxWarningRawAdcLimitPercent, minWarningRawAdcLimitPercent, ref integMsHalogen, out double maxLevelPercent);

                // Any result other than 1 aborts the action. The reported range is first converted
                // from fractions to raw ADC values.
                if (result != 1)
                {
                    // Maps a fraction onto raw ADC counts as fraction × (AdcMax − AdcMin) +
                    // AdcMin. For example, 0.8 with AdcMin 0 and AdcMax 65535 gives 52428.
                    double minRaw = (double)minWarningRawAdcLimitPercent * (module.AdcMax - module.AdcMin) + module.AdcMin;
                    double maxRaw = (double)maxWarningRawAdcLimitPercent * (module.AdcMax - module.AdcMin) + module.AdcMin;
                    string text = string.Format("Maximum level of raw signal ({3:F1}) was outside of range {0:F1} - {1:F1} for integration times <= {2:F1} ms.".Localize(), maxRaw, minRaw, maxFullMs, maxLevelPercent);

                    return new ComposableActionResult(false, text);
                }

                // Every following measurement averages 5 scans at the halogen integration time.
                uint average = 5;

                ctrl.SetAverage(indexModule, average);
                ctrl.SetIntegrationTimeMs(indexModule, integMsHalogen);

                List<string> resultFiles = new List<string>();

                // measure halogen
                var values = MeasureModule(ctrl, indexModule);
                // The first file holds the halogen alone; values[0] is the first spectrum row
                // returned by MeasureModule.
                var halogenFile = WriteAspectFileToTempPath(waves, values[0], average, integMsHalogen, lampSerial, moduleSerial, "Halogen", "Halogen", "", now, IsOfr104);
                resultFiles.Add(halogenFile);

                // Passing slot 0 switches all four LEDs. They are off here before each LED is
                // measured alone.
                SwitchLedOnOff(lampLed, ledInfos, 0, false);

                // measure LEDs

                string resultErr = string.Empty;
                // Half-width limit for an LED's search window. Each side of the window is the
                // nearer of 30 nm and the midpoint to the neighbouring LED.
                double minimumDistance = 30; // im maximum between 30 nm and half the distance to next LED

                // Slots 1 to 4 are ordered by nominal Wave after GetInfoAndSwitchLedsOff. led-1
                // and led+1 can reach the neighbour entries at slots 0 and 5.
                for (uint led = 1; led <= 4; led++)
                {
                    uint deviceId = ledInfos[led].DeviceId;

                    // Adjust and measure maximum adjusted as maximum

                    SwitchLedOnOff(lampLed, ledInfos, (int)led, true);

                    ushort newCurrent = ledInfos[led].CurrentMin;
                    // Wave is a ushort, so the midpoint uses integer division. Example: neighbours
                    // 0 and 405 around 385 give a lower side of max(192, 355) = 355 and an upper
                    // side of min(395, 415) = 395. After the clamp below, the window is 365 to 395
                    // nm.
                    double midWavelengthLowerWave = System.Math.Max((ledInfos[led-1].Wave + ledInfos[led  ].Wave) / 2, ledInfos[led].Wave - minimumDistance);
                    double midWavelengthUpperWave = System.Math.Min((ledInfos[led  ].Wave + ledInfos[led+1].Wave) / 2, ledInfos[led].Wave + minimumDistance);

                    midWavelengthLowerWave = System.Math.Max(midWavelengthLowerWave, (double)maxWave);

                    // Converts the wavelength window into the smallest covering index range of the
                    // wavelength array.
                    GetMinimumCoveringRange(waves, midWavelengthLowerWave, midWavelengthUpperWave, out int minIndexOfInterest, out int maxIndexOfInterest);
                    // Searches a current between CurrentMin and CurrentMax, starting from
                    // CurrentMin, with level bounds 0.3 and 0.5. The found current comes back in
                    // newCurrent. The return value is not checked, and the current found is
                    // applied in any case.
                    int result1 = AutoCurrent(ctrlBase, indexModule, lampLed, deviceId, minIndexOfInterest, maxIndexOfInterest, true, ledInfos[led].CurrentMin, ledInfos[led].CurrentMax, 0.3, 0.5, indexLampSwitchWarmUpMs, ref newCurrent, out double percentage, 1);
                    lampLed.SetLedCurrent(deviceId, Convert.ToUInt16(newCurrent));

                    System.Threading.Thread.Sleep(indexLampSwitchWarmUpMs);

                    values = MeasureModule(ctrl, indexModule);
                    var ledMinMaxFile = WriteAspectFileToTempPath(waves, values[0], average, integMsHalogen, lampSerial, moduleSerial, string.Format("LED{0}", deviceId), string.Format("LED{0} ({1} nm, {2} mA)", deviceId, ledInfos[led].Wave, newCurrent), "", now, IsOfr104);
                    resultFiles.Add(ledMinMaxFile);

                    // Finds the peak inside the window. The rounded wavelength at the peak becomes
                    // the LED's actual wavelength, which MeasureLed later uses for its windows.
                    GetMaximum(values, 0, (values?.Length ?? 0) - 1, minIndexOfInterest, maxIndexOfInterest, out int maxValue, out int maxPos);
                    ledInfos[led].WaveActual = (ushort)System.Math.Round(waves[maxPos]); 

                    // Only LEDs with a nominal Wave below 500 nm are checked. A peak more than 10
                    // nm away is reported, for example a target of 385 with a peak at 398.
                    if ((ledInfos[led].Wave < 500) && (System.Math.Abs(ledInfos[led].Wave - ledInfos[led].WaveActual) > 10))
                    {
                        resultErr += string.Format("Please check wavelength assignment for LED{0} (Target: {1}, Actual: {2})".Localize(),
                                                    ledInfos[led].DeviceId, ledInfos[led].Wave, ledInfos[led].WaveActual);
                        resultErr += Environment.NewLine;
                    }

                    // switch off before next adjustment
                    SwitchLedOnOff(lampLed, ledInfos, (int)led, false);
                }

                // Any wavelength mismatch ends the action here. The files so far are zipped and
                // returned as a failure, and no current is changed on the hardware.
                if (!string.IsNullOrEmpty(resultErr))
                {
                    string result2 = SaveResult(lampSerial, resultErr, "CheckLEDs", now, resultFiles, IsOfr104, out NamedByteData zippedResult);
                    resultErr += Environment.NewLine;
                    resultErr += string.Format("Results are saved under '{0}'".Localize(), result2);
                    return new ComposableActionResult(false, resultErr, "", true, zippedResult);
                }

                // Sets the slot-0 neighbour for MeasureLed's windows. If LED1 peaks at or below
                // 365, the neighbour takes that value. Otherwise it is mirrored around 365, so a
                // peak at 380 gives 350.
                if (ledInfos[1].WaveActual <= maxWave)
                {
                    ledInfos[0].WaveActual = ledInfos[0].Wave = ledInfos[1].WaveActual;
                }
                else
                {
                    ledInfos[0].WaveActual = ledInfos[0].Wave = (ushort)(maxWave - (ledInfos[1].WaveActual - maxWave));
                }
                // A separate list for the final zip. It starts with the halogen file, while the
                // per-LED peak files go only into the mismatch report.
                List<string> resultFilesToZip = new List<string>();
                resultFilesToZip.Add(halogenFile);

                // measure with default current
                SwitchLedOnOff(lampLed, ledInfos, 0, true);

                for (uint led = 1; led <= 4; led++)
                {
                    uint deviceId = ledInfos[led].DeviceId;
                    lampLed.SetLedCurrent(deviceId, ledInfos[led].CurrentDefault);
                }
                System.Threading.Thread.Sleep(indexLampSwitchWarmUpMs);

                values = MeasureModule(ctrl, indexModule);
                var allOldLedActFile = WriteAspectFileToTempPath(waves, values[0], average, integMsHalogen, lampSerial, moduleSerial, "All lamps old", string.Format("Halogen + LED{0}/{1}/{2}/{3} ({4}/{5}/{6}/{7} mA)", ledInfos[1].DeviceId, ledInfos[2].DeviceId, ledInfos[3].DeviceId, ledInfos[4].DeviceId, oldCurrents[1], oldCurrents[2], oldCurrents[3], oldCurrents[4]), "", now, IsOfr104);
                resultFilesToZip.Add(allOldLedActFile);
                SwitchLedOnOff(lampLed, ledInfos, 0, false);
                System.Threading.Thread.Sleep(indexLampSwitchWarmUpMs);


                // Full-range limit for MeasureLed: the second warning fraction plus 0.01, so 0.9
                // becomes 0.91.
                double maximumHighAdc = minWarningRawAdcLimitPercent + 0.01;
                // Passed to MeasureLed as saveAsDat, so per-pass files are written only in
                // interactive mode.
                bool loopInteractive = interactive;
                bool repeatOrAdapt = true;
                // increments receives each pass's currents from MeasureLed, and oldIncrements
                // keeps the previous pass for comparison. After the loop, oldIncrements holds the
                // final currents. Slot 0 is unused.
                ushort[] oldIncrements = new ushort[oldCurrents.Length];
                ushort[] increments = new ushort[oldCurrents.Length];
                int maxAdaptionRepetitions = 3;

                // Runs at most 3 + maxAdjustmentTries passes, which is 8 with the defaults. The
                // first pass only records its currents. A later pass ends the loop when every LED
                // differs from the previous pass by at most maxIncrementDifference; a difference
                // of 3 against a limit of 2 forces another pass.
                for (int i = 0; (i < maxAdaptionRepetitions + maxAdjustmentTries) && repeatOrAdapt; i++)
                {
                    // True only on the first pass. It reaches MeasureLed as
                    // updateLampsAndCurrents, so the label strings build up LED by LED there.
                    bool checkMaximum = (i == 0);
                    string leds = "Halogen";
                    string currents = "";
                    // MeasureLed leaves its LED switched on at the new current. Later LEDs in a
                    // pass, and every LED in later passes, are therefore adjusted with the halogen
                    // and the other LEDs lit.
                    MeasureLed(ctrlBase, indexModule, lampLed, loopInteractive, 1, ledInfos, false, lowerAdcLimitPercent, lowerAdcLimitPercent, maximumHighAdc, resultFilesToZip, indexLampSwitchWarmUpMs, checkMaximum, ref leds, ref currents, waves, average, integMsHalogen, lampSerial, moduleSerial, now, oldCurrents[1], increments, maxWave, IsOfr104);
                    MeasureLed(ctrlBase, indexModule, lampLed, loopInteractive, 2, ledInfos, false, lowerAdcLimitPercent, lowerAdcLimitPercent, maximumHighAdc, resultFilesToZip, indexLampSwitchWarmUpMs, checkMaximum, ref leds, ref currents, waves, average, integMsHalogen, lampSerial, moduleSerial, now, oldCurrents[2], increments, maxWave, IsOfr104);
                    MeasureLed(ctrlBase, indexModule, lampLed, loopInteractive, 3, ledInfos, false, lowerAdcLimitPercent, lowerAdcLimitPercent, maximumHighAdc, resultFilesToZip, indexLampSwitchWarmUpMs, checkMaximum, ref leds, ref currents, waves, average, integMsHalogen, lampSerial, moduleSerial, now, oldCurrents[3], increments, maxWave, IsOfr104);
                    MeasureLed(ctrlBase, indexModule, lampLed, loopInteractive, 4, ledInfos, false, lowerAdcLimitPercent, lowerAdcLimitPercent, maximumHighAdc, resultFilesToZip, indexLampSwitchWarmUpMs, checkMaximum, ref leds, ref currents, waves, average, integMsHalogen, lampSerial, moduleSerial, now, oldCurrents[4], increments, maxWave, IsOfr104);

                    if (i == 0)
                    {
                        for (int led = 1; led <= 4; led++)
                        {
                            oldIncrements[led] = increments[led];
                        }
                     }
                    else
                    {
                        repeatOrAdapt = false;

                        for (int led = 1; led <= 4; led++)
                        {
                            if (System.Math.Abs(oldIncrements[led] - increments[led]) > maxIncrementDifference)
                            {
                                repeatOrAdapt = true;
                            }
                            oldIncrements[led] = increments[led];
                        }

                        // From the fourth pass on, an unsettled pass waits the stability interval
                        // before the next pass starts.
                        if (repeatOrAdapt && (i >= maxAdaptionRepetitions))
                        {
                            System.Threading.Thread.Sleep(stabilityTimeInSeconds * 1000);
                        }
                    }
                }
                // Final combined spectrum: halogen plus all LEDs at their new currents. The label
                // uses oldIncrements, which now hold those currents.
                values = MeasureModule(ctrl, indexModule);
                var allNewLedActFile = WriteAspectFileToTempPath(waves, values[0], average, integMsHalogen, lampSerial, moduleSerial, "All lamps new", string.Format("Halogen + LED{0}/{1}/{2}/{3} ({4}/{5}/{6}/{7} mA)", ledInfos[1].DeviceId, ledInfos[2].DeviceId, ledInfos[3].DeviceId, ledInfos[4].DeviceId, oldIncrements[1], oldIncrements[2], oldIncrements[3], oldIncrements[4]), "", now, IsOfr104);
                resultFilesToZip.Add(allNewLedActFile);

                // All LEDs go off, then each is measured alone with the halogen at its new current
                // for its own file.
                SwitchLedOnOff(lampLed, ledInfos, 0, false);

                for (uint led = 1; led <= 4; led++)
                {
                    uint deviceId = ledInfos[led].DeviceId;
                    lampLed.SwitchLed(deviceId, true);
                    lampLed.SetLedCurrent(deviceId, Convert.ToUInt16(oldIncrements[led]));

                    System.Threading.Thread.Sleep(indexLampSwitchWarmUpMs);
                    values = MeasureModule(ctrl, indexModule);
                    var ledAllNewActFile = WriteAspectFileToTempPath(waves, values[0], average, integMsHalogen, lampSerial, moduleSerial, string.Format("LED{0}", deviceId), string.Format("LED{0} ({1} nm, {2} mA)", deviceId, ledInfos[led].Wave, oldIncrements[led]), "", now, IsOfr104);
                    resultFilesToZip.Add(ledAllNewActFile);

                    lampLed.SwitchLed(deviceId, false);
                }
                // Leaves the halogen and all four LEDs on for the summary dialog and the
                // descriptor update.
                ctrl.SwitchLampOnOff(indexLamp, true);
                SwitchLedOnOff(lampLed, ledInfos, 0, true);

                var summary = string.Format("Integration time (ms): {0}".Localize(), integMsHalogen);
                summary += Environment.NewLine;
                summary += "SN OFR" + (IsOfr104 ? "104" : "155") + ": " + lampSerial;
                summary += Environment.NewLine;
                summary += "SN spectrometer: " + unit.DeviceSerial;
                summary += Environment.NewLine;
                summary += Environment.NewLine;

                for (uint led = 1; led <= 4; led++)
                {
                    // One line per LED showing the default current before the adjustment and the
                    // new current after it.
                    summary += String.Format("LED{0} ({1} nm): {2} -> {3} mA", ledInfos[led].DeviceId, ledInfos[led].Wave, oldCurrents[led], oldIncrements[led]);
                    summary += Environment.NewLine;
                }
                summary += Environment.NewLine;

                // Interactive mode asks with No preselected, and only button 0 (Yes) saves.
                // Non-interactive mode always saves.
                bool swSave = interactive ? MsgBox("Save new currents on hardware ?".Localize(), summary, MessageDialogStyle.Default, 1, new string[] { "Button_Yes".Localize(), "Button_No".Localize() }) == 0: true;
   
                if (swSave)
                {
                    List<KeyValuePair<uint, ushort>> currentPerDeviceId = new List<KeyValuePair<uint, ushort>>();
                    for (uint led = 1; led <= 4; led++)
                    {
                        currentPerDeviceId.Add(new KeyValuePair<uint, ushort>(ledInfos[led].DeviceId, oldIncrements[led]));
                    }
                    // Writes the new currents to the lamp descriptors, keyed by device ID rather
                    // than by sorted slot.
                    lampLed.SaveLedCurrentAsDescriptorOfr104155(currentPerDeviceId);
                    summary += "Changes are saved on hardware.".Localize();
                }
                else
                {
                    summary += abortMsg;
                }
                // The zip is written even when nothing was saved. The result's success flag equals
                // swSave.
                var result3 = SaveResult(lampSerial, summary, "AdjustedLEDs", now, resultFilesToZip, IsOfr104, out NamedByteData zippedResult2);
                summary += Environment.NewLine;
                summary += string.Format("Results are saved under '{0}'".Localize(), result3);
                return new ComposableActionResult(swSave, "Adjusted LEDs".Localize(), summary, true, zippedResult2);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Best-effort cleanup. It swivels back to the reference beam and switches device
                // IDs 1 to 4 on. Exceptions are swallowed so that the deinitialization below still
                // runs.
                try
                {
                    if (module != null)
                    {
                        if (!module.IsBypass)
                        {
                            unit.OperationBehaviour = SpectralOperationBehavior.AlwaysMovesToReferenceBeam;
                            (unit as SpectralMeasurementUnitBase)?.SwivelStart();
                        }
                    }
                    for (uint deviceId = 1; deviceId <= 4; deviceId++)
                    {
                        lampLed.SwitchLed(deviceId, true);
                    }
                }
                catch (Exception)
                {
                }
                // The LED lamp is always released. The unit is deinitialized only if it started
                // uninitialized.
                lampLed.DeInit();
                if (!unitIsInitialized)
                {
                    unit.DeInit();
                }
            }
        }

        /// <summary>
        /// Shows the continuous lamp's output voltage and configured target, and offers 5 V, 10 V
        /// or Cancel. A changed target can be saved to the hardware, after which the unit is
        /// reinitialized and the new output is read back. A text summary is zipped and returned.
        /// </summary>
        [ComposableAction("ChangeLampVoltage", "://L/SChangeLampVoltage", "://L/S")]
        public ComposableActionResult ChangeLampVoltage(ServiceModeActionParameter parameter)
        {
            // When false, lowering the target is saved without asking. When true, every change
            // needs confirmation.
            bool minVoltageAllowed = parameter.Value;
            string actionName = "ChangeLampVoltage".Localize();
            string abortMsg = "Aborted by user or error. No changes were made.".Localize();
            var unit = SpectralUnit;
            if (unit == null)
            {
                return new ComposableActionResult(false, actionName, "Missing configured measurement unit".Localize());
            }
            if (!unit.IsEnabled)
            {
                return new ComposableActionResult(false, actionName, "Configured measurement unit is not enabled".Localize());
            }
            unit.AddManualLampStateChangedHandler(ManualLampStateChangedHandler);
            var ctrl = DeviceCtrlBase.CreateDeviceCtrl(unit);

            DeviceCtrlBase ctrlBase = ctrl as DeviceCtrlBase;
            if (ctrl.GetModuleNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured module".Localize(), "VIS module is required.".Localize());
            }
            uint indexLamp = 0;
            ISpectralContinuousLampControl lamp = ctrlBase.GetContinousLamp(indexLamp);
            if (lamp == null)
            {
                return new ComposableActionResult(false, "Missing configured lamp".Localize(), "Continous lamp is required.".Localize());
            }
            // The lamp must expose voltage status and target control through ILampControlStatus.
            if (lamp is not ILampControlStatus lampStatus)
            {
                return new ComposableActionResult(false, "Missing configured MCS7xx lamp".Localize(), "Centaurus lamp is required.".Localize());
            }
            bool unitIsInitialized = unit.IsInitialized;
            try
            {
                DateTime now = CalrefenDateTime.Now;
                if (!unitIsInitialized)
                {
                    unit.Init();
                }

                lampStatus.Refresh(LampStatusRefreshMode.VoltageMv);
                uint currentMv = lampStatus.VoltageMv;

                // Zero-based control index: the lamp's Index minus 1 for a
                // CenSpectrometerContinuousLampBase, otherwise 0.
                int indexLampControl = (lamp is not CenSpectrometerContinuousLampBase cenLampBase ? 1 : (int)cenLampBase.Index) - 1;
                uint targetMv = lampStatus.GetTargetVoltageMv(indexLampControl);
                int defaultButton;
                // Preselects the button that matches the current target. Any target other than
                // 5000 or 10000 mV preselects Cancel.
                if (targetMv == 5000)
                {
                    defaultButton = 0;
                }
                else if (targetMv == 10000)
                {
                    defaultButton = 1;
                }
                else
                {
                    defaultButton = 2;
                }

                string inquiry = String.Format("AskLampVoltage_Extended{0}{1}".Localize(), (double)targetMv / 1000, (double)currentMv / 1000);
                int indexButton = MsgBox("AskLampVoltage".Localize(), inquiry, MessageDialogStyle.Affirmative, defaultButton, new string[] { "Button_5V".Localize(), "Button_10V".Localize(), "Button_Cancel".Localize() });

                uint newTargetMv;
                // Cancel, or any other button result, keeps the current target, so nothing is
                // saved.
                if (indexButton == 0)
                {
                    newTargetMv = 5000;
                }
                else if (indexButton == 1)
                {
                    newTargetMv = 10000;
                }
                else
                {
                    newTargetMv = targetMv;
                }
                List<string> resultFiles = new List<string>();
                string summary = "SN spectrometer: " + unit.DeviceSerial;
                summary += Environment.NewLine;
                summary += string.Format("OutputVoltage{0}".Localize(), (double)currentMv/1000);
                summary += Environment.NewLine;
                if (targetMv != newTargetMv)
                {
                    summary += string.Format("ConfiguredVoltageChanged{0}{1}".Localize(), (double)targetMv/1000, (double)newTargetMv/1000);
                }
                else
                {
                    summary += string.Format("ConfiguredVoltageUnchanged{0}".Localize(), (double)targetMv/1000);
                }
                summary += Environment.NewLine;

                // Saving requires a changed target. Without minVoltageAllowed, a lowering such as
                // 10000 to 5000 mV saves at once, while a raising asks Yes/No with No preselected.
                // With minVoltageAllowed, every change asks.
                bool swSave = (targetMv != newTargetMv) && ((!minVoltageAllowed && newTargetMv <= targetMv) || (MsgBox("AskSaveVoltage".Localize(), summary, MessageDialogStyle.AffirmativeAndNegative, 1, new string[] { "Button_Yes".Localize(), "Button_No".Localize() }) == 0));

                if (swSave)
                {
                    // Both control indices, 0 and 1, get the same target. The unit is then
                    // deinitialized, paused for 2 s and initialized again, so the voltage is read
                    // back after a restart. The unit stays initialized afterwards, whatever its
                    // state before.
                    lampStatus.SetTargetVoltageMv(indexLampControl == 0 ? 1 : 0, newTargetMv);
                    lampStatus.SetTargetVoltageMv(indexLampControl, newTargetMv);
                    unit.DeInit();
                    System.Threading.Thread.Sleep(2000);
                    unit.Init();
                    lampStatus.Refresh(LampStatusRefreshMode.VoltageMv);
                    currentMv = lampStatus.VoltageMv;
                    summary += string.Format("FinalOutputVoltage{0}".Localize(), (double)currentMv/1000);
                    summary += Environment.NewLine;

                    summary += "Changes are saved on hardware.".Localize();
                }
                else
                {
                    summary += abortMsg;
                }
                // No spectrum files are collected, so the zip holds only the text summary. File
                // names use the spectrometer serial.
                var result = SaveResult(unit.DeviceSerial, summary, "LampVoltage", now, resultFiles, IsOfr104, out NamedByteData zippedResult);
                summary += Environment.NewLine;
                summary += string.Format("Results are saved under '{0}'".Localize(), result);
                return new ComposableActionResult(swSave, actionName, summary, true, zippedResult);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (!unitIsInitialized)
                {
                    unit.DeInit();
                }
            }
        }

        /// <summary>
        /// Finds one LED's current for one adjustment pass. A window around the LED's actual peak
        /// is bounded by its neighbours. Two AutoCurrent searches run, one with the caller's bounds
        /// and one with fixed 0.3 and 0.5 bounds, and the smaller current wins. It is stored in
        /// newCurrents[led] and applied, and the LED is left on. The label strings are updated and,
        /// if saveAsDat is set, a spectrum file is written.
        /// </summary>
        private static void MeasureLed(DeviceCtrlBase dcb, uint indexModule, CenSpectrometerContinuousLampA10 lamp, bool saveAsDat, int led, CenSpectrometerContinuousLampA10.LedInfo[] ledInfos, bool checkMaxAsExtremum,
                                        double minPercent, double maxPercent, double maxFullrangePercent,  List<string> resultFiles, int waitInMsAfterLampSwitch, bool updateLampsAndCurrents, 
                                        ref string lampsAsString, ref string currentsAsString, double[] waves, uint average, double integTimeMs, string deviceSerial, string moduleSerial, DateTime date, 
                                        ushort startCurrent, ushort[] newCurrents, ushort startWave, bool isOfr104)
        {
            // The sorted slot maps to the hardware device ID that every lamp call uses.
            var deviceId = ledInfos[led].DeviceId;

            lamp.SwitchLed(deviceId, true);

            System.Threading.Thread.Sleep(waitInMsAfterLampSwitch);

            // Window example for slot 1 with neighbours 365 and 405 around 385: upper = 20 and
            // lower = 40. The lower edge is 385 − 20/2 = 375, because slot 1 divides by 2 and
            // other slots by 3. The upper edge is 385 + 40/3 ≈ 398.3.
            double upper = ledInfos[led].WaveActual - ledInfos[led - 1].WaveActual;
            double lower = ledInfos[led + 1].WaveActual - ledInfos[led - 1].WaveActual;

            double midWavelengthLowerWave = ledInfos[led].WaveActual - upper / (led == 1 ? 2: 3);
            double midWavelengthUpperWave = ledInfos[led].WaveActual + lower / 3;
            double[][] values;

            // If the whole window lies at or below startWave, no search runs and the LED gets its
            // CurrentMin.
            if (midWavelengthUpperWave <= startWave)
            {
                newCurrents[led] = ledInfos[led].CurrentMin;
            }
            else
            {
                // Keeps the window from reaching below startWave.
                midWavelengthLowerWave = System.Math.Max(midWavelengthLowerWave, (double)startWave);

                GetMinimumCoveringRange(waves, midWavelengthLowerWave, midWavelengthUpperWave, out int minIndexOfInterest, out int maxIndexOfInterest);

                // -----------------------------------------------------------------------------------
                // Find minimum current value for LED. Finds first current value from below minimum current at which the maximum result is inside a valid range.
                ushort minCurrent = startCurrent;
                // The search starts at startCurrent, the pre-adjustment default. Its level bounds
                // and extremum mode come from the caller, and its result code only labels the
                // intermediate file.
                int resultMin = AutoCurrent(dcb, indexModule, lamp, deviceId, minIndexOfInterest, maxIndexOfInterest, checkMaxAsExtremum, ledInfos[led].CurrentMin, ledInfos[led].CurrentMax, minPercent, maxPercent, waitInMsAfterLampSwitch, ref minCurrent, out double adcMin, maxFullrangePercent);

                newCurrents[led] = minCurrent;

                // Intermediate files are written only when saving is on and this is not the first
                // pass. Their labels are rebuilt from all four current slots.
                if (saveAsDat &&  !updateLampsAndCurrents)
                {
                    // write data but do not change overall result
                    currentsAsString = "";
                    lampsAsString = "Halogen";
                    for (int i = 1; i <= 4; i++)
                    {
                        lampsAsString += String.Format("+LED{0}", i);
                        if (!string.IsNullOrEmpty(currentsAsString))
                        {
                            currentsAsString += "/";
                        }
                        currentsAsString += String.Format("{0}", newCurrents[i]);
                    }
                    // Applies the candidate current before measuring, so the intermediate file
                    // shows that current.
                    lamp.SetLedCurrent(deviceId, newCurrents[led]);
                    var valuesXXX = MeasureModule(dcb, indexModule);
                    var fileXXX = WriteAspectFileToTempPath(waves, valuesXXX[0], average, integTimeMs, deviceSerial, moduleSerial, lampsAsString + String.Format(" (LED{0} {1})", deviceId, checkMaxAsExtremum ? "Max" : "Min"), String.Format("{0} ({1} mA), {2}", lampsAsString, currentsAsString, resultMin), "", CalrefenDateTime.Now, isOfr104);
                    resultFiles.Add(fileXXX);
                }
                // -----------------------------------------------------------------------------------
                // Find maximum current value for LED.

                ushort maxCurrent = startCurrent;
                // The second search always uses maximum mode with fixed 0.3 and 0.5 bounds. It
                // shares the full-range limit with the first search.
                int resultMax = AutoCurrent(dcb, indexModule, lamp, deviceId, minIndexOfInterest, maxIndexOfInterest, true, ledInfos[led].CurrentMin, ledInfos[led].CurrentMax, 0.3, 0.5, waitInMsAfterLampSwitch, ref maxCurrent, out double adcMax, maxFullrangePercent);

                // -----------------------------------------------------------------------------------
                newCurrents[led] = maxCurrent;

                if (saveAsDat && !updateLampsAndCurrents)
                {
                    // write data but do not change overall result
                    currentsAsString = "";
                    lampsAsString = "Halogen";
                    for (int i = 1; i <= 4; i++)
                    {
                        lampsAsString += String.Format("+LED{0}", i);
                        if (!string.IsNullOrEmpty(currentsAsString))
                        {
                            currentsAsString += "/";
                        }
                        currentsAsString += String.Format("{0}", newCurrents[i]);
                    }
                    lamp.SetLedCurrent(deviceId, newCurrents[led]);
                    var valuesXXXX = MeasureModule(dcb, indexModule);
                    var fileXXXX = WriteAspectFileToTempPath(waves, valuesXXXX[0], average, integTimeMs, deviceSerial, moduleSerial, lampsAsString + String.Format(" (LED{0} Max)", deviceId), String.Format("{0} ({1} mA), {2}", lampsAsString, currentsAsString, resultMax), "", CalrefenDateTime.Now, isOfr104);
                    resultFiles.Add(fileXXXX);
                }
                // -----------------------------------------------------------------------------------

                newCurrents[led] = System.Math.Min(maxCurrent, minCurrent);
            }

            // Applies the chosen current and lets it settle before the final measurement.
            lamp.SetLedCurrent(deviceId, newCurrents[led]);

            System.Threading.Thread.Sleep(waitInMsAfterLampSwitch);

            values = MeasureModule(dcb, indexModule);

            // On the first pass the caller's strings grow by one LED per call. Later passes
            // rebuild them from all four slots, and slots not yet handled in this pass still hold
            // the previous pass's currents.
            if (updateLampsAndCurrents)
            {
                lampsAsString += String.Format("+LED{0}", deviceId);
                if (!string.IsNullOrEmpty(currentsAsString))
                {
                    currentsAsString += "/";
                }
                currentsAsString += String.Format("{0}", newCurrents[led]);
            }
            else
            {
                currentsAsString = "";
                lampsAsString = "Halogen";
                for (int i = 1; i <= 4; i++)
                {
                    lampsAsString += String.Format("+LED{0}", i);
                    if (!string.IsNullOrEmpty(currentsAsString))
                    {
                        currentsAsString += "/";
                    }
                    currentsAsString += String.Format("{0}", newCurrents[i]);
                }
            }

            // The measurement above is used only here; without saveAsDat it only allows settling.
            if (saveAsDat)
            {
                var file = WriteAspectFileToTempPath(waves, values[0], average, integTimeMs, deviceSerial, moduleSerial, lampsAsString + String.Format(" (LED{0})", deviceId), lampsAsString + " (" + currentsAsString + " mA)", "", CalrefenDateTime.Now, isOfr104);
                resultFiles.Add(file);
            }
        }

        /// <summary>
        /// Writes a spectrum into the temp directory. The name combines the serial, the OFR type,
        /// the given part and a timestamp down to milliseconds, so files written within the same
        /// second differ. The text is encoded as UTF-8, and the path WriteAspectFile returns is
        /// passed on.
        /// </summary>
        private static string WriteAspectFileToTempPath(double[] xValues, double[] yValues, uint average, double integTimeMs, string deviceSerial, string moduleSerial, string partOfName, string title, string extendedNote, DateTime date, bool isOfr104)
        {
            return WriteAspectFile(System.IO.Path.Combine(System.IO.Path.GetTempPath(), String.Format("SN{0}(OFR{1})_{2}_{3:yyyyMMdd-HHmmss-fff}.dat", deviceSerial, isOfr104 ? "104" : "155", partOfName, date)), xValues, yValues, average, integTimeMs, deviceSerial, moduleSerial, title, extendedNote, date, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Appends a text file with the message to the caller's file list, which changes that list,
        /// and zips every listed file. The zip is saved in the device data directory and its path
        /// is returned. If no zip is produced, an empty string is returned. Zip names have second
        /// resolution.
        /// </summary>
        protected static string SaveResult(string deviceSerial, string msg, string partOfName, DateTime date, List<string> resultFiles, bool isOfr104, out NamedByteData zippedResult)
        {
            var resultFile = WriteResultAsTextFile(deviceSerial, msg, partOfName, date, isOfr104);
            resultFiles.Add(resultFile);

            var zipFile = String.Format("SN{0}(OFR{1})_{2}_{3:yyyyMMdd-HHmmss}.zip", deviceSerial, isOfr104 ? "104" : "155", partOfName, date);
            zippedResult = ZipUtility.GetZipFileAsNamedByteData(zipFile, resultFiles);
            if (zippedResult != null)
            {
                var filePath = System.IO.Path.Combine(FileSystemUtility.GetDeviceDataDir(deviceSerial), zipFile);
                zippedResult.Save(filePath);
                return filePath;
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes the date followed by the result text into a temp file. Any exception returns an
        /// empty string, which SaveResult still adds to the file list.
        /// </summary>
        private static string WriteResultAsTextFile(string deviceSerial, string result, string partOfName, DateTime date, bool isOfr104)
        {
            try
            {
                var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), String.Format("SN{0}(OFR{1})_{2}_{3:yyyyMMdd-HHmmss}.txt", deviceSerial, isOfr104 ? "104" : "155", partOfName, date));
                result = date.ToString() + Environment.NewLine + result;
                CalrefenFile.WriteAllText(file, result);
                return file;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Slot 0 switches all four LEDs, and slots 1 to 4 switch only that slot. Any other value
        /// switches nothing. Slots are mapped to device IDs through ledInfos.
        /// </summary>
        private void SwitchLedOnOff(CenSpectrometerContinuousLampA10 lampLed, CenSpectrometerContinuousLampA10.LedInfo[] ledInfos, int led, bool switchOn)
        {
            for (uint ledflg = 1; ledflg <= 4; ledflg++)
            {
                if ((led == ledflg) || (led == 0))
                {
                    uint deviceId = ledInfos[ledflg].DeviceId;
                    lampLed.SwitchLed(deviceId, switchOn);
                }
            }
        }

        /// <summary>
        /// Builds a six-entry array. Slot 0 is a neighbour entry at wavelength 0, slots 1 to 4 are
        /// read from the LED descriptors, and slot 5 is a neighbour entry whose Wave is the passed
        /// value (750 from LedAdjustment). Only the first descriptor read passes true. Each default
        /// current is clamped into its range, so min 100, max 500 and default 600 give 500.
        /// </summary>
        private CenSpectrometerContinuousLampA10.LedInfo[] GetInfoAndSwitchLedsOff(CenSpectrometerContinuousLampA10 lampLed, ushort maxWave, out ushort[] oldCurrents)
        {
            CenSpectrometerContinuousLampA10.LedInfo[] ledInfos = new CenSpectrometerContinuousLampA10.LedInfo[6] {new CenSpectrometerContinuousLampA10.LedInfo() {Wave = 0, WaveActual = 0 },
                                                 new CenSpectrometerContinuousLampA10.LedInfo(),
                                                 new CenSpectrometerContinuousLampA10.LedInfo(),
                                                 new CenSpectrometerContinuousLampA10.LedInfo(),
                                                 new CenSpectrometerContinuousLampA10.LedInfo(),
                                                 new CenSpectrometerContinuousLampA10.LedInfo() { Wave = maxWave, WaveActual = maxWave } };
            for (uint led = 1; led <= 4; led++)
            {
                ledInfos[led] = lampLed.GetLedInfoFromDescriptorsOfr104155(led, led == 1 ? true : false );
                ledInfos[led].CurrentDefault = System.Math.Min(ledInfos[led].CurrentMax, System.Math.Max(ledInfos[led].CurrentMin, ledInfos[led].CurrentDefault));
            }

            // Sorts by nominal wavelength so slots 1 to 4 rise. Array.Sort is not stable, so
            // entries with equal Wave may change places, including a neighbour entry.
            Array.Sort(ledInfos, (a, b) => a.Wave.CompareTo(b.Wave));

            // Indexed by sorted slot; slot 0 is unused.
            oldCurrents = new ushort[5];
            for (uint led = 1; led <= 4; led++)
            {
                uint deviceId = ledInfos[led].DeviceId;
                oldCurrents[led] = ledInfos[led].CurrentDefault;
                // Switches each LED off on its own so that the halogen can later be measured
                // alone.
                SwitchLedOnOff(lampLed, ledInfos, (int)led, false);
            }

            return ledInfos;
        }
    }
    #endregion

}
