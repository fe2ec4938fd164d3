/*
 * Runs a spectrometer check that measures once per spectral profile through a direct API client.
 * It records a pass flag and the ratio of manure to forage integration time in the quality data.
 * ExecuteOperations keeps the flag and the two integration times in fields. SaveResult hands them
 * to FillResults, which writes them into the results that InitProtocolTestData created under
 * matching identifiers. OnResetData clears the fields between runs, and any exception ends the
 * task with AbortAndSummaryPage.
 */
using System;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;
using RalsaRo.Interface.Remote_v1;

namespace Tool.TestCenter.Workflow.FunctionalTests;

[TaskName("HL-08.08")]
internal class TcTest_HL3000_08_08_Measurement : TcTaskRegistrar
{
    #region Constants

    private const string OkResult = "OK";
    private const string FailedResult = "Failed";

    #endregion

    /// <summary>
    /// Null until a run reaches the API; set true before the profile loop and false once any
    /// profile's result fails validation, with the remaining profiles still measured.
    /// </summary>
    private bool? _result;
    /// <summary>
    /// Integration times in ms from the Forage and Manure profiles; each stays null if its profile
    /// fails, and FillResults then skips the factor.
    /// </summary>
    private double? _forageIntegrationTime;
    private double? _manureIntegrationTime;

    #region Public methods

    public override TcTaskResult ExecuteOperations()
    {
        #region Invariant

        if (DataContext.SpectrometerDevice == null)
        {
            if (!UpdateDataContextWithSpectrometerDevice(false))
                return TcTaskResult.AbortAndSummaryPage;
        }

        #region Resetting the Device if already initialized

        // Test if spectrometer-device already initialized
        var spectrometerDevice = DataContext.SpectrometerDevice;
        // An already initialized device is de-initialized before its address is used to open the
        // separate API client below.
        if (IsInitializedWithProfile(spectrometerDevice, null))
            ((IInitializable)spectrometerDevice).DeInit();

        #endregion

        #endregion

        try
        {
            var connectionString = ((IConnection)spectrometerDevice).DeviceAddress;
            using var client = new RalsaRoAPIClient(connectionString);
            IRalsaRoAPI api = client;
            
            // First throws when no calibration is returned, which the catch turns into
            // AbortAndSummaryPage; every profile is calculated against this one calibration.
            CalibrationDescription defaultCalibration = api.GetCalibrations().First();
            _result = true;

            #region Iterating to check the device profile for each calibration

            foreach (SpectralProfile profile in Enum.GetValues(typeof(SpectralProfile)))
            {
                UILink.ShowStatusMessage("ResetInternalSoftware", true, [profile.ToString()]);
                api.ResetReference(profile);

                #region Extract the device profile

                UILink.ShowStatusMessage("MeasuringProfile", true, [profile.ToString()]);
                // Each request runs for 5 seconds with the default calibration's UniqueID as its
                // only calibration.
                var result = api.Calculate(new CalculationRequest(TimeSpan.FromSeconds(5), profile, RalsaRoUseCase.TestCenter, false, [defaultCalibration.UniqueID]));

                // Valid only with exactly one calculated value and exactly three measured values;
                // anything else, null collections included, marks the whole check failed.
                if (result == null ||
                    result.CalculatedValues == null ||
                    result.CalculatedValues.Count != 1 ||
                    result.MeasuredValues == null ||
                    result.MeasuredValues.Count != 3)
                {
                    //SensorProfile wurde nicht ermittelt!
                    _result = false;
                    UILink.ShowUserMessage(
                        "FlawedDeviceProfile",
                        "RepeatCalibrationInfo",
                        UserMessageType.Ok,
                        null,
                        0,
                        [profile.ToString()]);
                    LogError($"Measurement (Profile {profile}) ==> FAILED");
                }
                else
                {
                    LogInfo($"Measurement (Profile {profile}) = Integration time {result.IntegrationTime}ms, Average (HW) {result.HardwareAverage}, Average (SW) {result.SoftwareAverage} [{result.Timestamp}]");
                    // Only the Forage and Manure integration times are kept; other profiles are
                    // just logged.
                    if (profile == SpectralProfile.Forage)
                        _forageIntegrationTime = result.IntegrationTime;
                    if (profile == SpectralProfile.Manure)
                        _manureIntegrationTime = result.IntegrationTime;

                }

                #endregion
            }

            #endregion

            #region Calculate manure measurement offset factor

            if (_forageIntegrationTime.HasValue)
                LogInfo($"Forage integration time: {_forageIntegrationTime:F2} ms)");
            
            if (_manureIntegrationTime.HasValue)
                LogInfo($"Manure integration time: {_manureIntegrationTime:F2} ms)");

            #endregion

            // Reached even when _result is false; pass or fail is decided by the quality data
            // status in SaveResult.
            return SaveResult();
        }
        catch (Exception ex)
        {
            LogError(ex);
            UILink.ShowUserMessage(ex.Message, string.Empty);
        }
        return TcTaskResult.AbortAndSummaryPage;
    }

    #endregion

    #region Protected virtual methods

    private const string TestDescription = "Measurement test";

    public override ITestData TryGetProtocolInitialTestData(Tests.ProtocolCheck.TestBlockInfo testBlock)
    {
        InitializeParameters(testBlock.SpecName);
        return InitProtocolTestData(TestDescription);
    }

    #endregion
    
    #region Public methods

    /// <summary>
    /// Clears the run's fields after the base reset so a new run never reports values from an
    /// earlier one.
    /// </summary>
    public override void OnResetData()
    {
        base.OnResetData();
        _result = null;
        _forageIntegrationTime = null;
        _manureIntegrationTime = null;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// The two result identifiers must match the lookups in FillResults: the profile check passes
    /// when its value equals OK, the manure factor at 3.000 or more.
    /// </summary>
    private ITestData InitProtocolTestData(string key)
    {
        var testData = new TestData
        {
           
            Name = key,
            Identifier = DatabaseIdentifier
        };
        var resDevicSerialNumber = new StringTestResult
        {
            Identifier = DatabaseIdentifier,
            Name = "Device profile check",
            ComparisonOperator = ComparisonOperator.Equal,
            DecimalPlaces = null,
            Nominal = OkResult,
            Parameter = null,
            Value = null,
            Unit = null,
        };
        testData.TestResultsList.Add(resDevicSerialNumber);

        var resManureOffset = new DoubleTestResult
        {
            Identifier = $"{DatabaseIdentifier}_ManureFactor",
            Name = "Manure integration time factor",
            ComparisonOperator = ComparisonOperator.GreaterEqual,
            DecimalPlaces = 3,
            Nominal = 3,
            Parameter = null,
            Value = null,
            Unit = null,
        };
        testData.TestResultsList.Add(resManureOffset);

        return testData;
    }

    /// <summary>
    /// Manure time divided by forage time gives the factor, e.g. 7.5 ms over 2.5 ms is 3.0, meeting
    /// the GreaterEqual 3 nominal; forage time of zero or less writes 0. Results whose fields are
    /// null are left untouched.
    /// </summary>
    private bool FillResults(TcQualityDataStore qds, ITestData testData)
    {
        // Serial number
        if (_result.HasValue)
        {
            if (qds.GetTestResultByIdentifier(DatabaseIdentifier, testData) is StringTestResult result)
                result.Value = _result.Value ? OkResult : FailedResult;
        }
        
        // Manure offset factor
        if (_manureIntegrationTime.HasValue && _forageIntegrationTime.HasValue)
        {
            if (qds.GetTestResultByIdentifier($"{DatabaseIdentifier}_ManureFactor", testData) is DoubleTestResult result)
                result.Value = _forageIntegrationTime.Value > 0 ? _manureIntegrationTime / _forageIntegrationTime : 0;
        }

        // Returns true when the test data is in Failed status after filling, which the
        // caller treats as a failed step.
        return (testData.Status == TestStatus.Failed);
    }

    /// <summary>
    /// Saves even when the status is Failed, showing the results page first; only a non-failed save
    /// returns Continue, and a missing store or test data aborts.
    /// </summary>
    private TcTaskResult SaveResult()
    {
        var qds = TcQualityDataStore;
        var testData = qds?.GetTestDataByIdentifier((DatabaseIdentifier));
        if (qds != null && testData != null)
        {
            UILink.ShowStatusMessage("ActionSaving", true);
            var pressureErr = FillResults(qds, testData);
            if (pressureErr)
            {
                UILink.ShowTestSpecTestData(testData, "Ergebnisse");
                UILink.ShowStatusMessage("");
            }

            SaveQualityDataStore(qds);
            if (!pressureErr)
                return TcTaskResult.Continue;
        }

        return TcTaskResult.AbortAndSummaryPage;
    }

    #endregion
}
