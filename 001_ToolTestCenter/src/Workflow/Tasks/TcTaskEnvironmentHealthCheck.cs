/*
 * Runs start-up environment checks and records each outcome as an EnvironmentHeathCheckTestCase in
 * TestCaseResultCollection. ExecuteOperations clears earlier results and first checks the task
 * factory for duplicate task ids; if that fails, it stops there. Otherwise the current application
 * mode picks a set of checks. In each set, every check runs even after one fails, and the task
 * continues only if all of them pass. Most checks go through ExecuteEntryCheck, which turns a
 * (success, header, info) tuple into a result row. The printer and folder checks add their rows
 * directly. CheckTestSpec also stores the spec version it detected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.IO;
using CALREFEN.Driver.TestEquipment;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.TestCases;
using Tool.TestCenter.ViewModel.TestCaseList;

namespace Tool.TestCenter.Workflow.Tasks
{
    /// <summary>
    /// TcTaskEnvironmentHealthCheck
    /// </summary>
    [TaskName("EnvironmentHealthCheckCases")]
    public class TcTaskEnvironmentHealthCheck : TcCenterTaskBase
    {
        #region Properties

        /// <summary>
        /// Read from the shared manager on every access, so a mode change is seen by the next run.
        /// </summary>
        private TestCenterApplicationMode _applicationMode => TestCenterTestManager.Instance.ApplicationMode;

        /// <summary>
        /// DetectedTestSpecVerion
        /// </summary>
        public int? DetectedTestSpecVerion { get; set; }

        /// <summary>
        /// TestCaseCollection
        /// </summary>
        public TestCaseCollection TestCaseResultCollection { get; set; }
        #endregion // Properties

        #region Constructor

        /// <summary>
        /// TcTaskEnvironmentHealthCheck
        /// </summary>
        public TcTaskEnvironmentHealthCheck()
            : base()
        {
            // The collection must exist before Reset, because Reset clears it.
            TestCaseResultCollection = new TestCaseCollection();
            Reset();
        }
        #endregion // Constructor

        /// <summary>
        /// ExecuteOperations
        /// </summary>
        /// <returns>TcTaskResult</returns>
        public override TcTaskResult ExecuteOperations()
        {
            // Clears rows from any earlier run, so the collection holds only this run's results.
            Reset();
            // If task ids are duplicated, the task fails before any mode-specific check runs, and
            // that check's row is the only one recorded.
            if (!ExecuteEntryCheck(CheckTaskRegistrarMultipleIds, TestCaseResultCollection))
            {
                return TcTaskResult.Failed;
            }

            switch (_applicationMode)
            {
                case TestCenterApplicationMode.Production:
                    if (CheckForProductionMode())
                    {
                        return TcTaskResult.Continue;
                    }
                    break;
                case TestCenterApplicationMode.FieldService:
                    if (CheckForFieldServiceMode())
                    {
                        return TcTaskResult.Continue;
                    }
                    break;
                case TestCenterApplicationMode.DeliveryTest:
                    if (CheckForDeliveryMode())
                    {
                        return TcTaskResult.Continue;
                    }
                    break;
                default:
                    LogError($"Unknown Application Mode: {_applicationMode}");
                    break;
            }

            return TcTaskResult.Failed;
        }

        private void Reset()
        {
            TestCaseResultCollection.Clear();
        }

        #region InitializeProperties

        /// <summary>
        /// InitializeProperties
        /// </summary>
        /// <returns>bool</returns>
        protected override bool InitializeProperties()
        {
            // Set before the base call, so the base initialization sees this value.
            NavigateForwardWithDelay = true;

            return base.InitializeProperties();
        }

        #endregion // InitializeProperties

        #region ExecuteChecking

        /// <summary>
        /// Runs the spec check, the printer check and one directory check per configured folder.
        /// Unlike the other modes, it does not check the local result directory.
        /// </summary>
        private bool CheckForDeliveryMode()
        {
            var errors = false;
            LogInfo("Checking Environment for Delivery Mode.");

            if (!ExecuteEntryCheck(CheckTestSpec, TestCaseResultCollection))
            {
                errors = true;
            }

            if (!ExecutePrinterCheck())
            {
                errors = true;
            }

            foreach (var folder in GetFoldersToBeChecked())
            {
                // The tuple holds (path, header, checkPermissions), so Item2 is passed as the
                // header and Item1 as the path.
                var result = CheckDirectoryAndPermissions(folder.Item2, folder.Item1, folder.Item3);

                if (!result.Item1)
                {
                    errors = true;
                }

                var testcase = new EnvironmentHeathCheckTestCase()
                {
                    Header = result.Item2,
                    SuccessfullyChecked = result.Item1,
                    Info = result.Item3,
                };
                TestCaseResultCollection.Add(testcase);
            }

            if (errors)
            {
                LogWarn($"Checking Environment for Delivery Mode finished errors={errors}");
            }
            else
            {
                LogInfo("Checking Environment for Delivery Mode finished successfully");
            }


            return !errors;
        }

        /// <summary>
        /// Checks the local config directory, the local result directory and the test spec, with no
        /// printer check.
        /// </summary>
        private bool CheckForFieldServiceMode()
        {
            var errors = false;
            LogInfo("Checking Environment for Field Service Mode.");

            if (!ExecuteEntryCheck(CheckConfigDirLocal, TestCaseResultCollection))
            {
                errors = true;
            }

            if (!ExecuteEntryCheck(CheckResultDataDirLocal, TestCaseResultCollection))
            {
                errors = true;
            }

            if (!ExecuteEntryCheck(CheckTestSpec, TestCaseResultCollection))
            {
                errors = true;
            }

            if (errors)
            {
                LogWarn($"Checking Environment for Field Service Mode finished errors={errors}");
            }
            else
            {
                LogInfo("Checking Environment for Field Service Mode finished successfully");
            }

            return !errors;
        }

        /// <summary>
        /// Production adds the printer check to the field-service checks.
        /// </summary>
        private bool CheckForProductionMode()
        {
            var errors = false;
            LogInfo("Checking Environment for Production Mode.");

            if (!ExecuteEntryCheck(CheckConfigDirLocal, TestCaseResultCollection))
            {
                errors = true;
            }

            if (!ExecuteEntryCheck(CheckResultDataDirLocal, TestCaseResultCollection))
            {
                errors = true;
            }

            if (!ExecutePrinterCheck())
            {
                errors = true;
            }

            if (!ExecuteEntryCheck(CheckTestSpec, TestCaseResultCollection))
            {
                errors = true;
            }

            if (errors)
            {
                LogWarn($"Checking Environment for Production Mode finished errors={errors}");
            }
            else
            {
                LogInfo("Checking Environment for Production Mode finished successfully");
            }

            return !errors;
        }

        /// <summary>
        /// Each tuple is (path, header, checkPermissions). Paths that are null or empty are left
        /// out, so no row is recorded for them. The local config directory is only tested for
        /// existence, while the global result directory is also tested for write access.
        /// </summary>
        private List<Tuple<string, string, bool>> GetFoldersToBeChecked()
        {
            var folders = new List<Tuple<string, string, bool>>();

            if (!string.IsNullOrEmpty(TestCenterTestManager.Instance.GetConfigDirLocal()))
            {
                folders.Add(new Tuple<string, string, bool>(TestCenterTestManager.Instance.GetConfigDirLocal(), "Path=ConfigDir", false));
            }

            if (!string.IsNullOrEmpty(TestCenterTestManager.Instance.GetResultDirGlobal()))
            {
                folders.Add(new Tuple<string, string, bool>(TestCenterTestManager.Instance.GetResultDirGlobal(), "Path=ResultGlobalDir", true));
            }

            return folders;
        }

        /// <summary>
        /// Passes only when the task factory reports no duplicate ids; otherwise the info lists
        /// them comma-separated, for example "Multiple id's found: A,B".
        /// </summary>
        private (bool, string, string?) CheckTaskRegistrarMultipleIds()
        {
            bool result = GetWorkflowController().TaskFactory.TcTaskMultipleIdsError.Count == 0;

            string header = "Check=Tasks for multiple id's.";

            string info;
            if (result)
            {
                info = "OK";
            }
            else
            {
                var sb = new StringBuilder();
                sb.Append("Multiple id's found: ");
                var found = GetWorkflowController().TaskFactory.TcTaskMultipleIdsError;
                for (int i = 0; i < found.Count; i++)
                {
                    sb.Append(found[i]);
                    if (i < found.Count - 1)
                    {
                        sb.Append(",");
                    }
                }

                info = sb.ToString();
            }

            return (result, header, info);
        }

        /// <summary>
        /// Returns true with no rows when the printer check is turned off in settings. Otherwise
        /// each configured printer gets one row; a null printer entry is checked under an empty
        /// name.
        /// </summary>
        private bool ExecutePrinterCheck()
        {
            var dataManager = TestCenterTestManager.Instance;
            if (dataManager.GetSuppressPrinterCheck())
            {
                return true;
            }

            var result = true;
            if (dataManager.TestCenterApplicationController.LabelPrinters.Any())
            {
                foreach (var lp in dataManager.TestCenterApplicationController.LabelPrinters)
                {
                    var printerName = lp?.PrinterName ?? string.Empty;

                    var online = TestEquipmentLabelPrinter.IsOnline(printerName, out string info);
                    if (!online)
                    {
                        result = false;
                    }

                    var testcase = new EnvironmentHeathCheckTestCase()
                    {
                        Header = printerName,
                        SuccessfullyChecked = online,
                        Info = info,
                    };
                    TestCaseResultCollection?.Add(testcase);
                }
            }
            else
            {
                var message = "No configured label printer available.";
                // Having no printers fails the check only in delivery mode; in other modes it is
                // just a warning and the check passes.
                if (dataManager.ApplicationMode == TestCenterApplicationMode.DeliveryTest)
                {
                    result = false;
                    var testcase = new EnvironmentHeathCheckTestCase()
                    {
                        Header = string.Empty,
                        SuccessfullyChecked = false,
                        Info = message,
                    };
                    TestCaseResultCollection?.Add(testcase);
                }

                LogWarn(message);
            }

            return result;
        }

        private (bool, string, string?) CheckTestSpec()
        {
            var header = "Check=Testspec";

            bool success = CheckTestSpecResult(out var info, out var version);
            // Stored even when the check fails, so it can be null or below the minimum.
            DetectedTestSpecVerion = version;

            return (success, header, info);
        }

        private bool CheckTestSpecResult(out string localizedMessage, out int? detectedVersion)
        {
            detectedVersion = default;
            // The file-not-found text is what is returned when there is no data provider.
            localizedMessage = "ErrorExcelSheetCheckResult_FileNotFound".ToLocalizableText().ToString();
            try
            {
                var tmi = TestCenterTestManager.Instance;
                var dp = tmi.GetTestSpecDataProvider();
                var toBeMinVersion = tmi.GetTestSpecMinVersion();
                if (dp != null)
                {
                    detectedVersion = dp.GetTestSpecVersion();

                    // A null detected version compares as false and is reported as below the
                    // minimum.
                    if (detectedVersion >= toBeMinVersion)
                    {
                        localizedMessage = "SuccessExcelSheetCheckResult_Success".ToLocalizableText().ToString();
                        // When the version is high enough, the result depends on whether the
                        // referenced config files exist.
                        return CheckOscxFileExistance(tmi, ref localizedMessage);
                    }
                    else
                    {
                        localizedMessage = "ErrorExcelSheetCheckResult_MinVersionFault".ToLocalizableText().ToString();
                    }
                }

                return false;
            }
            catch (Exception exception)
            {
                localizedMessage = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// The two columns are paired by row index, so the config-file column needs at least as
        /// many entries as the on/off column.
        /// </summary>
        private bool CheckOscxFileExistance(TestCenterTestManager? tmi, ref string localizedMessage)
        {
            var dataProvider = tmi!.GetTestSpecDataProvider();
            string tablePara = "TestConfig";
            string columnPara = "ConfigXML";
            var dict = dataProvider.GetSetupSpecColumns(new[] { tablePara, columnPara });
            var listOnOff = dict[tablePara];
            var oscxFileNames = dict[columnPara];

            var missedOsxFileList = new List<string>();
            for (int i = 0; i < listOnOff.Count; i++)
            {
                // A row is enabled when bit 0 of its value, parsed as uint, is set: "1" and "3"
                // are enabled, while "2" and non-numeric text give a disabled row.
                var columnOK = uint.TryParse(listOnOff[i], out uint u) ? unchecked ((int)u) : 0;
                if ((columnOK & 1) != 0)
                {
                    var fileName = oscxFileNames[i];
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // File existence is only checked when the application mode is not the
                        // enum's default value.
                        if (tmi.ApplicationMode != default(TestCenterApplicationMode))
                        {
                            fileName = Path.Combine(tmi.GetConfigDirLocal(), fileName);
                            // Each file name is resolved against the local config directory, and
                            // each missing path is reported once even if several rows name it.
                            if (!missedOsxFileList.Contains(fileName) && !File.Exists(fileName))
                            {
                                localizedMessage = "ErrorExcelSheetCheckResult_OscxFileNotFound".ToLocalizableText().ToString();
                                LogWarn($"'{fileName}' not found");
                                missedOsxFileList.Add(fileName);
                            }
                        }
                    }
                }
            }
            
            if (missedOsxFileList.Count > 0)
            {
                var tctm = TestCenterTestManager.Instance;
                var suppressGlobalCopy = tctm.GetSuppressCopyConfigDirGlobal();

                // Logs whether global configuration files are copied or their copying is
                // suppressed, with the global directory shown when copying is not suppressed.
                LogInfo(suppressGlobalCopy
                    ? "Copying of global configuration files suppressed"
                    : $"Used global configuration directory: '{tctm.GetConfigDirGlobal()}'");

                var sb = new StringBuilder();
                sb.AppendLine("ErrorExcelSheetCheckResult_OscxFileNotFound".ToLocalizableText().ToString());
                foreach (var item in missedOsxFileList)
                {
                    sb.AppendLine(item);
                }

                // Replaces the message with a header line followed by one missing path per line.
                localizedMessage = sb.ToString();
            }

            return missedOsxFileList.Count == 0;
        }

        private (bool, string, string?) CheckConfigDirLocal()
        {
            var header = "Pfad=ConfigDirLocal";

            var path = TestCenterTestManager.Instance.GetConfigDirLocal();

            // Both local directories are checked for write access: this call sets it explicitly,
            // and the result-directory call uses the default true.
            var result = CheckDirectoryAndPermissions(header, path, checkPermissions: true);

            return result;
        }

        private (bool, string, string?) CheckResultDataDirLocal()
        {
            var header = "Pfad=ResultDataDirLocal";

            var path = TestCenterTestManager.Instance.GetResultDirLocal();

            var result = CheckDirectoryAndPermissions(header, path);

            return result;
        }

        /// <summary>
        /// The path is returned as the info text. A null path fails the existence check, and
        /// ExecuteEntryCheck then shows "Missing configuration value." instead.
        /// </summary>
        private (bool, string, string?) CheckDirectoryAndPermissions(string header, string configDir, bool checkPermissions = true)
        {
            if (!Directory.Exists(configDir))
            {
                return (false, $"{header} - not found.", configDir);
            }

            if (checkPermissions)
            {
                if (!HasWritePermission(configDir, true))
                {
                    return (false, $"{header} - no write permissions.", configDir);
                }
            }

            return (true, header, configDir);
        }


        /// <summary>
        /// A null info becomes a fixed text so that every row has info. The returned success value
        /// lets callers combine results without reading the collection.
        /// </summary>
        private bool ExecuteEntryCheck(Func<(bool, string, string?)> checkFunc, TestCaseCollection tcMTestCaseCollectioModel)
        {
            var (success, header, info) = checkFunc();
            var testcase = new EnvironmentHeathCheckTestCase()
            {
                Header = header,
                SuccessfullyChecked = success,
                Info = info ?? "Missing configuration value."
            };
            tcMTestCaseCollectioModel.Add(testcase);
            return success;
        }

        #endregion // ExecuteChecking

        #region Helper

        /// <summary>
        /// Tests write access by creating and then deleting a randomly named file in the directory.
        /// Only UnauthorizedAccessException gives false; other IO exceptions propagate. The
        /// MultiInstanceHelper mutex is released in finally in every case.
        /// </summary>
        public static bool HasWritePermission(string filepath, bool useMutex)
        {
            Mutex? mutex = useMutex ? MultiInstanceHelper.GetMutex() : null;
            try
            {
                var fileName = Path.Combine(filepath, string.Concat("TcWritePermissionTest_", Path.GetRandomFileName(), ".txt"));
                CalrefenFile.Create(fileName).Close();
                CalrefenFile.Delete(fileName);
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            finally
            {
                MultiInstanceHelper.ReleaseMutex(mutex);
            }

            return true;
        }

        #endregion // Helper
    }
}
