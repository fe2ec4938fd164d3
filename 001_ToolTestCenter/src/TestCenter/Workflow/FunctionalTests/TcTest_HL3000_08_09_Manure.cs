/*
 * Configures the manure spectrometer profile and records whether it worked. The task stops early
 * if the workflow already holds a failed result. Otherwise it makes sure the default profile has a
 * valid external reference, then switches to the manure profile and copies the default profile's
 * compensations into it. It derives a sample integration time from the default profile's
 * references with GetWeightingFactor, forces that time as a manual setting, and measures an
 * internal dark reference. The dark reference is accepted only if it is fresh and was taken with
 * that time. The bool verdict in _result is written by SaveResult into the StringTestResult that
 * TryGetProtocolInitialTestData registers, and the finally block restores the device's original
 * profile and initialization state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALREFEN;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames.ContinuousLampData;
using CALREFEN.Math.Compensation;
using CALREFEN.Referencing;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;

namespace TestCenter.Workflow.FunctionalTests
{
    [TaskName("HL-08.09")]
    class TcTest_HL3000_08_09_Manure : TcTaskRegistrar
    {
        /// <summary>
        /// Tri-state verdict: null means no verdict was reached (skip, or no external reference),
        /// and FillResults then leaves the protocol value unset; true and false become "OK" and
        /// "Failed".
        /// </summary>
        private bool? _result = null;
        private const string _okResult = "OK";
        private const string _failedResult = "Failed";

        public TcTest_HL3000_08_09_Manure()
        {
        }

        /// <summary>
        /// Returns Continue when skipped or after saving, and AbortAndSummaryPage when there is no
        /// device, when any step throws, or when SaveResult finds no quality store or test data.
        /// </summary>
        public override TcTaskResult ExecuteOperations()
        {
            var workflow = TcCenterTaskBase.GetWorkflowController();
            // Any earlier failed result in the workflow's quality store makes this task skip the
            // profile work and let the workflow go on.
            if (TcCenterTaskBase.HasFailedResult(workflow.TcQualityDataStore))
            {
                LogWarn("Manure profile configuration skipped due to one or more incorrect results.");
                return TcTaskResult.Continue;
            }

            var spectrometerDevice = GetDevice<RalsaRo3000Rev11Device>();
            if (spectrometerDevice == null) return TcTaskResult.AbortAndSummaryPage;

            // Captured before any profile switch so the finally block can return the device to the
            // same initialization state and profile.
            var wasInitialized = IsInitializedWithProfile(spectrometerDevice);

            var activeProfileName = spectrometerDevice.ActiveProfile;

            var defaultProfileName = CoronaExtremeProfiledDeviceBase.DefaultProfileName;
            var manureProfileName = CoronaExtremeProfiledDeviceBase.ManureProfileName;

            try
            {
                UILink.ShowStatusMessage("ModifyProfile{0}", true, manureProfileName);

                // Every exception thrown from here on goes to the catch, which shows the message
                // and aborts; the finally block still restores the device.
                if (!(spectrometerDevice is ProfiledDevice profiledDevice))
                    throw new Exception("No profiled device found in configuration.");

                var profiles = profiledDevice.SpectralDevices;

                // Profiles are matched by DisplayName; if several share a name, the first one is
                // used.
                var instrumentProfile = profiles.FirstOrDefault(x => x.DisplayName == defaultProfileName);
                if (instrumentProfile == null)
                    throw new Exception($"Profile \"{defaultProfileName}\" not found.");
                // Only the first measurement unit of each profile is used, and it must be a
                // SpectralMeasurementUnitBase.
                if (!(instrumentProfile.MeasurementUnits.FirstOrDefault() is SpectralMeasurementUnitBase instrumentUnit))
                    throw new Exception($"Unit for profile \"{defaultProfileName}\" not usable.");

                var manureProfile = profiles.FirstOrDefault(x => x.DisplayName == manureProfileName);
                if (manureProfile == null)
                    throw new Exception($"Profile \"{manureProfileName}\" not found.");
                if (!(manureProfile.MeasurementUnits.FirstOrDefault() is SpectralMeasurementUnitBase manureUnit))
                    throw new Exception($"Unit for profile \"{manureProfileName}\" not usable.");

                // The serial appears only in the error log messages below.
                var deviceSerial = SerialNumberModel.GetValueMinLength6(instrumentUnit.DeviceSerial);

                //* PART 1: Copy compensations from standard profile to manure profile *//

                // Make sure the default profile is active and initialized
                if (profiledDevice.ActiveProfile != defaultProfileName || !TcHardwareDeviceManager.IsInitialized(profiledDevice))
                {
                    UILink.ShowStatusMessage("InitProfile{0}", true, defaultProfileName);
                    // A device that is already initialized with another profile is deinitialized
                    // first, so InitHardware always starts from an uninitialized device.
                    if (TcHardwareDeviceManager.IsInitialized(profiledDevice))
                        TcHardwareDeviceManager.DeInitDevice(profiledDevice, true);
                    TcHardwareDeviceManager.InitHardware(profiledDevice, UILink, profileName: defaultProfileName);
                }

                // Check if we have a valid external reference measurement
                var resultDir = workflow.GetHwDeviceDependentResultDir();
                // The result directory and active device profile are passed to both
                // EnsureReference calls.
                string deviceProfile = workflow.DataContext.ActiveDeviceProfile;

                // > Note: At this point, we do not care about the reference target setting for the
                //         instrument profile, because we only need a valid reference for insheet.
                bool referenceAvailable = TcHardwareDeviceManager.EnsureReference(instrumentUnit, UILink,
                    ReferenceMeasurementType.External, false, resultDir, deviceProfile, out _,
                    DataContext.GetCurrentTestBlock(), null, true, out _);

                // Without an external reference, _result is left as it was and SaveResult still
                // runs, so the protocol value is not overwritten.
                if (referenceAvailable)
                {
                    //* PART 2: Obtain/calculate manure mode integration time *//

                    // Copy compensations from instrument profile
                    UILink.ShowStatusMessage("InitProfile{0}", true, manureProfileName);
                    // The device is cycled into the manure profile before the compensations are
                    // copied into that profile object.
                    TcHardwareDeviceManager.DeInitDevice(profiledDevice, true);
                    TcHardwareDeviceManager.InitHardware(profiledDevice, UILink, profileName: manureProfileName);

                    manureProfile.CopyCompensations(instrumentProfile, false);

                    // After the copy, the device is cycled again with the manure profile, this
                    // time passing false to DeInitDevice, so the profile is loaded again after its
                    // compensations changed.
                    TcHardwareDeviceManager.DeInitDevice(profiledDevice, false);
                    TcHardwareDeviceManager.InitHardware(profiledDevice, UILink, profileName: manureProfileName);

                    // Check if we have a valid internal reference measurement
                    var sampleSourceIndex = manureUnit.SpectrumSources.IndexOf(manureUnit.GetSpectrumSource(
                        SpectralMeasurementChannelType.Reflection,
                        SpectralRange.VIS_NIR, false));

                    // Stays 0.0 if the unit parameter is not a SpectralUnitParameter; the
                    // dark-reference checks below then compare against 0.
                    var adaptedIntegrationTime = 0.0;

                    // Defaults to true so the restore block after the dark measurement is skipped
                    // when no parameter was changed here.
                    var useManualIntegrationTime = true;
                    if (manureUnit.GetUnitParameter() is SpectralUnitParameter spectralUnitParameter)
                    {
                        // Calculate sample integration time to achieve a max sample signal of 60,000 at 1400 nm
                        // This calculation is based on WLS lamp assumption.
                        var weightingFactor = GetWeightingFactor(manureUnit, sampleSourceIndex);
                        // The sample module's current time is scaled by the factor, e.g. 10 ms ×
                        // 1.97 = 19.7 ms. The result is then fitted to a 0.1 ms step width so the
                        // checks below compare against a time the device can use.
                        adaptedIntegrationTime = spectralUnitParameter.SampleMeasurementModuleIntegrationTimesMs[sampleSourceIndex] * weightingFactor;
                        adaptedIntegrationTime = IntegrationTime.EnsureStepWidth(adaptedIntegrationTime, 0.1);

                        // Set integration time for sample mode and set profile. This also enables manual
                        // integration time.
                        spectralUnitParameter.OperationBehaviour = SpectralOperationBehavior.NoReferenceCheck;
                        // > Workaround to avoid side effect that measure internal reference does not perform corrected integration time calculation
                        spectralUnitParameter.SampleMeasurementModuleIntegrationTimesMs[sampleSourceIndex] = adaptedIntegrationTime;
                        // Remembers the previous manual flag before forcing it to true, so it can
                        // be put back after the dark measurement.
                        useManualIntegrationTime = spectralUnitParameter.SampleMeasurementUseManualIntegrationTime;
                        spectralUnitParameter.SampleMeasurementUseManualIntegrationTime = true;
                        // Changes to the parameter object only reach the unit once it is written
                        // back here.
                        manureUnit.SetUnitParameter(spectralUnitParameter);
                    }

                    // Measure internal dark reference and check result.
                    var measuredTime = DateTime.Now;

                    // measuredTime is taken just before this call; a dark reference stamped
                    // earlier than that is rejected further down as stale.
                    referenceAvailable = TcHardwareDeviceManager.EnsureReference(
                        manureUnit, UILink,
                        ReferenceMeasurementType.InternalDark,
                        true, resultDir, deviceProfile, out var darkReferenceResult, DataContext.GetCurrentTestBlock(),
                        null, true, out _);

                    // > Consistency: After 'NoReferenceCheck', restore previous setting
                    if (!useManualIntegrationTime &&
                        manureUnit.GetUnitParameter() is SpectralUnitParameter spectralUnitParameter2)
                    {
                        // Switches manual integration time back off only if it was off before this
                        // task forced it on.
                        spectralUnitParameter2.SampleMeasurementUseManualIntegrationTime = false;
                        manureUnit.SetUnitParameter(spectralUnitParameter2);
                    }

                    if (referenceAvailable)
                    {
                        // Assumes the parameter is a SpectralUnitParameter here; the as-cast gives
                        // null otherwise.
                        var unitParameter = manureUnit.GetUnitParameter() as SpectralUnitParameter;
                        // Integration times are formatted with the invariant culture, so the log
                        // shows the same decimal separator on every machine.
                        LogInfo("Reference  " + string.Join("/", unitParameter.ReferenceMeasurementModuleIntegrationTimesMs.Select(x => x.ToString(CultureInfo.InvariantCulture))) + " avg: " + string.Join("/", unitParameter.ReferenceMeasurementAverages.Select(x => x.ToString())));
                        LogInfo("Sample " + string.Join("/", unitParameter.SampleMeasurementModuleIntegrationTimesMs.Select(x => x.ToString(CultureInfo.InvariantCulture))) + " avg: " + string.Join("/", unitParameter.SampleMeasurementAverages.Select(x => x.ToString())));

                        // Check whether sample channel integration time has been measured correctly
                        var integTimeMs =
                            ((List<Spectrum>)darkReferenceResult.RawData[sampleSourceIndex])[0].ExtendedInfo
                            .ListMetaInfoModule.FirstOrDefault()?.IntegTimeMs ?? 0.0;

                        // First check: the first spectrum in the dark result's raw data for the
                        // sample source must report the adapted time within 0.001 ms. If the
                        // module meta info is missing, 0.0 is used, which fails unless the adapted
                        // time is also 0.
                        referenceAvailable &= Math.Abs(integTimeMs - adaptedIntegrationTime) < 0.001;
                        if (referenceAvailable == false)
                        {
                            LogError($"Sample channel of dark measurement was measured with {integTimeMs:F2} ms instead of {adaptedIntegrationTime:F2} ms.");
                        }
                        else
                        {
                            // Reset to false so that only the final else branch, after all three
                            // checks pass, makes the verdict true.
                            referenceAvailable = false;

                            // Check whether selected sample channel integration time is used
                            var reference = (Spectrum)manureUnit.GetReference(manureUnit.SpectrumSources[sampleSourceIndex], ReferenceBufferIndex.ReferenceDark);
                            // The reference stored in the unit is checked in order: it must exist,
                            // must not be older than measuredTime (its timestamp is converted to
                            // local time to match DateTime.Now), and its first module must show
                            // the adapted time within 0.001 ms.
                            if (reference == null)
                            {
                                LogError("Dark reference of sample channel for profile " + manureProfileName + " not available");
                            }
                            else if (reference.TimeStamp.ToLocalTime() < measuredTime)
                            {
                                LogError("Last measured dark reference of sample channel for profile " + manureProfileName + " will not be used");
                            }
                            else if (Math.Abs(reference.ExtendedInfo.ListMetaInfoModule[0].IntegTimeMs - adaptedIntegrationTime) >= 0.001)
                            {
                                LogError($"Current dark measurement was measured with {reference.ExtendedInfo.ListMetaInfoModule[0].IntegTimeMs:F2} ms instead of {adaptedIntegrationTime:F2} ms.");
                            }
                            else
                            {
                                referenceAvailable = true;
                            }
                        }
                    }
                    else
                    {
                        LogError($"Internal reference not available for SN{deviceSerial} (Profile {manureProfileName})");
                    }

                    // Only this path sets the verdict, combining the internal dark measurement
                    // with every check above.
                    _result = referenceAvailable;
                }
                else
                {
                    LogError($"External reference not available for SN{deviceSerial} (Profile {defaultProfileName})");
                }

                // SaveResult decides the task outcome: Continue if the quality data could be
                // saved, otherwise AbortAndSummaryPage.
                return SaveResult();
            }
            catch (Exception e)
            {
                LogError(e);
                // The exception text is shown to the operator in an OK-only message box before the
                // task aborts.
                UILink.ShowUserMessage(e.Message, string.Empty, UserMessageType.Ok);

                return TcTaskResult.AbortAndSummaryPage;
            }
            finally
            {
                // First restore the profile name: if it changed, the device is deinitialized and
                // the old name set without initializing. The two checks below then bring the
                // initialization state back to what it was at the start.
                if (activeProfileName != spectrometerDevice.ActiveProfile)
                {
                    TcHardwareDeviceManager.DeInitDevice(spectrometerDevice, true);
                    spectrometerDevice.ActiveProfile = activeProfileName;
                }

                if (wasInitialized && !TcHardwareDeviceManager.IsInitialized(spectrometerDevice))
                {
                    TcHardwareDeviceManager.InitHardware(spectrometerDevice, UILink);
                }

                if (!wasInitialized && TcHardwareDeviceManager.IsInitialized(spectrometerDevice))
                {
                    TcHardwareDeviceManager.DeInitDevice(spectrometerDevice, true);
                }
            }
        }

        /// <summary>
        /// Registers the protocol entry this task fills: one string result with nominal "OK" and no
        /// value until FillResults writes one.
        /// </summary>
        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            InitializeParameters(testBlock.SpecName);

            var testData = new TestData
            {
                Name = "Manure",
                Identifier = DatabaseIdentifier
            };

            var result = new StringTestResult
            {
                Identifier = DatabaseIdentifier,
                Name = "Manure profile created",
                ComparisonOperator = ComparisonOperator.Undefined,
                DecimalPlaces = null,
                Nominal = _okResult,
                Parameter = null,
                Value = null,
                Unit = null
            };

            testData.TestResultsList.Add(result);

            return testData;
        }

        public override void OnResetData()
        {
            base.OnResetData();
            _result = null;
        }

        /// <summary>
        /// Computes the factor that scales the sample integration time so the sample signal reaches
        /// 60000 counts. All values are read at the index of the external white reference's
        /// maximum. Example with no certificate: the certificate value is 100, so the coefficient
        /// is 25/100 = 0.25. With white 41000, White14 21000 and dark 1000, the denominator is 0.25
        /// × 20000 + 20000 = 25000, and the factor is 59000 / 25000 = 2.36.
        /// </summary>
        private static double GetWeightingFactor(SpectralMeasurementUnitBase smub, int indexSS)
        {
            var src = smub.SpectrumSources[indexSS];
            var whiteRef = (Spectrum)smub.GetReference(src, ReferenceBufferIndex.ReferenceExternal);
            // The index used for every value below is element 1 of what GetMaxIndex returns for
            // the external white reference.
            int indexMax = ((SpectralArgument)whiteRef).GetMaxIndex()[1];

            var refWhite14 = (Spectrum)smub.GetReference(src, ReferenceBufferIndex.ReferenceWhite14);
            var dark = (Spectrum)smub.GetReference(src, ReferenceBufferIndex.ReferenceDark);
            var certificateFile = smub.ReadCertificateFile(smub.MaximumCertificateData);

            var refWhite14ValueAtMax = 100.0; // [%R]
            if (certificateFile != null)
            {
                // Certificate data whose maximum is below 1.5 is taken as a fraction and scaled to
                // percent, e.g. 0.98 becomes 98.
                if (certificateFile.Max < 1.5)
                {
                    certificateFile = certificateFile * 100.0;
                }
                // The certificate spectrum is interpolated cubically onto the white reference's
                // wavelengths so that indexMax points to the same wavelength in both.
                refWhite14ValueAtMax = AdaptSpectrumToTargetLambdas.CalculateCubic(certificateFile, certificateFile.WavelengthArray, whiteRef.WavelengthArray, true)[indexMax];
            }

            var refWhiteValueAtMax = whiteRef[indexMax];
            var refWhite14SignalAtMax = refWhite14[indexMax];
            // The dark value is taken at the last point of the dark spectrum's first data row, not
            // at indexMax.
            var darkValueAtMin = dark[dark.Data[0].Length - 1];

            // Calculate sample integration time to achieve a max sample signal of 60,000 at 1400 nm
            const double sampleSignalMax = 60000.0; // [cnts]

            double calculatedWeightingFactor =
                (sampleSignalMax - darkValueAtMin) /
                ((25.0 / refWhite14ValueAtMax) * (refWhiteValueAtMax - refWhite14SignalAtMax) + (refWhite14SignalAtMax - darkValueAtMin));

            return calculatedWeightingFactor;
        }

        /// <summary>
        /// Returns Continue whenever the store and this task's test data exist, whatever the
        /// verdict; the verdict itself is only recorded in the protocol.
        /// </summary>
        private TcTaskResult SaveResult()
        {
            var qds = TcQualityDataStore;
            var testData = qds?.GetTestDataByIdentifier(DatabaseIdentifier);

            if (qds != null && testData != null)
            {
                UILink.ShowStatusMessage("ActionSaving", true);

                var result = FillResults(qds, testData);

                SaveQualityDataStore(qds);

                // Test data is shown in the UI only when its status is decided as Passed or
                // Failed.
                if (result)
                {
                    UILink.ShowTestSpecTestData(testData);
                }

                return TcTaskResult.Continue;
            }

            return TcTaskResult.AbortAndSummaryPage;
        }

        /// <summary>
        /// Writes "OK" or "Failed" only when a verdict exists. The return value reports whether the
        /// test data's status is decided, not whether the profile was created.
        /// </summary>
        private bool FillResults(TcQualityDataStore qds, ITestData testData)
        {
            if (_result.HasValue)
            {
                if (qds.GetTestResultByIdentifier(DatabaseIdentifier, testData) is StringTestResult result)
                {
                    result.Value = _result.Value ? _okResult : _failedResult;
                }
            }
            return testData.Status == TestStatus.Passed || testData.Status == TestStatus.Failed;
        }
    }
}
