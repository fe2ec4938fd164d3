/*
 * Checks the protocol data of earlier test blocks, read from the given INI data files. Execute
 * collects all test blocks found in the files and requires each configured block, except the one
 * with short ID DEL, to be present. The selected blocks then pass through base-class checks for
 * serial number, production order ID, test status, test order and components, stopping at the
 * first failure. A block older than the warning age does not fail at once: it sets a flag that
 * ConditinalShowWarningMinAgeReached handles, and that call can still fail the run.
 */
using CALREFEN.Common.Extensions;
using Microsoft.IdentityModel.Tokens;
using CALREFEN.Babel;
using CALREFEN.IO.INI;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;
using TestCenter.Tests.ProtocolCheck;

namespace Tool.TestCenter.Tests.ProtocolCheck {
    public class ProtocolCheckRunner : ProtocolCheckRunnerBase {
        #region Constructors

        /// <summary>
        /// Every argument is passed to the base class, which holds the fields and checks used by
        /// Execute.
        /// </summary>
        public ProtocolCheckRunner(string[] dataIniFiles, List<TestBlockInfo> testBlockInfos, MaterialNumberModel materialNumber, SerialNumberModel serialNumber, TestBlockInfo currentTestBlockInfo, TimeSpan minDateTimeAgeWarning, TimeSpan minDateTimeAgeError, bool suppressCheckMinAge = false, string productionOrderIdInfo = null)
            : base(dataIniFiles, testBlockInfos, materialNumber, serialNumber, currentTestBlockInfo, minDateTimeAgeWarning, minDateTimeAgeError, suppressCheckMinAge, productionOrderIdInfo) { }

        #endregion Constructors

        #region IExecutable

        public override bool Execute() {
            // With no configured test blocks there is nothing to check, so the run fails.
            if (_testBlockInfos.IsNullOrEmpty()) {
                LogError("CheckProtocolProgress_NoTestBlocksFoundMessage");
                return false;
            }

            // extract all testblocks from all ini-datafiles
            ExtractValidTestBlocksFromIniFiles(out var testblockIniDatas, out var testblockDateTimes);

            if (testblockIniDatas.Count == 0) {
                // The message gets the error age limit in whole days, e.g. a 30-day TimeSpan gives
                // 30.
                LogError("CheckProtocolProgress_NoValidProtocolFound", new[] { _minDateTimeAgeError.Days.ToString() });
                return false;
            }

            // display analysis results
            LogInfo($"No of TestBlocks to analyze: {testblockIniDatas.Count}");
            // Each found block ID is logged with its entry in testblockDateTimes; the same entry
            // is appended to the order error below.
            foreach (var testblockDateTime in testblockDateTimes) {
                LogInfo($"{testblockDateTime.Key} => {testblockDateTime.Value}");
            }

            // check if all required TestBlocks are available in the DataFiles
            var minDateTimeAgeReached = false;

            // check if all required tested are inclided in the data files
            // check if all required tests are perfomed and with valid ages
            var requiredTestBlockIds = _testBlockInfos.Where(tb => !tb.TestBlockIdShort.Equals("DEL")).Select(x => x.TestBlockIdFull).ToList();

            // Only configured blocks, keyed by their full ID, reach the later checks; other blocks
            // found in the files are ignored.
            Dictionary<string, IniData> testBlockDataFiles = new();

            foreach (var requiredTestBlockId in requiredTestBlockIds) {
                // A single missing block fails the run; the message lists every block ID that was
                // found.
                if (!testblockIniDatas.ContainsKey(requiredTestBlockId)) {
                    LogError("CheckProtocolProgress_MissingTestblockMessage", new[] { requiredTestBlockId, string.Join(",", testblockIniDatas.Keys) });
                    return false;
                }

                testBlockDataFiles.Add(requiredTestBlockId, testblockIniDatas[requiredTestBlockId]);

                // Skipped when SuppressCheckMinAge is set; otherwise an old block sets the flag,
                // logs, and the loop goes on.
                if (!SuppressCheckMinAge && !CheckMinAgeIsOk(testblockIniDatas[requiredTestBlockId])) {
                    minDateTimeAgeReached = true;
                    LogInfo($"Die Warnstufe für das Alter ({_minDateTimeAgeWarning.Days} Tage) des Testblockes {requiredTestBlockId} wurde überschritten: {testblockDateTimes[requiredTestBlockId]}");
                }
            }

            // Empty only when every configured block has short ID DEL, since each other ID is
            // either added above or causes a return.
            if (testBlockDataFiles.Count <= 0) {
                return false;
            }

            if (!CheckSerialNumber(testBlockDataFiles, base.SerialNumber)) {
                return false;
            }

            if (!IsEqualToOrderID(testBlockDataFiles, ProductionOrderIdInfo)) {
                return false;
            }

            // check all test-blocks

            if (!AnalyzeTestBlockStatus(testBlockDataFiles, out Dictionary<string, TestStatus> testStatuses)) {
                return false;
            }

            if (!AnalyzeTestBlockOrder(testBlockDataFiles, out string failingTestblockId)) {
                // On an order failure, the entry stored for the failing block, if there is one, is
                // appended to the base error text.
                if (!testblockDateTimes.TryGetValue(failingTestblockId, out var workingDir)) {
                    LogError($"{GetLastErrorMsg()}");
                }
                else {
                    LogError($"{GetLastErrorMsg()}\n{workingDir}");
                }
                return false;
            }

            if (!AnalyzeTestBlockComponents(testBlockDataFiles)) {
                return false;
            }

            // display the warning
            if (!ConditinalShowWarningMinAgeReached(minDateTimeAgeReached)) {
                return false;
            }

            // POP is read from the current block's setup line; the column name is matched
            // case-insensitively, and a missing or non-integer value gives null, so no message is
            // shown.
            var popSheetValue = _currentTestBlockInfo.GetSetupValueAsInteger("POP");
            if (popSheetValue.HasValue && popSheetValue.Value == 1) {
                UILink.ShowUserMessage("TcTaskProtocolCheck_PaperProtocol".Localize(), "");
            }

            return true;
        }

        #endregion IExecutable
    }
}
