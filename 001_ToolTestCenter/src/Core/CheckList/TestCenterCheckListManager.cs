/*
 * Finds the check list or setup list workbook for a test block and reads its rows into
 * CheckListItem objects. Both public TryGet methods store the two test block ids in fields and
 * then run the same chain of steps. The chain is IsInputValid, then IsCheckListDirectoryValid,
 * which resolves the device and test block folders into fields, then IsSetupListDirectoryValid for
 * setup lists only, then TryGetXlsxFullName and PopulateXlsxListItems. A missing folder or file
 * ends the chain with a null return and an empty item list. Two candidates where one is expected,
 * or a non-integer id, throws CheckListException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using OfficeOpenXml;
using CALREFEN.Babel;
using CALREFEN.Common.IO;
using Tool.TestCenter.Core.FileInfo32;
using Tool.TestCenter.Core.Logging;

namespace Tool.TestCenter.Core.CheckList
{
    public class TestCenterCheckListManager
    {
        private readonly string _checkListRootPath;
        /// <summary>
        /// These path fields are set by IsCheckListDirectoryValid and, for the setup folder, by
        /// IsSetupListDirectoryValid, and later steps of the same call read them. Every call
        /// rewrites them, so calls on one instance must not overlap.
        /// </summary>
        private string _checkListDevicePath;
        private string _checkListTestBlockPath;
        private string _setupListPath;

        private readonly string _keyCheckListRootPath;
        private string _testBlockIdFull;
        private string _testBlockIdShort;

        private static string DefaultContext => "TestCenterCheckListManager";

        /// <summary>
        /// These are one-based EPPlus column indexes: ids are read from column A and texts from
        /// column B.
        /// </summary>
        private const int ColIdxId = 1;
        private const int ColIdxText = 2;

        /// <summary>
        /// This is the prefix of the setup subfolder searched inside the test block folder, so
        /// 'Setup' and 'Setup_v2' both match.
        /// </summary>
        private const string SetupFolderName = "Setup";

        public TestCenterCheckListManager(string checkListRootPath, string keyCheckListRootPath)
        {
            _checkListRootPath = checkListRootPath;
            _keyCheckListRootPath = keyCheckListRootPath;
        }


        /// <summary>
        /// Returns the full path of the single workbook in the test block's setup subfolder, or
        /// null with items empty when any step fails. Ambiguous folders or files throw
        /// CheckListException.
        /// </summary>
        public string TryGetSetupListByTestBlockId(string testBlockIdFull,
            string testBlockIdShort,
            out List<CheckListItem> items)
        {
            items = new List<CheckListItem>();

            _testBlockIdFull = testBlockIdFull;
            _testBlockIdShort = testBlockIdShort;

            if (!IsInputValid("TcTaskCheckList_Message_NoSetupListFound"))
                return null;

            if (!IsCheckListDirectoryValid())
                return null;

            // This step must follow IsCheckListDirectoryValid, which sets the test block folder it
            // searches in.
            if (!IsSetupListDirectoryValid())
                return null;

            if (!TryGetXlsxFullName(_setupListPath, out var xlsxFullName))
                return null;

            if (!PopulateXlsxListItems(xlsxFullName, out items))
                return null;

            return xlsxFullName;
        }

        /// <summary>
        /// Returns the full path of the single workbook directly inside the test block folder, or
        /// null with items empty when a step fails. Ambiguities throw CheckListException.
        /// </summary>
        public string TryGetCheckListByTestBlockId(string testBlockIdFull,
            string testBlockIdShort,
            out List<CheckListItem> items)

        {
            items = new List<CheckListItem>();

            _testBlockIdFull = testBlockIdFull;
            _testBlockIdShort = testBlockIdShort;

            if (!IsInputValid("TcTaskCheckList_Message_NoCheckListFound{0}"))
                return null;

            if (!IsCheckListDirectoryValid())
                return null;

            if (!TryGetXlsxFullName(_checkListTestBlockPath, out var xlsxFullName))
                return null;

            if (!PopulateXlsxListItems(xlsxFullName, out items))
                return null;

            return xlsxFullName;
        }

        private bool IsInputValid(string errorMessage)
        {
            if (_testBlockIdFull == null || _testBlockIdShort == null)
            {
                // The localized message is formatted with the full id as its one argument, and
                // that id may itself be null here.
                LogWarn(string.Format(errorMessage.Localize(), _testBlockIdFull));

                return false;
            }

            return true;
        }

        private bool IsSetupListDirectoryValid()
        {
            // The pattern 'Setup*' matches subfolders whose names start with that prefix, and
            // exactly one is accepted.
            var setUpLists = Directory.GetDirectories(_checkListTestBlockPath, SetupFolderName + "*");
            if (setUpLists.Length == 0)
            {
                LogInfo($"No directory found beginning with '{SetupFolderName}' in '{_checkListTestBlockPath}'");
                return false;
            }
            if (setUpLists.Length > 1)
            {
                throw new CheckListException(string.Format("CheckListMultipleFoldersFound".Localize(),
                    SetupFolderName, _checkListTestBlockPath));
            }

            _setupListPath = setUpLists[0];

            return true;
        }

        private bool IsCheckListDirectoryValid()
        {
            if (!Directory.Exists(_checkListRootPath))
            {
                LogWarn(string.Format("ChecklistRootDirNotFound{0}{1}".Localize(), _checkListRootPath, _keyCheckListRootPath));
                return false;
            }

            // The device name included in the test block directory has to be used also
            // in the check list's directory name, thus e.g. the SAP article number will not
            // be taken into account.
            var deviceIdEnd = _testBlockIdFull.IndexOf('_');

            // For example, 'ABC_123_X' gives 'ABC'. An id without '_', or one starting with '_',
            // is used whole.
            var deviceId = deviceIdEnd > 0
                ? _testBlockIdFull[..deviceIdEnd]
                : _testBlockIdFull;

            // Exactly one device folder beginning with the device id is allowed. None logs a
            // warning and returns false; several throw.
            var checkListsForDevice = Directory.GetDirectories(_checkListRootPath, deviceId + "*");
            if (checkListsForDevice.Length == 0)
            {
                LogWarn($"No directory found beginning with '{deviceId}' in '{_checkListRootPath}'");
                return false;
            }

            if (checkListsForDevice.Length > 1)
            {
                throw new CheckListException(string.Format("CheckListMultipleFoldersFound".Localize(),
                    deviceId, _checkListRootPath));
            }

            // From here on, the short test block id is the search prefix within the device folder.
            deviceId = _testBlockIdShort;
            _checkListDevicePath = checkListsForDevice[0];

            var checkListsForTestBlock = Directory.GetDirectories(_checkListDevicePath, deviceId + "*");
            if (checkListsForTestBlock.Length == 0)
                return false;

            _checkListTestBlockPath = null;
            var testBlockDeviceIdStart = Path.Combine(_checkListDevicePath, deviceId);
            foreach (var checkListForTestBlock in checkListsForTestBlock)
            {
                // The rest of the folder name after the short id must be empty or start with a
                // non-letter. So short id 'TB' accepts 'TB' and 'TB_2' but rejects 'TBX'. Umlauts
                // and ß count as letters, and the match ignores case.
                var pathWithoutTestBlockId = checkListForTestBlock[testBlockDeviceIdStart.Length..];
                if (pathWithoutTestBlockId.Length == 0
                    || Regex.Match(pathWithoutTestBlockId, @"(?i)^[^A-ZÄÖÜß].*").Success)
                {
                    // A second accepted folder makes the choice ambiguous, so it throws.
                    if (!string.IsNullOrEmpty(_checkListTestBlockPath))
                    {
                        throw new CheckListException(string.Format("CheckListMultipleFoldersFound".Localize(),
                            deviceId, _checkListDevicePath));
                    }

                    _checkListTestBlockPath = checkListForTestBlock;
                }
            }

            if (_checkListTestBlockPath == null)
                return false;

            return true;
        }

        [SuppressMessage("Performance", "CA1822:Member als statisch markieren", Justification = "<Occurred>")]
        private bool TryGetXlsxFullName(string path, out string xlsxFullName)
        {
            xlsxFullName = null;

            // Lists the top-level .xlsx files and drops hidden ones before they are counted.
            var xlsxFileList =
                FastFileInfo.EnumerateFiles(path, "*.xlsx", SearchOption.TopDirectoryOnly)
                    .Where(x => (x.Attributes & FileAttributes.Hidden) == 0)
                    .ToArray();

            // No workbook returns false without logging; more than one throws.
            if (xlsxFileList.Length == 0)
            {
                return false;
            }

            if (xlsxFileList.Length > 1) throw new CheckListException(string.Format("CheckListMultipleXLSFound".Localize(), path));

            xlsxFullName = xlsxFileList[0].FullName;
            return true;
        }


        [SuppressMessage("Performance", "CA1822:Member als statisch markieren", Justification = "<Occurred>")]
        private bool PopulateXlsxListItems(string xlsxFullName, out List<CheckListItem> items)
        {
            items = new List<CheckListItem>();

            var xlsxFileInfo = new FileInfo(xlsxFullName);
            using (var xlsxPackage = new ExcelPackage(xlsxFileInfo))
            {
                // Rows come only from the worksheet named 'Tabelle1'. A missing sheet, or one with
                // no used cells (null Dimension), is logged and rejected.
                var worksheet = xlsxPackage.Workbook.Worksheets["Tabelle1"];
                if (worksheet?.Dimension == null)
                {
                    LogWarn($"CheckList filename= {xlsxFileInfo.Name}; worksheet 'Tabelle1' not found or empty");
                    return false;
                }

                // Row 1 is a header, so rows are read from 2 up to the last used row.
                for (var rowIdx = 2; rowIdx <= worksheet.Dimension.End.Row; rowIdx++)
                {
                    var cell = worksheet.Cells[rowIdx, ColIdxId];

                    // The first row whose id cell is null or an empty string ends the list, so
                    // rows after a gap are ignored even if they are filled.
                    if (cell.Value == null || cell.Value is string value && string.IsNullOrEmpty(value))
                    {
                        // empty row found, stop parsing xlsx file
                        break;
                    }

                    // The id cell's text must parse as an int. For example, '12' passes, but
                    // '12.5' or 'A' aborts the whole read with CheckListException.
                    if (!int.TryParse(cell.Value.ToString(), out var id))
                    {
                        var msg = $"CheckList filename= {xlsxFileInfo.Name}; Id not valid, rowIndex= {rowIdx}, cell= {cell.ToString()}";
                        items = new List<CheckListItem>();
                        throw new CheckListException(msg);
                    }

                    var cellText = worksheet.Cells[rowIdx, ColIdxText];

                    // The image is expected next to the workbook as '<id>.png', so id 7 gives
                    // '7.png' in the workbook's folder. FileNameImage stays null when that file is
                    // absent.
                    var fileNameImage = xlsxFileInfo.DirectoryName != null
                        ? Path.Combine(xlsxFileInfo.DirectoryName, $"{id}.png")
                        : $"{id}.png";
                    var fileImage = CalrefenFile.Exists(fileNameImage) ? fileNameImage : null;

                    var item = new CheckListItem(id, cellText.Value?.ToString(), fileImage);
                    items.Add(item);
                }
            }

            return true;
        }

        private static void LogWarn(string message, string context = null)
        {
            context ??= DefaultContext;
            TcLog4NetWrapper.LogWarn(message, context);
        }

        private static void LogInfo(string message, string context = null)
        {
            context ??= DefaultContext;
            TcLog4NetWrapper.LogInfo(message, context);
        }

        private static void LogError(string message, string context = null)
        {
            context ??= DefaultContext;
            TcLog4NetWrapper.LogError(message, context);
        }
    }
}
