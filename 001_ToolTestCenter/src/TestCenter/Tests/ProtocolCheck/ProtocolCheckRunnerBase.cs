/*
 * Validates the test protocol INI files of a unit. ExtractValidTestBlocksFromIniFiles must run
 * first: it parses every file, keeps one block per name and fills the dictionary the other checks
 * take. Subclasses then call the checks they need: serial number in the QVID section, passed
 * status and matching name in header_10 and header_11, run order against the configured test
 * order, component serial numbers staying equal across blocks, and the order id in header_3.
 * Timestamps come from header_1 and header_2 and are measured against ReferenceDateTime; a block
 * missing either header aborts through HandleError's ProtocolCheckException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.IO.INI;
using EvraFen.QualityData;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;

namespace TestCenter.Tests.ProtocolCheck;

public abstract class ProtocolCheckRunnerBase : TestRunnerBase
{
    /// <summary>
    /// The component scan covers component_1 to component_20 and stops at the first missing number,
    /// so a gap hides every later section.
    /// </summary>
    private const int MaxComponentBlocks = 20;
    private const string ComponentHeaderPrefix = "component_";

    #region Constructors

    public ProtocolCheckRunnerBase(string[] dataIniFiles,
        List<TestBlockInfo> testBlockInfos,
        MaterialNumberModel materialNumber,
        SerialNumberModel serialNumber,
        TestBlockInfo currentTestBlockInfo,
        TimeSpan minDateTimeAgeWarning,
        TimeSpan minDateTimeAgeError,
        bool suppressCheckMinAge = false,
        string? productionOrderIdInfo = null)
    {
        _dataIniFiles = dataIniFiles;
        _testBlockInfos = testBlockInfos;
        MaterialNumber = materialNumber;

        _minDateTimeAgeWarning = minDateTimeAgeWarning;
        _minDateTimeAgeError = minDateTimeAgeError;
        SerialNumber = serialNumber;
        ProductionOrderIdInfo = productionOrderIdInfo;
        // Age checks measure from this moment, fixed at construction, not from when each check
        // runs.
        ReferenceDateTime = CalrefenDateTime.Now;
        SuppressCheckMinAge = suppressCheckMinAge;
        _currentTestBlockInfo = currentTestBlockInfo;
    }

    #endregion

    #region Properties

    private MaterialNumberModel MaterialNumber { get; set; }

    public SerialNumberModel SerialNumber { get; set; }

    public string? ProductionOrderIdInfo { get; }

    public DateTime ReferenceDateTime { get; set; }

    /// <summary>
    /// When true, extraction skips the age filter, though duplicate names are still compared by
    /// timestamp.
    /// </summary>
    public bool SuppressCheckMinAge { get; set; }

    #endregion

    #region Protected Fields

    protected readonly List<TestBlockInfo> _testBlockInfos;

    /// <summary>
    /// Largest allowed age of a block for the warning and the error check; with 30 days, a block
    /// stamped 31 days before ReferenceDateTime fails.
    /// </summary>
    protected readonly TimeSpan _minDateTimeAgeWarning;
    protected readonly TimeSpan _minDateTimeAgeError;
    protected readonly string[] _dataIniFiles;

    protected readonly TestBlockInfo _currentTestBlockInfo;

    #endregion

    const string SectionQvid = "QVID";
    const string SectionOrderID = "header_3";

    /// <summary>
    /// Component shortnames recorded per block and compared across blocks; matching is
    /// case-sensitive.
    /// </summary>
    private readonly string[] _componentKeys = new[] { "SN_Housing", "SerialNumber" };

    #region Protected Methods

    /// <summary>
    /// Walks _dataIniFiles in array order; a file counts only if header_10 and header_11 exist, its
    /// name doesn't end in DEL and, unless SuppressCheckMinAge, it is within the error age. A
    /// repeated name replaces the stored block only when strictly newer, so with stamps 10:00 and
    /// 11:00 the 11:00 file wins in either file order, and on equal stamps the first stays. Keys
    /// are case-sensitive.
    /// </summary>
    protected void ExtractValidTestBlocksFromIniFiles(
        out Dictionary<string, IniData> testBlocksInFiles,
        out Dictionary<string, string> mapTestBlockName2IniFileName)
    {
        testBlocksInFiles = new Dictionary<string, IniData>();
        mapTestBlockName2IniFileName = new Dictionary<string, string>();

        foreach (var iniFile in _dataIniFiles)
        {
            this.LogInfo(iniFile);

            var parser = new FileIniDataParser();
            // The && below short-circuits, so EndsWith runs only after AnalyzeIniData has set
            // testBlockName; swapped operands would call EndsWith on null for a file without
            // header_10.
            var iniData = parser.LoadFile(iniFile);

            //DO not change the sequnece of the if.
            if (AnalyzeIniData(iniData, out var testBlockName, out var testStatus)  && 
                !testBlockName.EndsWith("DEL")) // ignores data blocks which are to be deleted
            {
                this.LogInfo($"File analyzed -> testBlockName: {testBlockName} testStatus: {testStatus}");
                var orgFileName = Path.GetFileName(iniFile);
                // A block missing header_1 or header_2 makes CheckMinAgeIsOk throw through
                // HandleError, ending the whole extraction rather than skipping the file.
                if (SuppressCheckMinAge ||
                    CheckMinAgeIsOk(iniData, isError: true))
                {
                    if (!testBlocksInFiles.ContainsKey(testBlockName)) // first data part found
                    {
                        testBlocksInFiles[testBlockName] = iniData;
                        mapTestBlockName2IniFileName.Add(testBlockName, orgFileName);
                    }
                    else if (CheckTestBlockIsNewer(testBlocksInFiles[testBlockName], iniData)) 
                        // latest takes precedence
                    {
                        this.LogInfo("TestBlock is newer than previous: " + testBlockName);

                        testBlocksInFiles[testBlockName] = iniData;
                        // Remove then Add keeps the name mapped to the file of the block now
                        // stored.
                        mapTestBlockName2IniFileName.Remove(testBlockName);
                        mapTestBlockName2IniFileName.Add(testBlockName, orgFileName);
                    }
                }
                else
                {
                    this.LogInfo($"TestBlock {testBlockName}: min data error age ({_minDateTimeAgeError.Days} days) failed for {orgFileName}");
                }
            }
        }
    }

    /// <summary>
    /// check if the TestBlock is for the right SozutoSilNumber (QVID)
    /// </summary>
    public bool CheckSerialNumber(KeyValuePair<string, IniData> block, SerialNumberModel snToCheck)
    {
        var iniData = block.Value;

        if (!iniData.Sections.ContainsSection(SectionQvid))
        {
            this.LogError("ProtocolCheckRunnerBase_SerialNumberMissingSection", new[] { SectionQvid });
            return false;
        }

        var qvidInIni = iniData.Sections[SectionQvid]["value"];
        // note some of the SerialNumbers  e.g. "HL170304KV" within the household part are written like "HL17030iKV" in the data file qvid SozutoSilnummer
        var snToCheck1 = $"/{snToCheck.GetValueMinLength6()}/";
        // A substring test on the value wrapped in slashes: if GetValueMinLength6 gives 123456, a
        // QVID value like A/123456/B passes, while one holding only 1234567 fails.
        if (!qvidInIni.Contains(snToCheck1))
        {
            this.LogError("ProtocolCheckRunnerBase_SerialNumberMissingValue", new[] { qvidInIni, block.Key });
            return false;
        }

        return true;
    }

    /// <summary>
    /// Stops at the first failing block, so only its error is logged; an empty dictionary passes.
    /// </summary>
    public bool CheckSerialNumber(Dictionary<string, IniData> testBlocks, SerialNumberModel snToCheck)
    {
        foreach (var block in testBlocks)
        {
            if (!CheckSerialNumber(block, snToCheck))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Fails when header_10 or header_11 is missing (testStatus then stays Invalid), when the
    /// dictionary key differs from the header_10 name in any character or case, or when the status
    /// is not Passed.
    /// </summary>
    protected bool AnalyzeTestBlockStatus(
        KeyValuePair<string, IniData> block,
        out TestStatus testStatus)
    {
        var iniData = block.Value;
        var testBlockName = block.Key;

        var status = AnalyzeIniData(iniData, out var blockNameFromFile, out testStatus);
        if (!status)
        {
            this.LogError("ProtocolCheckRunnerBase_MissingHeader10", new[] { testBlockName });
            return false;
        }

        if (!testBlockName.Equals(blockNameFromFile))
        {
            this.LogError("ProtocolCheckRunnerBase_Header10DataMismatch", new[] { blockNameFromFile, testBlockName });
            return false;
        }

        var iniDataOk = testStatus == TestStatus.Passed;
        if (!iniDataOk)
        {
            this.LogError("ProtocolCheckRunnerBase_IniDataSuccess", new[] { iniDataOk.ToString(), testBlockName, testStatus.ToString() });
            return false;
        }

        this.LogInfo($"iniData success: {iniDataOk} testBlockName: {testBlockName} testStatus: {testStatus}");

        return true;
    }

    /// <summary>
    /// Records each status up to and including the first failing block, then stops, so later blocks
    /// are absent from testStatusDict.
    /// </summary>
    protected bool AnalyzeTestBlockStatus(
        Dictionary<string, IniData> testBlocks, 
        out Dictionary<string, TestStatus> testStatusDict)
    {
        testStatusDict = new Dictionary<string, TestStatus>();
        foreach (var block in testBlocks)
        {
            var result = AnalyzeTestBlockStatus(block, out var testStatus);
            testStatusDict.Add(block.Key, testStatus);

            if (!result)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Age is ReferenceDateTime minus the block's header time and passes when at most the chosen
    /// limit; a timestamp after ReferenceDateTime gives a negative age and passes.
    /// </summary>
    protected bool CheckMinAgeIsOk(IniData iniData, bool isError = false)
    {
        bool dateTimeOk = GetDateTimeOfTestBlock(iniData, out DateTime dateTime);

        return dateTimeOk && ReferenceDateTime.Subtract(dateTime) <= (isError ? _minDateTimeAgeError : _minDateTimeAgeWarning);
    }

    /// <summary>
    /// Matches each block to a TestBlockInfo by TestBlockIdFull ignoring case, sorts by TestOrder,
    /// and fails if a higher order carries an earlier timestamp than a lower one. Unknown blocks
    /// are warned about and left out; an unreadable timestamp fails at once and its name is
    /// returned.
    /// </summary>
    protected bool AnalyzeTestBlockOrder(
        Dictionary<string, IniData> testBlocks,
        out string testBlockNameError)
    {
        testBlockNameError = string.Empty;

        var list = new List<(int testOrder, string testBlockName, DateTime dateTime)>();
        foreach (var block in testBlocks)
        {
            var testBlockName = block.Key;

            var testBlockInfo = _testBlockInfos.FirstOrDefault(x =>
                string.Compare(x.TestBlockIdFull, testBlockName, StringComparison.InvariantCultureIgnoreCase) == 0);
            if (testBlockInfo == null)
            {
                this.LogWarn("ProtocolCheckRunnerBase_UnknownTestBlock", new[] { testBlockName });
                continue;
            }

            if (!GetDateTimeOfTestBlock(block.Value, out var dateTime))
            {
                testBlockNameError = testBlockName;
                this.LogError("ProtocolCheckRunnerBase_MissingTimeStampTestBlock", new[] { testBlockNameError });
                return false;
            }

            // A null TestOrder becomes 0, and 0 exempts the block from every comparison below.
            list.Add((testBlockInfo.TestOrder.GetValueOrDefault(), testBlockName, dateTime));
        }

        list.Sort((x, y) => x.testOrder.CompareTo(y.testOrder));

        for (var i = 0; i < list.Count - 1; i++)
        {
            for (var j = i + 1; j < list.Count; j++)
            {
                var blockI = list[i];
                var blockJ = list[j];

                if (blockI.testOrder == 0 || blockJ.testOrder == 0)
                {
                    continue;
                }

                if (blockI.testOrder == blockJ.testOrder)
                {
                    continue;
                }

                // Here blockJ's order is higher, since the list is sorted and equal orders were
                // skipped; order 1 at 10:00 and order 2 at 09:30 fails naming the order 2 block,
                // while equal stamps pass.
                if (blockJ.dateTime >= blockI.dateTime)
                {
                    continue;
                }

                testBlockNameError = blockJ.testBlockName;
                this.LogError("ProtocolCheckRunnerBase_WrongOrderTestBlock", new[] { testBlockNameError });
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Collects each block's values from component sections whose shortname is in _componentKeys,
    /// then per key takes the first block holding it as reference and fails if a later block holds
    /// a different non-empty value. Blocks lacking the key are ignored: SN_Housing X1 in A, missing
    /// in B, X2 in C fails on C. All mismatches are logged before returning.
    /// </summary>
    protected bool AnalyzeTestBlockComponents(Dictionary<string, IniData> testBlocks)
    {
        var dictionLevel1 = new Dictionary<string, Dictionary<string, string>>();

        foreach (var blockLevel1 in testBlocks)
        {
            var iniData = blockLevel1.Value;
            var blockName = blockLevel1.Key;

            this.LogInfo($"Analyzing Block: {blockName} .....");

            var dictionLevel2 = new Dictionary<string, string>();

            for (var i = 0; i < MaxComponentBlocks; i++)
            {
                var blockNum = $"{ComponentHeaderPrefix}{i + 1}";
                if (iniData.Sections.ContainsSection(blockNum))
                {
                    var keyDataColl = iniData[blockNum];
                    // shortname is the same on every pass, so each section adds at most one entry.
                    foreach (var key in _componentKeys)
                    {
                        var shortname = keyDataColl["shortname"];
                        var valueVal = keyDataColl["value"];
                        if (!string.IsNullOrEmpty(shortname) && shortname.Equals(key))
                        {
                            // Add throws ArgumentException if two sections of one block carry the
                            // same matching shortname.
                            dictionLevel2.Add(shortname, valueVal);
                        }
                    }
                }
                else
                {
                    this.LogInfo($"Not Found {blockNum} let's break here.");
                    break;
                }
            }

            dictionLevel1.Add(blockName, dictionLevel2);
        }

        // printing has to be seperately coded.
        foreach (var pairLvel1 in dictionLevel1)
        {
            var dataBlockName = pairLvel1.Key;
            foreach (var pairLevel2 in pairLvel1.Value)
            {
                this.LogInfo($"{dataBlockName} => {pairLevel2.Key} => {pairLevel2.Value}");
            }
        }

        var result = false;

        foreach (var componentKey in _componentKeys)
        {
            bool componentAvailable = false;
            string compareComponent = string.Empty;
            foreach (var pair in dictionLevel1)
            {
                var blockName = pair.Key;
                var isTryGetValueSucceeded = TryGetComponentKeyAndValue(componentKey, pair.Value, out var valueVal);

                // Until a block holding the key is found, each block becomes the candidate
                // reference, and one without the key leaves compareComponent null.
                if (!componentAvailable)
                {
                    componentAvailable = isTryGetValueSucceeded;
                    compareComponent = valueVal;
                    continue;
                }

                if (!isTryGetValueSucceeded)
                    continue;

                if (componentAvailable != isTryGetValueSucceeded)
                {
                    this.LogInfo(
                        $"{componentKey} => {blockName} is available={isTryGetValueSucceeded} but in previous TestBlock available={componentAvailable}");
                    result = true;
                }

                // An empty later value is not compared; an empty reference value makes any later
                // non-empty value a mismatch.
                if (!string.IsNullOrEmpty(valueVal) &&
                    !valueVal.Equals(compareComponent))
                {
                    this.LogError("ProtocolCheckRunnerBase_SerialNumberChanged", new[] { blockName, componentKey, compareComponent, valueVal });
                    result = true;
                }
            }
        }

        return !result;
    }

    private static bool TryGetComponentKeyAndValue(string componentKey, Dictionary<string, string> dataDictionary, out string valueVal)
    {
        return dataDictionary.TryGetValue(componentKey, out valueVal);
    }

    /// <summary>
    /// True only when both timestamps are readable and the new one is strictly later, so equal
    /// stamps keep the stored block.
    /// </summary>
    protected bool CheckTestBlockIsNewer(IniData oldIniData, IniData newIniData)
    {
        var isDateTimeOldOk = GetDateTimeOfTestBlock(oldIniData, out DateTime dateTimeOld);
        if (!isDateTimeOldOk)
            return false;

        var isDateTimeNewOk = GetDateTimeOfTestBlock(newIniData, out DateTime dateTimeNew);
        if (!isDateTimeNewOk)
            return false;

        //take newer test block it is higher sorted !
        return dateTimeNew > dateTimeOld;
    }

    /// <summary>
    /// Joins the header_1 and header_2 values with a space and parses them with Convert.ToDateTime,
    /// which uses the current culture and throws FormatException on unreadable text. A missing
    /// header goes to HandleError, which in this class throws, before any parsing.
    /// </summary>
    protected bool GetDateTimeOfTestBlock(
        IniData iniData,
        out DateTime dateTime)
    {
        dateTime = DateTime.MinValue;
        if (!iniData.Sections.ContainsSection("header_1"))
        {
            HandleError("GetDateTimeOfTestBlock missing header_1");
            return false;
        }

        var date = iniData.Sections["header_1"]["value"]; //Date
        if (!iniData.Sections.ContainsSection("header_2"))
        {
            HandleError("GetDateTimeOfTestBlock missing header_2");
            return false;
        }

        var time = iniData.Sections["header_2"]["value"]; //Time
        var dateString = date + " " + time;
        dateTime = Convert.ToDateTime(dateString);

        return true;
    }

    /// <summary>
    /// Returns false with status Invalid if header_10 or header_11 is missing; testBlockName is
    /// already set when only header_11 is missing.
    /// </summary>
    protected bool AnalyzeIniData( 
        IniData iniData,
        out string? testBlockName,
        out TestStatus testStatus)
    {
        testBlockName = null; //for compiler warning
        testStatus = TestStatus.Invalid;

        if (!iniData.Sections.ContainsSection("header_10"))
        {
            this.LogInfo("AnalyzeIniData missing header_10");
            return false;
        }

        testBlockName = iniData["header_10"]["value"]; //testBlockName

        if (!iniData.Sections.ContainsSection("header_11"))
        {
            this.LogInfo("AnalyzeIniData missing header_11");
            return false;
        }

        // Parsing ignores case and accepts numeric text; on failure the status becomes
        // default(TestStatus) and the method still returns true.
        var isTestStatus = Enum.TryParse(iniData["header_11"]["value"], true, out TestStatus iniDataResult);
        if (!isTestStatus)
        {
            this.LogWarn($"Could not convert {iniData["header_11"]["value"]} to TestStatus Enum. TestStatus will be Set to default value ({iniDataResult}).");
        }
        testStatus = iniDataResult;

        this.LogInfo($"{testBlockName}={testStatus}");

        return true;
    }

    /// <summary>
    /// Returns true without a dialog when the flag is false; otherwise shows an OK/Cancel message
    /// naming the warning limit in days and returns true only for the affirmative answer.
    /// </summary>
    protected bool ConditinalShowWarningMinAgeReached(bool warnLevelMinAgeReached)
    {
        //showing warning if 'Min-Age' is reached.
        if (warnLevelMinAgeReached)
        {
            var messageResult = UILink.ShowUserMessage(
                string.Format(
                    CALREFEN.Babel.StringExtensions.Localize("TcTaskProtocolCheck_WarningValidity{0}"),
                    _minDateTimeAgeWarning.Days),
                CALREFEN.Babel.StringExtensions.Localize("TcTaskProtocolCheck_WarningValidityHint"),
                MessageDialogStyle.Affirmative,
                UserMessageType.OkCancel,
                new[] { "TcTaskProtocolCheck_KnownReason", "TcTaskProtocolCheck_UnknownReason" });

            if (messageResult != MessageDialogResult.Affirmative)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Logs at info level and always throws ProtocolCheckException, so GetDateTimeOfTestBlock and
    /// the checks built on it pass that exception to their callers.
    /// </summary>
    public override void HandleError(string msg)
    {
        this.LogInfo(msg);

        throw new ProtocolCheckException(msg);
    }

    /// <summary>
    /// Skips names ending in _M, then gathers every block lacking header_3 and every id differing
    /// by ordinal comparison. Missing ids are reported first and hide mismatches: with A holding
    /// 100 against 200 and B lacking header_3, only B is logged. An empty dictionary passes.
    /// </summary>
    protected bool IsEqualToOrderID (Dictionary<string, IniData> testBlocks, string orderIDToCheck)
    {
        var missingOrderID = string.Empty;
        var wrongOrderID = string.Empty;

        foreach (var block in testBlocks)
        {
            if(block.Key.EndsWith("_M"))
            {
                // step only for handling the DeliveryTest
                this.LogWarn($"Order id will not be checked for test block '{block.Key}'");
                continue;
            }      


            var iniData = block.Value;

            if(!iniData.Sections.ContainsSection(SectionOrderID))
            {
                missingOrderID = missingOrderID + "\nTestBlock=" + block.Key;
                continue;
            }

            var orderID = iniData.Sections[SectionOrderID]["value"];
            if(orderID != orderIDToCheck)
            {
                wrongOrderID = wrongOrderID + "\nOrderID = " + orderID + ", TestBlock = " + block.Key;
            }

        }

        if(missingOrderID != string.Empty)
        {
            this.LogError("ErrorMessageMissingID", new[] { SectionOrderID, missingOrderID });
            return false;
        }
        else if(wrongOrderID != string.Empty)
        {
            this.LogError("ErrorMessageWrongID", new[] { orderIDToCheck, wrongOrderID });
            return false;
        }

        return true;
    }

    #endregion
}
