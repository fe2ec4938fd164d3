/*
 * Decides whether the current test block may run by comparing the known test blocks, in test
 * order, against the blocks recorded in the data ini files. Execute collects the valid blocks from
 * the files and walks the known blocks, recording a status for each earlier block in
 * TestBlockInfoList. Blocks at or after the current position are removed from the working
 * dictionary. What remains then feeds the timestamp map, the order check (which can downgrade
 * recorded statuses to Incomplete) and the component check. File extraction, serial, status, order
 * and component analysis come from the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;
using EvraFen.QualityData;
using CALREFEN;
using CALREFEN.IO.INI;


namespace TestCenter.Tests.ProtocolCheck
{
    /// <summary>
    /// Checks the protocol progress of the test blocks found in the data ini files.
    /// </summary>
    internal class CheckProtocolProgressRunner : ProtocolCheckRunnerBase
    {
        /// <summary>
        /// List of processing protocol items as pairs of TestBlockInfo and TestStatus
        /// </summary>
        public List<KeyValuePair<TestBlockInfo, TestStatus>> TestBlockInfoList { get; private set; } =
            new List<KeyValuePair<TestBlockInfo, TestStatus>>();

        public CheckProtocolProgressRunner(string[] dataIniFiles, List<TestBlockInfo> testBlockInfos,
            MaterialNumberModel materialNumber, SerialNumberModel serialNumber, TestBlockInfo currentTestBlockInfo,
            TimeSpan minDateTimeAgeWarning, TimeSpan minDateTimeAgeError, bool suppressCheckMinAge = false)
            : base(dataIniFiles, testBlockInfos, materialNumber, serialNumber, currentTestBlockInfo, minDateTimeAgeWarning, minDateTimeAgeError, suppressCheckMinAge)
        {
        }

        /// <summary>
        /// Checks protocol file and filled TestBlockInfoList according found values.
        /// TestBlockInfoList could contain filled items even if the method evaluates to false.
        /// </summary>
        /// <returns>False when TestBlock could not be executed</returns>
        public override bool Execute()
        {
            // A null or non-positive test order returns true without reading any file, so
            // TestBlockInfoList stays empty and IniFilesDatesDict stays null.
            if (_currentTestBlockInfo.TestOrder is null or < 1)
                // Test block not part of protocol
                return true;

            ExtractValidTestBlocksFromIniFiles(out var testBlocksInFiles, out var mapTestBlockName2IniFileName);
            LogInfo($"No of TestBlocks to analyze: {testBlocksInFiles.Count}");

            foreach (var mapTestBlockName2IniFile in mapTestBlockName2IniFileName)
            {
                LogInfo(mapTestBlockName2IniFile.Key + " => " + mapTestBlockName2IniFile.Value);
            }

            // Blocks with short id "DEL" are dropped and the rest are sorted by TestOrder, so
            // statuses are appended in protocol order; OrderBy is stable and places null orders
            // first.
            var cleanTestBlockInfo = _testBlockInfos
                .Where(tb => tb.TestBlockIdShort != "DEL")
                .OrderBy(tb => tb.TestOrder)
                .ToList();

            bool isError = false;
            foreach (var testBlock in cleanTestBlockInfo)
            {
                // inicialize
                KeyValuePair<string, IniData> testBlockIniFile = default;

                bool existInIniFiles = testBlocksInFiles.ContainsKey(testBlock.TestBlockIdFull);
                // A block found in the files that comes after the current one, or is the current
                // one, is dropped from the working dictionary and gets no status. Later checks
                // therefore see only blocks that precede or share the current position.
                if (existInIniFiles && (testBlock.TestOrder > _currentTestBlockInfo.TestOrder ||
                    testBlock.TestBlockIdFull == _currentTestBlockInfo.TestBlockIdFull))
                {
                    testBlocksInFiles.Remove(testBlock.TestBlockIdFull);
                    continue;
                }

                // A missing block with no order, order 0, or an order at or after the current one
                // is not required yet. For example, with current order 5, a missing block with
                // order 7 is skipped here, while a missing block with order 3 falls through.
                if (!existInIniFiles && (testBlock.TestOrder == null || testBlock.TestOrder == 0 || testBlock.TestOrder >= _currentTestBlockInfo.TestOrder))
                    continue;

                // A missing block with a lower order is an unfulfilled predecessor: it is recorded
                // as Incomplete and fails Execute.
                if (!existInIniFiles && testBlock.TestOrder < _currentTestBlockInfo.TestOrder)
                {
                    TestBlockInfoList.Add(new KeyValuePair<TestBlockInfo, TestStatus>(testBlock, TestStatus.Incomplete));
                    isError = true;
                    continue;
                }

                // analyze further test blocks
                testBlockIniFile = new KeyValuePair<string, IniData>(testBlock.TestBlockIdFull,
                    testBlocksInFiles[testBlock.TestBlockIdFull]);

                // A file whose serial number does not match the device marks the block Invalid and
                // fails Execute, without analysing its status.
                if (!CheckSerialNumber(testBlockIniFile, SerialNumber))
                {
                    TestBlockInfoList.Add(new KeyValuePair<TestBlockInfo, TestStatus>(testBlock, TestStatus.Invalid));
                    isError = true;
                }
                else
                {
                    bool currentResult = AnalyzeTestBlockStatus(testBlockIniFile, out TestStatus status);
                    TestBlockInfoList.Add(new KeyValuePair<TestBlockInfo, TestStatus>(testBlock, status));
                    // The analysed status is always recorded, but a failed analysis sets the error
                    // flag only for a strictly lower order; a block sharing the current order or
                    // lacking one does not fail Execute this way.
                    if (!currentResult && testBlock.TestOrder < _currentTestBlockInfo.TestOrder)
                        isError = true;
                }
            }

            // Timestamps are collected before any check can return false, so IniFilesDatesDict is
            // filled whenever the protocol is scanned.
            IniFilesDatesDictSetTimeStamps(testBlocksInFiles);

            // The order check runs before the isError test, so its logging and status downgrades
            // happen even when an earlier error already decides the result. Components are checked
            // only when both pass.
            if (!AnalyzeTestBlockOrder(testBlocksInFiles, mapTestBlockName2IniFileName))
                return false;
            if (isError)
                return false;
            if (!AnalyzeTestBlockComponents(testBlocksInFiles))
                return false;

            return true;
        }

        /// <summary>
        /// Time stamps of the test blocks found in the ini files, keyed by the short test block id.
        /// </summary>
        public Dictionary<string,DateTime> IniFilesDatesDict { get; private set; }
        /// <summary>
        /// Each remaining block is matched to a known block by a case-insensitive full id. Unknown
        /// blocks and blocks without a timestamp are logged and skipped. TryAdd keeps the first
        /// date when two full ids share a short id.
        /// </summary>
        private void IniFilesDatesDictSetTimeStamps(Dictionary<string, IniData> testBlocksInFiles)
        {
            IniFilesDatesDict = new Dictionary<string,DateTime>();

            foreach (var test in testBlocksInFiles)
            {
                string testBlockName = test.Key;
                var curTestBlockInfo = _testBlockInfos.FirstOrDefault(x => String.Compare(x.TestBlockIdFull, testBlockName, StringComparison.InvariantCultureIgnoreCase) == 0);
                if (curTestBlockInfo == null)
                {
                    LogWarn("ProtocolCheckRunnerBase_UnknownTestBlock", new[] { testBlockName });
                    continue;
                }

                if (!GetDateTimeOfTestBlock(test.Value, out var ptbi))
                {
                    LogError("ProtocolCheckRunnerBase_MissingTimeStampTestBlock", new[] { testBlockName });
                    continue;
                }

                IniFilesDatesDict.TryAdd(curTestBlockInfo.TestBlockIdShort, ptbi);
            }

        }

        /// <summary>
        /// On an order failure, logs the base error text, appending the ini file name when one is
        /// mapped. It then marks the failing block and every later entry in TestBlockInfoList as
        /// Incomplete. For example, with entries A, B, C and B failing, B and C become Incomplete.
        /// </summary>
        private bool AnalyzeTestBlockOrder(Dictionary<string, IniData> testBlocksInFiles,
            Dictionary<string, string> mapTestBlockName2IniFileName)
        {
            if (!AnalyzeTestBlockOrder(testBlocksInFiles, out var testBlockNameError))
            {
                LogError(mapTestBlockName2IniFileName.TryGetValue(testBlockNameError, out string iniFileName)
                    ? $"{GetLastErrorMsg()}\n{iniFileName}"
                    : $"{GetLastErrorMsg()}");

                // This match is case-sensitive, unlike the timestamp lookup. If no entry matches,
                // nothing is downgraded but false is still returned.
                int startIndex = TestBlockInfoList.FindIndex(tb => tb.Key.TestBlockIdFull == testBlockNameError);
                if (startIndex < 0)
                    return false;

                for (int i = startIndex; i < TestBlockInfoList.Count; i++)
                {
                    var tb = TestBlockInfoList[i];
                    TestBlockInfoList[i] = new KeyValuePair<TestBlockInfo, TestStatus>(tb.Key, TestStatus.Incomplete);
                }

                return false;
            }

            return true;
        }

    }
}
