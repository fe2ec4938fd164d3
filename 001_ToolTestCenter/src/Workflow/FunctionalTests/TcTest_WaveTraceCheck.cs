/*
 * Runs a spectrometer wavelength-drift check as a workflow task and writes the outcome into four
 * quality-data results. ExecuteOperations makes sure a device exists, initializes it only if
 * needed, runs the hardware drift check and reads the WaveTrace values into instance fields.
 * EvaluateAndLogResults judges those values against the original tolerance and the drift limits,
 * and it can only lower the status to false. SaveResult then calls FillResults, which finds the
 * results built by InitProtocolTestData by their identifiers and copies every non-null field into
 * them. OnResetData sets all those fields back to null.
 */
using System;
using System.Globalization;
using System.Linq;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Math.Compensation;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;
using UserControl = System.Windows.Controls.UserControl;

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    [TaskName("WaveTraceCheck")]
    internal class TcTest_WaveTraceCheck : TcTaskRegistrar
    {
        /// <summary>
        /// These are the two values of the status row. That row's nominal is OkResult under a
        /// string-equal comparison, so writing FailedResult is what makes it fail.
        /// </summary>
        private const string OkResult = "OK";
        private const string FailedResult = "Failed";

        #region TestSpec parameter

        /// <summary>
        /// Anzahl der Nachkommastellen.
        /// WaveTrace\decpl.FG.txt  (Trend-Nummer 0)
        /// </summary>
        [TestSpecParam(Name = "WaveTrace", Table = "decpl", DeveloperTestValue = "3")]
        public uint DecplWaveTrace { get; set; }

        /// <summary>
        /// Warnung bei WaveTrace drift
        /// WaveTrace\max.txt  (Trend-Nummer 1)
        /// </summary>
        [TestSpecParam(Name = "WaveTrace", Table = "max", DeveloperTestValue = "0.5")]
        public double MaxDriftWarn { get; set; }

        /// <summary>
        /// Real maximum allowed drift
        /// </summary>
        public double MaxDriftError =>
            _maxAllowedWavelengthShift ?? _checkWavelengthToleranceOrig ?? 2d;

        #endregion

        #region instance fields

        /// <summary>
        /// Null until CheckWaveTraceDrift runs. After that, EvaluateAndLogResults can only set it
        /// to false, and FillResults leaves the status row empty while it is null.
        /// </summary>
        private bool? _resultStatus;

        /// <summary>
        /// GetWaveTraceInfo fills these fields, and FillResults skips the row of any that stay
        /// null. _waveTraceDrift is the only one computed here, and only when the original value is
        /// in range and the second derivative is valid.
        /// </summary>
        private bool? _supportsWaveTrace;
        private double? _waveTraceNominal;
        private double? _waveTraceOrig;
        private double? _waveTraceCurrent;
        private double? _waveTraceDrift;
        private double? _maxAllowedWavelengthShift;
        private double? _maxAllowedWavelengthExtrapolation;
        private double? _checkWavelengthToleranceOrig;
        #endregion

        private const string TestDescription = "WaveTrace Check";
        /// <summary>
        /// Prefix of all four result identifiers. InitProtocolTestData and FillResults must build
        /// identical strings, or the lookup returns no result and that row stays unfilled.
        /// </summary>
        private const string _resultIdRoot = "WaveTrace";

        public TcTest_WaveTraceCheck()
        {
        }

        #region Implement abstract method

        public override TcTaskResult ExecuteOperations()
        {
            // With no device in the data context, one is set up with hardware init. If that fails,
            // the task goes to the summary page and nothing is saved.
            if (DataContext.SpectrometerDevice == null)
            {
                // no device instance, connect GUI
                if (!UpdateDataContextWithSpectrometerDevice(initHw: true))
                {
                    return TcTaskResult.AbortAndSummaryPage;
                }
            }
            ISpectrometerDevice spectrometerDevice = DataContext.SpectrometerDevice;

            // Read before the try so that the finally block knows whether this task did the
            // initialization and must undo it.
            var wasInitialized = IsInitializedWithProfile(spectrometerDevice);
            try
            {
                if (!wasInitialized)
                {
                    // Geraete-Initialisierung
                    UILink.ShowStatusMessage("ActionInit");
                    InitHardware(spectrometerDevice);
                }

                // Durchfuehrung des Drift-Checks
                UILink.ShowStatusMessage("CheckWavelengthDrift");

                // Results of this test are specific for particular spectrometer board
                // serial number -> create individual subfolder
                // But check is performed always with module located in this unit
                // so spectrometerDevice.DeviceSerial can be used as fallback option
                //
                // Note! deviceSerial is not used in Gui mode
                string deviceSerial = SerialNumberModel.GetValueMinLength6(
                    (spectrometerDevice?.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit).DeviceSerial);
                // Only developer-task runs pass the board serial to pick a per-board result
                // folder. Otherwise null is passed.
                string resultDir = GetHwDeviceDependentResultDir(UsedAsDeveloperTask ? deviceSerial : null);

                // The hardware drift check sets the first status. On failure it also gives two
                // message values, p1 and p2, which are shown to the user.
                _resultStatus = TcHardwareDeviceManager.CheckWaveTraceDrift(spectrometerDevice, resultDir, out var p1, out var p2);

                if (!_resultStatus.Value)
                {
                    UILink.ShowUserMessage(p1, p2);
                }

                // A false return from GetWaveTraceInfo is reported by the LogError in the else
                // branch below.
                const bool logError = false;
                if (TcHardwareDeviceManager.GetWaveTraceInfo(spectrometerDevice, logError, out _supportsWaveTrace,
                        out var detectWaveTrace, out _waveTraceNominal, out _waveTraceOrig,
                        out _waveTraceCurrent, out _maxAllowedWavelengthShift,
                        out _maxAllowedWavelengthExtrapolation, out _checkWavelengthToleranceOrig,
                        out var serialPgs, out var deriv2nd, out var average))
                {
                    // Null and false are both treated as unsupported. Only a warning is logged,
                    // the status from the drift check stands, and no drift is computed.
                    if (_supportsWaveTrace != true)
                    {
                        // compensation is not supported for this board PGS
                        LogWarn("WaveTrace not supported");
                    }
                    else
                    {
                        // evaluate and print warning/error messages:
                        EvaluateAndLogResults(deriv2nd, average, detectWaveTrace, serialPgs);
                    }
                }
                else
                {
                    LogError("Error getting WaveTrace info");
                }

                // Results are saved on every path that does not throw, even when WaveTrace is
                // unsupported or its info could not be read.
                return SaveResult();
            }
            catch (Exception ex)
            {
                // The exception is logged and shown to the user. If it was thrown before
                // SaveResult, nothing from this run is stored, and the task still continues.
                LogError(ex);
                UILink.ShowUserMessage(ex.Message, string.Empty);
                return TcTaskResult.Continue;
            }
            finally
            {
                // Only a device that this task initialized is de-initialized, so a device that was
                // already set up keeps its state.
                if (!wasInitialized && spectrometerDevice.IsInitialized)
                {
                    // restore original state
                    spectrometerDevice.DeInit();
                }
            }
        }

        /// <summary>
        /// The spec parameters are loaded first because InitProtocolTestData reads DecplWaveTrace
        /// for the decimal places of two results.
        /// </summary>
        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            InitializeParameters(testBlock.SpecName);
            return InitProtocolTestData(TestDescription);
        }

        public override void OnResetData()
        {
            base.OnResetData();

            // Every field has to be cleared because FillResults writes only non-null values. A
            // value left from an earlier run would otherwise appear in the new results.
            _resultStatus = null;

            _supportsWaveTrace = null;
            _waveTraceNominal = null;
            _waveTraceOrig = null;
            _waveTraceCurrent = null;
            _waveTraceDrift = null;
            _maxAllowedWavelengthShift = null;
            _maxAllowedWavelengthExtrapolation = null;
            _checkWavelengthToleranceOrig = null;
        }

        #endregion

        #region Private methods

        private ITestData InitProtocolTestData(string key)
        {
            // Builds the template in the order status, original, current, drift. Limits and values
            // stay null here until FillResults sets them after the check.
            var testData = new TestData { Name = key, Identifier = DatabaseIdentifier };

            ITestResult result = new StringTestResult
            {
                Identifier = _resultIdRoot + "_status",
                Name = "Status",
                // The parameter string will only be set at runtime
                ComparisonOperator = ComparisonOperator.StringEqualNominal,
                DecimalPlaces = null,
                Nominal = OkResult,
                Parameter = null,
                Value = null,
                Unit = null
            };
            testData.TestResultsList.Add(result);

            result = new DoubleTestResult
            {
                Identifier = _resultIdRoot + "_orig",
                Name = "Original wave trace",
                ComparisonOperator = ComparisonOperator.NominalError,
                DecimalPlaces = DecplWaveTrace,
                Parameter = null,
                Value = null,
                Unit = "nm",
                NominalErrorMax = null,
                NominalErrorMin = null,
                NominalWarningMax = null,
                NominalWarningMin = null
            };
            testData.TestResultsList.Add(result);

            // The current wave trace is stored as a preformatted string with no comparison, so it
            // does not take part in any pass or fail comparison. FillResults formats it with
            // DecplWaveTrace decimals.
            result = new StringTestResult
            {
                Identifier = _resultIdRoot + "_current",
                Name = "Current wave trace",
                ComparisonOperator = ComparisonOperator.None,
                Parameter = null,
                Value = null,
                Unit = "nm",
            };
            testData.TestResultsList.Add(result);

            result = new DoubleTestResult
            {
                Identifier = _resultIdRoot + "_drift",
                Name = "Drift",
                ComparisonOperator = ComparisonOperator.NominalError,
                DecimalPlaces = DecplWaveTrace,
                Parameter = null,
                Value = null,
                Unit = "nm",
                NominalErrorMax = null,
                NominalErrorMin = null,
                NominalWarningMax = null,
                NominalWarningMin = null
            };
            testData.TestResultsList.Add(result);

            return testData;
        }

        /// <summary>
        /// Only lowers _resultStatus to false or logs; it never sets it to true. A failed hardware
        /// drift check therefore stays failed.
        /// </summary>
        private void EvaluateAndLogResults(double? deriv2nd, uint? average, bool? detectWaveTrace, string serialPgs)
        {
            if (_waveTraceOrig != null)
            {
                // Drift is judged only when the stored original value is itself within tolerance.
                // Otherwise the else branch below logs it as out of range and fails the check.
                if (WaveTrace.IsOriginalCheckWavelengthOk(_waveTraceOrig, _checkWavelengthToleranceOrig))
                {
                    // ignore drift calculation if 2nd derivative is too small
                    if (!WaveTrace.IsCheckWavelengthValid(deriv2nd, average, out var minDeriv2ndValue))
                    {
                        var msg = "Current WaveTrace value {0:F3} not valid because of 2nd derivative ({1} < {2}).";
                        LogWarn(string.Format(CultureInfo.InvariantCulture, msg, _waveTraceCurrent, deriv2nd, minDeriv2ndValue));
                        _resultStatus = false;
                    }
                    else
                    {
                        // Drift is the current value minus the original, passed through
                        // CalculationSource.RoundValue with 1000. Example: original 500.000 nm and
                        // current 500.800 nm give 0.800. With MaxDriftWarn at 0.5 and
                        // MaxDriftError falling back to 2, that takes the warning branch and
                        // leaves the status unchanged. A drift of 2.300 would take the error
                        // branch and fail the status.
                        _waveTraceDrift = CalculationSource.RoundValue(_waveTraceCurrent.Value - _waveTraceOrig.Value, 1000d);
                        var driftAbs = Math.Abs(_waveTraceDrift.Value);
                        // Both comparisons are strict, so a drift exactly at a limit stays in the
                        // lower category. MaxDriftError falls back from the allowed shift to the
                        // original tolerance and then to 2.
                        if (driftAbs > MaxDriftError)
                        {
                            // error
                            const string errResult = "WaveTraceDriftPGS";
                            var userParams = new[]
                            {
                                $"{_waveTraceDrift:F3}",
                                $"{MaxDriftError:F3}"
                            };
                            UILink.ShowUserMessage(errResult, string.Empty, messageParams: userParams);
                            LogError(string.Format(CultureInfo.InvariantCulture, errResult, _waveTraceDrift, MaxDriftError));
                            _resultStatus = false;
                        }
                        else if (driftAbs > MaxDriftWarn)
                        {
                            // warning
                            const string warnResult = "WaveTraceDriftInProcess";
                            var userParams = new[]
                            {
                                $"{_waveTraceDrift:F3}",
                                $"{MaxDriftWarn:F3}"
                            };
                            UILink.ShowUserMessage(warnResult, string.Empty, messageParams: userParams);
                            LogWarn(string.Format(CultureInfo.InvariantCulture, warnResult, _waveTraceDrift, MaxDriftWarn));
                        }
                    }
                }
                else
                {

                    // includes the case no nominal exists
                    const string msg = "Original WaveTrace {0:F3} is outside range {1:F3} +- {2:F3}";

                    // Reached when the original lies outside nominal plus or minus tolerance,
                    // which includes the case where no nominal exists. The status fails.
                    LogError(string.Format(CultureInfo.InvariantCulture, msg,
                                          _waveTraceOrig, _waveTraceNominal, _checkWavelengthToleranceOrig));
                    _resultStatus = false;
                }
            }
            else
            {
                // Original WaveTrace not availabe
                if (detectWaveTrace == true)
                {
                    // With compensation switched on, a missing original value is an error and
                    // fails the status.
                    LogError("Original WaveTrace value not available, although WaveTrace compensation is activated.");
                    _resultStatus = false;
                }
                else
                {
                    // When the detect flag is null, the module serial decides the outcome. If
                    // compensation is recommended for that serial, a warning is logged and the
                    // status fails; otherwise only an info is logged.
                    if (detectWaveTrace == null)
                    {
                        // detectWaveTrace == null can happen also, if
                        // ini file does not exist or is missing parameter
                        if (WaveTrace.IsRecommendedForModuleSerial(serialPgs))
                        {
                            LogWarn("Original WaveTrace value not available, although WaveTrace compensation " +
                                    $"is recommended for module serial number {serialPgs}.");
                            _resultStatus = false;
                        }
                        else
                        {
                            LogInfo("Original WaveTrace value is not available and WaveTrace compensation " +
                                    $"not recommended for module serial number {serialPgs}.");
                        }
                    }
                    else
                    {
                        // With compensation explicitly off, a missing original value is expected
                        // and logged only as info.
                        LogInfo("Original WaveTrace value is not available and WaveTrace compensation deactivated.");
                    }
                }
            }
        }

        /// <summary>
        /// Fill results to testdata.
        /// Note: in developer mode testdata is not shown.
        /// </summary>
        /// <param name="qds">quality data store</param>
        /// <param name="testData">test data</param>
        /// <returns>result ok (resultStatus)</returns>
        private bool FillResults(TcQualityDataStore qds, ITestData testData)
        {
            StringTestResult sResult;
            // A row is filled only if its source field is non-null and the lookup returns the
            // expected result type. Otherwise the row keeps the null values from
            // InitProtocolTestData.
            if (_resultStatus != null)
            {
                sResult =
                    qds.GetTestResultByIdentifier(_resultIdRoot + "_status", testData) as StringTestResult;
                if (sResult != null)
                {
                    sResult.Value = _resultStatus.Value ? OkResult : FailedResult;
                }
            }

            DoubleTestResult dResult;
            if (_waveTraceOrig != null)
            {
                dResult =
                    qds.GetTestResultByIdentifier(_resultIdRoot + "_orig", testData) as DoubleTestResult;
                if (dResult != null)
                {
                    if (_waveTraceNominal != null)
                    {
                        // The warning and error limits form one band, nominal plus or minus
                        // tolerance, with 2 as the fallback tolerance. Example: nominal 500,
                        // tolerance 1 and three decimals give Parameter "[499.000 - 501.000]".
                        var tolerance = _checkWavelengthToleranceOrig ?? 2d;
                        dResult.NominalWarningMax = dResult.NominalErrorMax = _waveTraceNominal + tolerance;
                        dResult.NominalWarningMin = dResult.NominalErrorMin = _waveTraceNominal - tolerance;
                        dResult.Parameter =
                            $"[{dResult.TruncatedNominalErrorMin} - {dResult.TruncatedNominalErrorMax}]";
                        var nægleLower = dResult.NominalErrorMin;
                        var nægleUpper = dResult.NominalErrorMax;
                        // The Parameter assigned below, built from the untruncated limits with the
                        // result's own decimal places and invariant culture, is the one that
                        // remains.
                        var format = $"F{dResult.DecimalPlaces}";
                        dResult.Parameter =
                            $"[{nægleLower?.ToString(format, CultureInfo.InvariantCulture)} - {nægleUpper?.ToString(format, CultureInfo.InvariantCulture)}]";
                    }
                    dResult.Value = _waveTraceOrig;
                }
            }

            if (_waveTraceCurrent != null)
            {
                sResult = qds.GetTestResultByIdentifier(_resultIdRoot + "_current", testData) as StringTestResult;
                if (sResult != null)
                {
                    sResult.Value = _waveTraceCurrent.Value.ToString($"F{DecplWaveTrace}", CultureInfo.InvariantCulture);
                }
            }

            if (_waveTraceDrift != null)
            {
                dResult = qds.GetTestResultByIdentifier(_resultIdRoot + "_drift", testData) as DoubleTestResult;
                if (dResult != null && _waveTraceDrift != null)
                {
                    // The drift limits are symmetric around zero, with warning at plus or minus
                    // MaxDriftWarn and error at plus or minus MaxDriftError. Example: 0.5 and 2
                    // with three decimals give Parameter "[-2.000 - 2.000]".
                    dResult.NominalWarningMax = MaxDriftWarn;
                    dResult.NominalWarningMin = -MaxDriftWarn;
                    dResult.NominalErrorMax = MaxDriftError;
                    dResult.NominalErrorMin = -MaxDriftError;

                    var errorMin = dResult.NominalErrorMin;
                    var errorMax = dResult.NominalErrorMax;
                    var format = $"F{dResult.DecimalPlaces}";
                    dResult.Parameter =
                        $"[{errorMin?.ToString(format, CultureInfo.InvariantCulture)} - {errorMax?.ToString(format, CultureInfo.InvariantCulture)}]";
                    dResult.Value = _waveTraceDrift;
                }
            }

            // Success is read back from the test data's status, not from _resultStatus, and is
            // true only for Passed or Warning.
            var st = testData.Status;
            return st == TestStatus.Passed || st == TestStatus.Warning;
        }

        /// <summary>
        /// If there is no quality data store or no matching test data entry, nothing is saved and
        /// the task goes to the summary page.
        /// </summary>
        private TcTaskResult SaveResult()
        {
            var qds = TcQualityDataStore;
            var testData = qds?.GetTestDataByIdentifier(DatabaseIdentifier);

            if (qds != null && testData != null)
            {
                UILink.ShowStatusMessage("ActionSaving");
                bool success = FillResults(qds, testData);
                // Results are shown under "Ergebnisse" and the status line is cleared only on
                // success. The store is saved either way.
                if (success)
                {
                    UILink.ShowTestSpecTestData(testData, "Ergebnisse");
                    UILink.ShowStatusMessage("", false);
                }

                SaveQualityDataStore(qds);

                // An unsuccessful result returns Continue, while a successful one falls through to
                // AbortAndSummaryPage.
                if (!success)
                {
                    return TcTaskResult.Continue;
                }
            }

            return TcTaskResult.AbortAndSummaryPage;
        }
        #endregion
    }
}
