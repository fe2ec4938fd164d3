/*
 * Loads the worksheets of a test specification workbook into a cache of trimmed string grids keyed
 * by worksheet name, then answers queries about material numbers, test blocks, components,
 * equipment and parameter values from that cache. The workbook is either a plain .xlsx file or a
 * .zip/.tcsf archive holding exactly one password-protected .xlsx entry. ReadSheets must run for a
 * file before any query: most queries read the cached grids directly, while GetTestSpecParameters
 * and GetTestSpecColumns call ReadSheets again with the stored path to add sheets not yet cached.
 * Every grid query first finds the header row, which is the first row with a non-empty cell in
 * column 0, and maps header names to column indices. It then scans the rows below that header row,
 * and most failures come back to the caller as TestRunnerException carrying only the original
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Core;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Tests;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow;

namespace Tool.TestCenter.Core.Excel
{
    /// <summary>
    /// Represents the test center excel sheet manager.
    /// </summary>
    /// <seealso cref="Tool.TestCenter.Core.ConfigData.ITestSpecDataProvider" />
    public class TestCenterExcelSheetManager : ITestSpecDataProvider
    {
        #region FIELDS AND PROPERTIES

        /// <summary>
        /// The column name material no
        /// </summary>
        private const string _colNameMatNo = "MatNo";

        /// <summary>
        /// The column name configuration
        /// </summary>
        private const string _colNameConfiguration = "Configuration";

        /// <summary>
        /// The column name test mode
        /// </summary>
        private const string _colNameTestMode = "TestMode";

        /// <summary>
        /// The column name test order
        /// </summary>
        private const string _colNameTestOrder = "TestOrder";
        /// <summary>
        /// TestBlock holds the test block id of a setup row; a row whose TestBlock cell is empty
        /// yields no TestBlockInfo.
        /// </summary>
        private const string _colNameTestBlock = "TestBlock";
        private const string _colNameTestBlockName = "TestBlockName";
        private const string _colNameTestConfig = "TestConfig";
        private const string _colNameClearName = "ClearName";
        /// <summary>
        /// The lead material number column is Component_0 when GetTestSpecVersion returns more than
        /// 100, and LeadMatNo otherwise; the same Component_0 column is also the first slot read by
        /// the component scan.
        /// </summary>
        private const string _colNameLeadMatNo = "Component_0";
        private const string _colNameLeadMatNoLegacy = "LeadMatNo";


        /// <summary>
        /// The column name system type
        /// </summary>
        private const string _colNameSystemType = "TestType";
        /// <summary>
        /// The test type column is TestType for versions above 100 and SystemType for version 100
        /// or below.
        /// </summary>
        private const string _colNameSystemTypeLegacy = "SystemType";
        private const string _colNameProfile = "Profile";
        private const string _colNameSpec = "SpecName";
        private const string _colNamePackageLabel = "PackageLabel";
        private const string _colNameOpticalUnit = "Optical_unit";
        /// <summary>
        /// PrintSerialPattern is optional: when the setup sheet has no such header, TestBlockInfo
        /// gets an empty serial pattern instead of a lookup failure.
        /// </summary>
        private const string _colPrintSerialPattern = "PrintSerialPattern";

        /// <summary>
        /// The work sheet name setup
        /// </summary>
        private const string _workSheetNameSetup = "setup";
        /// <summary>
        /// The work sheet name param
        /// </summary>
        private const string _workSheetNameParam = "param";
        /// <summary>
        /// The work sheet name note
        /// </summary>
        private const string _workSheetNameNote = "note";

        /// <summary>
        /// The work sheet name max
        /// </summary>
        private const string _workSheetNameMax = "max";
        /// <summary>
        /// The work sheet name min
        /// </summary>
        private const string _workSheetNameMin = "min";
        /// <summary>
        /// The work sheet name decpl
        /// </summary>
        private const string _workSheetNameDecpl = "decpl";

        /// <summary>
        /// The maximum test case postfix count
        /// </summary>
        private const int _maxTestCasePostfixCount = 20;

        /// <summary>
        /// The known work sheet name list
        /// </summary>
        private readonly string[] _knownWorkSheetNameList = [_workSheetNameSetup, _workSheetNameNote, _workSheetNameParam, _workSheetNameMax, _workSheetNameMin, _workSheetNameDecpl];

        /// <summary>
        /// The is excel sheet zipped and encrypted
        /// </summary>
        private bool _isExcelSheetZippedAndEncrypted;

        /// <summary>
        /// The work sheet list test spec parameters default
        /// </summary>
        private string[] _workSheetListTestSpecParamsDefault = [_workSheetNameParam, _workSheetNameMax, _workSheetNameMin, _workSheetNameDecpl];

        /// <summary>
        /// The password zip
        /// </summary>
        public string PasswordZip { get; set; }

        /// <summary>
        /// Gets the path2 excel sheet.
        /// </summary>
        /// <value>
        /// The path2 excel sheet.
        /// </value>
        public string Path2ExcelSheet { get; private set; }

        /// <summary>
        /// The dictionary with cells from given work sheets
        /// </summary>
        private readonly Dictionary<string, string[,]> _dictSheetCells = new Dictionary<string, string[,]>();

        #endregion FIELDS AND PROPERTIES

        #region CONSTRUCTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="TestCenterExcelSheetManager"/> class.
        /// </summary>
        public TestCenterExcelSheetManager()
        {
            // The password is only passed on when ReadSheets sees a path ending in .zip or .tcsf.
            // For any other path GetMemoryStreamFromExcelFile receives null and reads the file as
            // a plain workbook.
            this.PasswordZip = "<ZIP_PASSWORD>";
        }

        #endregion CONSTRUCTOR

        #region PUBLIC API

        /// <summary>
        /// Reads the sheets.
        /// </summary>
        /// <param name="path2ExcelSheet">The path2 excel sheet.</param>
        /// <param name="workSheetNames">The work sheet names.</param>
        /// <exception cref="Tool.TestCenter.Tests.TestRunnerException">Data spec not found: " + path2ExcelSheet</exception>
        public void ReadSheets(string path2ExcelSheet, string[] workSheetNames = null)
        {
            // A null list means the six known sheets: setup, note, param, max, min and decpl. An
            // explicit list may name any sheet, and only sheets named in it are cached.
            var sheetNames = workSheetNames ?? _knownWorkSheetNameList;

            // The path comparison ignores case, so the same path in different casing keeps the
            // cache. On the first call Path2ExcelSheet is null, so Compare returns non-zero for
            // any non-null path and this branch runs.
            if (string.Compare(this.Path2ExcelSheet, path2ExcelSheet, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                // Reset old data if new file suddenly is used.
                this._dictSheetCells.Clear();
                // The path is cleared before the existence check. If the file then proves missing,
                // no stale path is left, and a later call with the old path compares unequal and
                // reloads from scratch.
                this.Path2ExcelSheet = null;

                // The extension check ignores case and decides whether the password is applied.
                this._isExcelSheetZippedAndEncrypted = path2ExcelSheet.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase) || path2ExcelSheet.EndsWith(".tcsf", StringComparison.InvariantCultureIgnoreCase);

                // Throwing here leaves the cache empty and Path2ExcelSheet null, so later queries
                // find no sheets.
                if (!CalrefenFile.Exists(path2ExcelSheet))
                {
                    throw new TestRunnerException("Data spec not found: " + path2ExcelSheet);
                }

                // The path is stored only after the file is known to exist; it drives the password
                // choice and later reloads.
                this.Path2ExcelSheet = path2ExcelSheet;
            }

            // The workbook is opened only when at least one requested sheet is missing from the
            // cache. A requested name that the workbook lacks never becomes cached, so every later
            // call asking for it opens the file again.
            if (sheetNames.Any(x => !this._dictSheetCells.ContainsKey(x)))
            {
                // The stream is declared outside the try so the finally block can close it even if
                // opening or parsing throws.
                MemoryStream ms = null;
                try
                {
                    // Returns the decrypted workbook bytes for .zip/.tcsf paths or the raw file
                    // bytes otherwise.
                    ms = this.GetMemoryStreamFromExcelFile();

                    // The using declaration disposes the package at the end of the try block,
                    // before the finally block closes the stream.
                    using var package = new ExcelPackage(ms);
                    foreach (var ws in package.Workbook.Worksheets)
                    {
                        // Sheets already cached are not read again, so new sheets are added next
                        // to existing entries. Contains here is case-sensitive, so a worksheet
                        // named "Setup" is not taken for "setup".
                        if (!this._dictSheetCells.ContainsKey(ws.Name) && sheetNames.Contains(ws.Name))
                        {
                            // Dimension.End is the 1-based last used row and column, so the grid
                            // always starts at A1. Leading empty rows and columns are therefore
                            // kept as empty strings.
                            var cells = new string[ws.Dimension.End.Row, ws.Dimension.End.Column];

                            for (int r = 0; r < ws.Dimension.End.Row; r++)
                            {
                                for (int c = 0; c < ws.Dimension.End.Column; c++)
                                {
                                    // Worksheet cells are 1-based while the grid is 0-based, so
                                    // grid [r, c] holds Cells[r+1, c+1]. Empty cells become an
                                    // empty string, never null, so later Equals and IsNullOrEmpty
                                    // calls on cells never see null. Other values are stored as
                                    // their trimmed ToString text.
                                    cells[r, c] = ws.Cells[r + 1, c + 1].Value?.ToString().Trim() ?? string.Empty;
                                }
                            }
                            this._dictSheetCells.Add(ws.Name, cells);
                        }
                    }
                }
                finally
                {
                    // Closing here releases the in-memory workbook bytes whether reading succeeded
                    // or threw.
                    ms?.Close();
                }
            }
        }

        /// <summary>
        /// Gets the cells.
        /// </summary>
        /// <param name="workSheetName">Name of the work sheet.</param>
        /// <returns>cell collection</returns>
        public string[,] GetCells(string workSheetName)
        {
            // The cached array itself is returned, so changes a caller makes to it are seen by
            // every later query on that sheet.
            if (this._dictSheetCells.ContainsKey(workSheetName))
            {
                return this._dictSheetCells[workSheetName];
            }

            // Null means the sheet was not requested, not present in the workbook, or ReadSheets
            // has not run for the current file.
            return null;
        }

        /// <summary>
        /// Gets the test case names by spc material number.
        /// </summary>
        /// <param name="matNoFilter">The mat no filter.</param>
        /// <param name="testBlockFilter">The test block filter.</param>
        /// <returns>test case names</returns>
        /// <exception cref="Tool.TestCenter.Tests.TestRunnerException"></exception>
        public List<string> GetTestCaseNamesBySpcMaterialNumber(string matNoFilter, string testBlockFilter)
        {
            // An empty list is returned when no enabled row matches; TC_ columns with empty cells
            // add nothing.
            var list = new List<string>();
            try
            {
                // This needs the setup sheet already cached by ReadSheets; otherwise the indexer
                // throws KeyNotFoundException, which the catch below turns into
                // TestRunnerException.
                var setupCells = this._dictSheetCells[_workSheetNameSetup];
                var headerIdx = FindHeaderIdxAndCreateHeaderMap(setupCells, 0);
                var headerMap = headerIdx.HeaderMap;
                int index = -1;
                // MatNo, TestBlock and TestConfig are required here; a missing header throws
                // KeyNotFoundException.
                int indexMatNo = headerMap[_colNameMatNo];
                int indexTestBlock = headerMap[_colNameTestBlock];
                int columnIndexConfigMask = headerMap[_colNameTestConfig];
                for (int r = headerIdx.HeaderIdx + 1; r < setupCells.GetLength(0); r++)
                {
                    var rowMatNo = setupCells[r, indexMatNo];
                    var rowTestBlock = setupCells[r, indexTestBlock];
                    // The TestConfig cell is parsed as an unsigned number; an empty or non-numeric
                    // cell gives 0.
                    var configMask = GetConfigValue(setupCells, r, columnIndexConfigMask);
                    // Bit 0 of the config value enables the row. For example, "3" gives 3 & 1 = 1,
                    // so the row is enabled, while "2", "" or "x" give 0, so the row is disabled.
                    bool isDisabled = (configMask & 1) == 0;

                    // Dashes and leading zeros are ignored, and the cell is cut at its first
                    // underscore before comparing.
                    if (IsMaterialNumberEqual(rowMatNo, matNoFilter))
                    {
                        // A null testBlockFilter accepts any test block. Only the first enabled
                        // row that matches is used, because the loop breaks there.
                        if ((testBlockFilter?.Equals(rowTestBlock) ?? true) && !isDisabled)
                        {
                            index = r;
                            break;
                        }
                    }
                }

                // When no row matched, index is still -1 and the empty list is returned.
                if (index == -1)
                {
                    return list;
                }

                // TC_1 to TC_20 are read from the chosen row, and the scan stops at the first TC_
                // header missing from the header map. For example, headers TC_1, TC_2 and TC_3
                // with cells "A", "" and "C" give ["A", "C"].
                for (int tcidx = 1; tcidx <= _maxTestCasePostfixCount; tcidx++)
                {
                    var col = "TC_" + tcidx;
                    if (!headerMap.ContainsKey(col))
                    {
                        break;
                    }

                    var findIndex = headerMap[col];
                    var cell = setupCells[index, findIndex];
                    if (!string.IsNullOrEmpty(cell))
                    {
                        list.Add(cell);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing sheet or header, is rethrown as
                // TestRunnerException with only the original message.
                throw new TestRunnerException(ex.Message);
            }
        }

        /// <summary>
        /// Gets the test block infos by material no.
        /// </summary>
        /// <param name="materialNumberModel">The material number model.</param>
        /// <returns>test block infos</returns>
        /// <exception cref="Tool.TestCenter.Tests.TestRunnerException">
        /// </exception>
        public List<TestBlockInfo> GetTestBlockInfosByMaterialNo(MaterialNumberModel materialNumberModel)
        {
            var list = new List<TestBlockInfo>();
            string bufferColumn = string.Empty;
            try
            {
                // The version comes from cell A1 of the note sheet, so that sheet must be cached
                // too. For example, "101" selects the Component_0 and TestType columns, while
                // "100" selects LeadMatNo and SystemType.
                bool optionNewFeatures = this.GetTestSpecVersion() > 100;

                var setupCells = this._dictSheetCells[_workSheetNameSetup];
                var headerIdx = FindHeaderIdxAndCreateHeaderMap(setupCells, 0);

                var headerIdxId = headerIdx.HeaderIdx;
                var headerMap = headerIdx.HeaderMap;
                // bufferColumn always holds the header being looked up, so a KeyNotFoundException
                // can be reported with the missing column name appended, such as "(Optical_unit)".
                bufferColumn = _colNameMatNo;
                int columnIndexMatNumber = headerMap[bufferColumn];
                bufferColumn = _colNameTestBlock;
                int columnIndexTestBlock = headerMap[bufferColumn];
                bufferColumn = _colNameConfiguration;
                int columnIndexConfigId = headerMap[bufferColumn];
                bufferColumn = _colNameTestMode;
                int columnIndexMode = headerMap[bufferColumn];
                bufferColumn = _colNameTestOrder;
                int columnIndexTestOrder = headerMap[bufferColumn];
                bufferColumn = _colNameTestBlockName;
                int columnIndexTestBlockName = headerMap[bufferColumn];
                bufferColumn = _colNameClearName;
                int columnIndexStudyType = headerMap[bufferColumn];
                bufferColumn = optionNewFeatures ? _colNameLeadMatNo : _colNameLeadMatNoLegacy;
                int columnIndexLeadMatNo = headerMap[bufferColumn];
                bufferColumn = optionNewFeatures ? _colNameSystemType : _colNameSystemTypeLegacy;
                int columnIndexTestType = headerMap[bufferColumn];
                bufferColumn = _colNameProfile;
                int columnIndexTestProfile = headerMap[bufferColumn];
                bufferColumn = _colNameSpec;
                int columnIndexTestSpec = headerMap[bufferColumn];
                bufferColumn = _colNamePackageLabel;
                int columnIndexPackageLabel = headerMap[bufferColumn];
                bufferColumn = _colNameOpticalUnit;
                int columnIndexOpticalUnit = headerMap[bufferColumn];
                bufferColumn = _colPrintSerialPattern;
                // PrintSerialPattern and TestConfig are optional; -1 marks an absent column and is
                // checked before each use.
                int columnIndexSerialPattern = headerMap.ContainsKey(bufferColumn) ? headerMap[bufferColumn] : -1;
                bufferColumn = _colNameTestConfig;
                int columnIndexConfig = headerMap.ContainsKey(bufferColumn) ? headerMap[bufferColumn] : -1;

                // This one search value is compared against every MatNo cell and is also stored in
                // each TestBlockInfo.
                var spcNumberSearched = materialNumberModel.GetSpcNumberExcel();
                // Every matching row with a test block id is collected, not just the first. Unlike
                // GetTestCaseNamesBySpcMaterialNumber, rows with config bit 0 clear are still
                // returned here.
                for (int index = headerIdxId + 1; index < setupCells.GetLength(0); index++)
                {
                    if (IsMaterialNumberEqual(setupCells[index, columnIndexMatNumber], spcNumberSearched))
                    {
                        var testBlockId = setupCells[index, columnIndexTestBlock];
                        if (!string.IsNullOrEmpty(testBlockId))
                        {
                            var configId = setupCells[index, columnIndexConfigId];
                            var mode = setupCells[index, columnIndexMode];
                            var testOrder = setupCells[index, columnIndexTestOrder];
                            var testBlockName = setupCells[index, columnIndexTestBlockName];
                            // GetConfigValue returns 0 for the -1 index of an absent TestConfig
                            // column, so the config value is then 0.
                            var config = GetConfigValue(setupCells, index, columnIndexConfig);
                            var studyType = setupCells[index, columnIndexStudyType];
                            var leadMatNo = setupCells[index, columnIndexLeadMatNo];
                            var testType = setupCells[index, columnIndexTestType];
                            var testProfile = setupCells[index, columnIndexTestProfile];
                            var testSpec = setupCells[index, columnIndexTestSpec];
                            var packageLabel = setupCells[index, columnIndexPackageLabel];
                            var opticalUnit = setupCells[index, columnIndexOpticalUnit];
                            var serialPattern = columnIndexSerialPattern >= 0 ? setupCells[index, columnIndexSerialPattern] : string.Empty;

                            // The Configuration cell becomes TestBlockIdFull; it is the same cell
                            // that GetComponentsConfigDataListByTestBlockFullId and
                            // GetEquipmentListByTestBlockFullId compare against.
                            var info = new TestBlockInfo(mode, testOrder, spcNumberSearched, testBlockId, testBlockName, config, studyType, testType, testProfile, testSpec, packageLabel, opticalUnit, serialPattern)
                            {
                                TestBlockIdFull = configId,
                                LeadMatNo = leadMatNo,
                            };
                            // The full header map and row index are passed on so TestBlockInfo can
                            // read further setup columns of its own row.
                            info.SetSetupValues(headerMap, setupCells, index);
                            list.Add(info);
                        }
                    }
                }
            }
            catch (KeyNotFoundException knfe)
            {
                // This catch comes before the general one, so missing-column errors name the
                // column the lookup failed on.
                throw new TestRunnerException(knfe.Message + " (" + bufferColumn + ")");
            }
            catch (Exception ex)
            {
                throw new TestRunnerException(ex.Message);
            }

            return list;
        }

        /// <summary>
        /// Gets the components configuration data list by test block full id.
        /// </summary>
        /// <param name="testblockFullId">The testblock full id.</param>
        /// <returns>List of components</returns>
        /// <exception cref="Tool.TestCenter.Tests.TestRunnerException"></exception>
        public List<TestSpecComponentConfigData> GetComponentsConfigDataListByTestBlockFullId(string testblockFullId)
        {
            var list = new List<TestSpecComponentConfigData>();
            // A null or empty id returns an empty list before the cache is touched, so it never
            // throws.
            if (string.IsNullOrEmpty(testblockFullId))
            {
                return list;
            }

            try
            {
                var setupCells = this._dictSheetCells[_workSheetNameSetup];
                var headerIdx = FindHeaderIdxAndCreateHeaderMap(setupCells, 0);
                var headerIdxId = headerIdx.HeaderIdx;
                var headerMap = headerIdx.HeaderMap;
                var findIndexConfigId = headerMap[_colNameConfiguration];

                for (int index = headerIdxId + 1; index < setupCells.GetLength(0); index++)
                {
                    var configIdLine = setupCells[index, findIndexConfigId];
                    // Dashes and underscores are ignored on both sides. Every matching row adds
                    // its components, so duplicate Configuration values add up in the list.
                    if (IsConfigurationEqualFullId(configIdLine, testblockFullId))
                    {
                        var col = "Component_";
                        // Columns Component_0 to Component_10 are tried. A missing or empty
                        // Component_0 is skipped, while for 1 and up the first missing header or
                        // empty cell ends the scan. For example, Component_0 "", Component_1 "X",
                        // Component_2 "" and Component_3 "Y" give only X.
                        for (int r = 0; r <= 10; r++)
                        {
                            var header = $"{col}{r}";
                            if (!headerMap.ContainsKey(header))
                            {
                                if (r <= 0)
                                {
                                    continue;
                                }

                                break;
                            }

                            var findIndex = headerMap[header];
                            var cell = setupCells[index, findIndex];
                            if (string.IsNullOrEmpty(cell))
                            {
                                if (r <= 0)
                                {
                                    continue;
                                }

                                break;
                            }

                            // The cell text is converted from the spreadsheet's SPC notation
                            // before the model is built.
                            var materialNumber = MaterialNumberModel.CreateMaterialNumberFromSpcFormat(cell);

                            var identifier = string.Empty;
                            // Each component r may have optional companion columns
                            // C{r}_identifier, C{r}_name and C{r}_mask; an absent column leaves an
                            // empty string.
                            var identifierInColIdx = "C" + r + "_identifier";
                            if (headerMap.ContainsKey(identifierInColIdx))
                            {
                                var identifierInColIIdx = headerMap[identifierInColIdx];
                                identifier = setupCells[index, identifierInColIIdx];
                            }

                            var name = string.Empty;
                            var nameInColIdx = "C" + r + "_name";
                            if (headerMap.ContainsKey(nameInColIdx))
                            {
                                var nameInColIIdx = headerMap[nameInColIdx];
                                name = setupCells[index, nameInColIIdx];
                            }

                            var mask = string.Empty;
                            var maskInColIdx = "C" + r + "_mask";
                            if (headerMap.ContainsKey(maskInColIdx))
                            {
                                var ModuleUiInColIIdx = headerMap[maskInColIdx];
                                mask = setupCells[index, ModuleUiInColIIdx];
                            }

                            var component = new TestSpecComponentConfigData(new MaterialNumberModel(materialNumber), identifier, name, mask);
                            list.Add(component);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new TestRunnerException(ex.Message);
            }

            return list;
        }

        /// <summary>
        /// Gets the equipment list by test block full id.
        /// </summary>
        /// <param name="testBlockFullId">The test block full id.</param>
        /// <returns>list of equipment</returns>
        /// <exception cref="Tool.TestCenter.Tests.TestRunnerException"></exception>
        public List<TestSpecEquipmentConfigData> GetEquipmentListByTestBlockFullId(string testBlockFullId)
        {
            // Unlike the component query, there is no early return for an empty id; an empty id
            // only matches rows whose Configuration reduces to empty.
            var list = new List<TestSpecEquipmentConfigData>();
            try
            {
                // Needs the setup sheet cached; a missing sheet or Configuration header ends in
                // TestRunnerException.
                var setupCells = this._dictSheetCells[_workSheetNameSetup];
                var headerIdx = FindHeaderIdxAndCreateHeaderMap(setupCells, 0);
                var headerIdxId = headerIdx.HeaderIdx;
                var headerMap = headerIdx.HeaderMap;
                var findIndexConfigId = headerMap[_colNameConfiguration];
                for (int index = headerIdxId + 1; index < setupCells.GetLength(0); index++)
                {
                    var configIdLine = setupCells[index, findIndexConfigId];
                    if (IsConfigurationEqualFullId(configIdLine, testBlockFullId))
                    {
                        var col = "Equipment_";
                        // Columns Equipment_1 to Equipment_10 are read in order, and the first
                        // missing header or empty cell stops the scan for that row. Equipment has
                        // no slot 0.
                        for (int r = 1; r <= 10; r++)
                        {
                            var header = $"{col}{r}";
                            if (!headerMap.ContainsKey(header))
                            {
                                break;
                            }

                            var equipmentId = string.Empty;
                            var findIndex = headerMap[header];
                            equipmentId = setupCells[index, findIndex];
                            if (string.IsNullOrEmpty(equipmentId))
                            {
                                break;
                            }

                            var identifier = string.Empty;
                            // Optional companion columns E{r}_identifier, E{r}_name and E{r}_cert
                            // hold the details for equipment slot r; an absent column gives an
                            // empty string.
                            var identifierInColIdx = "E" + r + "_identifier";
                            if (headerMap.ContainsKey(identifierInColIdx))
                            {
                                var identifierInColIIdx = headerMap[identifierInColIdx];
                                identifier = setupCells[index, identifierInColIIdx];
                            }

                            var name = string.Empty;
                            var nameInColIdx = "E" + r + "_name";
                            if (headerMap.ContainsKey(nameInColIdx))
                            {
                                var nameInColIIdx = headerMap[nameInColIdx];
                                name = setupCells[index, nameInColIIdx];
                            }

                            var cert = string.Empty;
                            var certInColIdx = "E" + r + "_cert";
                            if (headerMap.ContainsKey(certInColIdx))
                            {
                                var certInColIIdx = headerMap[certInColIdx];
                                cert = setupCells[index, certInColIIdx];
                            }

                            // The equipment id is passed on as the raw cell text; it is not
                            // checked here.
                            var equipment = new TestSpecEquipmentConfigData(equipmentId, identifier, name, cert);
                            list.Add(equipment);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new TestRunnerException(ex.Message);
            }

            return list;
        }

        /// <summary>
        /// Gets the material number list by application mode.
        /// </summary>
        /// <param name="applicationModeFilter">The application mode filter.</param>
        /// <param name="includeClearName">if set to <c>true</c> [include clear name].</param>
        /// <returns>Collection</returns>
        public List<string> GetMaterialNumberListByApplicationMode(TestCenterApplicationMode applicationModeFilter, bool includeClearName = false)
        {
            var matNoList = new List<string>();
            // The allowed test modes for the application mode are turned into strings so they can
            // be matched against the text of the TestMode cells.
            var testModesByAppMode = TestCenterWorkflowControllerBase.FindTestModesByApplicationMode(applicationModeFilter).Select(x => x.ToString());
            try
            {
                var setupCells = this._dictSheetCells[_workSheetNameSetup];

                var headerIdx = FindHeaderIdxAndCreateHeaderMap(setupCells, 0);
                var headerIdxId = headerIdx.HeaderIdx;
                var headerMap = headerIdx.HeaderMap;
                var columnIndexMatNumber = headerMap[_colNameMatNo];
                var columnIndexMode = headerMap[_colNameTestMode];
                // TestConfig and ClearName are required here, unlike in
                // GetTestBlockInfosByMaterialNo, so a missing header fails the whole call.
                var columnIndexTestConfig = headerMap[_colNameTestConfig];
                var columnIndexClearName = headerMap[_colNameClearName];

                for (int r = headerIdxId + 1; r < setupCells.GetLength(0); r++)
                {
                    var matNo = setupCells[r, columnIndexMatNumber];
                    var val = setupCells[r, columnIndexMode];
                    var configValue = GetConfigValue(setupCells, r, columnIndexTestConfig);
                    // Rows with config bit 0 clear, including an empty or non-numeric TestConfig,
                    // are skipped.
                    bool isDisabled = (configValue & 1) == 0;
                    // The Contains check compares the raw material number. With includeClearName
                    // the list holds "matNo (name)" strings, so only the check before Add prevents
                    // exact duplicates, and one number with two clear names yields two entries.
                    if (!string.IsNullOrEmpty(matNo) && !string.IsNullOrEmpty(val) && !matNoList.Contains(matNo) && !isDisabled)
                    {
                        // A TestMode cell may list several modes separated by commas, spaces or
                        // tabs. For example, "A, B" splits into ["A", "B"], and empty pieces are
                        // dropped.
                        var valSplit = val.Split([',', ' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                        // The row is accepted if any listed mode equals any allowed mode;
                        // CompareTo is case-sensitive.
                        if (valSplit.Any(y => testModesByAppMode.Any(x => x.CompareTo(y) == 0)))
                        {
                            var mat = includeClearName ? $"{matNo} ({setupCells[r, columnIndexClearName]})" : matNo;
                            if (!matNoList.Contains(mat))
                            {
                                matNoList.Add(mat);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new TestRunnerException(ex.Message);
            }

            // The result is sorted with the default string comparer, so the row order of the sheet
            // is not kept.
            matNoList.Sort();
            return matNoList;
        }

        /// <summary>
        /// Gets the test spec parameters.
        /// </summary>
        /// <param name="specName">Name of the specific.</param>
        /// <param name="workSheetNames">The work sheet names.</param>
        /// <param name="columnNames">The column names.</param>
        /// <returns>dictionary</returns>
        /// <exception cref="Tool.TestCenter.Tests.TestRunnerException">
        /// </exception>
        public Dictionary<string, string> GetTestSpecParameters(
            string specName,
            string[] workSheetNames = null,
            string[] columnNames = null)
        {
            // By default the param, max, min and decpl sheets are queried; an explicit list may
            // name any sheet of the workbook.
            workSheetNames ??= this._workSheetListTestSpecParamsDefault;

            // ReadSheets is called with the stored path, so it only adds sheets not yet cached and
            // never switches files.
            this.ReadSheets(this.Path2ExcelSheet, workSheetNames);

            var dict = new Dictionary<string, string>();

            foreach (var ws in workSheetNames)
            {
                if (!this._dictSheetCells.TryGetValue(ws, out string[,] cells))
                {
                    throw new TestRunnerException($"Worksheet '{ws}' not found in '{this.Path2ExcelSheet}'");
                }

                var markerColumn = 0;
                // The header row is the first row with a non-empty cell in column 0.
                var headerRow = FindHeaderIdx(cells, markerColumn);

                var markerRow = 0;
                // The spec row is the first row whose column 0 equals specName, ignoring case; it
                // is searched from row 0, so a header cell with the same text would match.
                var specRow = FindSpecRow(specName, cells, markerRow);

                if (specRow == -1)
                {
                    throw new TestRunnerException("No data found in worksheet=" + ws + " specName=" + specName);
                }

                // Column 0 holds the spec names and is skipped. Keys are "sheet.column", so the
                // same column name in different sheets stays distinct, for example "min.Gain" and
                // "max.Gain".
                for (int column = 1; column < cells.GetLength(1); column++)
                {
                    var colName = cells[headerRow, column];
                    // A null columnNames takes every column of the sheet; otherwise only exactly
                    // matching header names are kept.
                    if (columnNames == null || columnNames.Contains(colName))
                    {
                        var val = cells[specRow, column];
                        dict.Add(ws + "." + colName, val);
                    }
                }
            }

            return dict;
        }

        #region NEW API

        /// <summary>
        /// Gets the setup spec columns.
        /// </summary>
        /// <param name="columnHeaders">The column headers.</param>
        /// <returns>dictionary</returns>
        public Dictionary<string, List<string>> GetSetupSpecColumns(string[] columnHeaders = null)
        {
            // This only selects the setup sheet for GetTestSpecColumns.
            return this.GetTestSpecColumns(_workSheetNameSetup, columnHeaders);
        }

        /// <summary>
        /// Gets the test spec columns.
        /// </summary>
        /// <param name="workSheetName">Name of the work sheet.</param>
        /// <param name="columnHeaders">The column headers.</param>
        /// <returns>dictionary</returns>
        /// <exception cref="Tool.TestCenter.Tests.TestRunnerException">
        /// </exception>
        public Dictionary<string, List<string>> GetTestSpecColumns(
            string workSheetName,
            string[] columnHeaders = null)
        {
            // ReadSheets loads just this one sheet if it is not cached yet, using the stored path.
            this.ReadSheets(this.Path2ExcelSheet, [workSheetName]);

            if (!this._dictSheetCells.TryGetValue(workSheetName, out string[,] cells))
            {
                throw new TestRunnerException($"Worksheet '{workSheetName}' not found in '{this.Path2ExcelSheet}'");
            }

            var markerColumn = 0;
            var headerIdx = FindHeaderIdxAndCreateHeaderMap(cells, markerColumn);
            var headerRow = headerIdx.HeaderIdx;
            var headerMap = headerIdx.HeaderMap;

            // A null list takes every mapped header. The header map stops at the first empty
            // header cell, so columns to the right of a gap are never included.
            columnHeaders ??= [.. headerMap.Keys];

            var result = new Dictionary<string, List<string>>();
            foreach (var header in columnHeaders)
            {
                if (!headerMap.TryGetValue(header, out int column))
                {
                    throw new TestRunnerException($"Column '{header}' not found in worksheet '{workSheetName}'");
                }

                var lines = new List<string>();
                // Every row below the header is copied, empty cells as "", so all returned lists
                // have the same length and the same row order.
                for (int row = headerRow + 1; row < cells.GetLength(0); row++)
                {
                    var val = cells[row, column];
                    lines.Add(val);
                }

                result.Add(header, lines);
            }

            return result;
        }

        /// <summary>
        /// Gets the test specifier version.
        /// </summary>
        /// <returns>version</returns>
        /// <exception cref="System.Exception">Worksheet 'note' not found.</exception>
        public int GetTestSpecVersion()
        {
            // Needs the note sheet, which ReadSheets caches by default; with a custom sheet list
            // it may be absent.
            if (!this._dictSheetCells.ContainsKey(_workSheetNameNote))
            {
                throw new Exception("Worksheet 'note' not found.");
            }

            // Only cell A1 of the note sheet is read; it must hold an integer such as "101", or
            // the call throws.
            var min = this._dictSheetCells[_workSheetNameNote][0, 0];
            if (int.TryParse(min, out int val))
            {
                return val;
            }

            throw new Exception("TestSpec Min Version is not configured.");
        }

        /// <summary>
        /// Gets the test block parameters by specification name.
        /// </summary>
        /// <param name="specName">Name of the specific.</param>
        /// <param name="parameterNames">The parameter names.</param>
        /// <returns>dictionary</returns>
        /// <exception cref="Tool.TestCenter.Tests.TestRunnerException"></exception>
        public Dictionary<string, string> GetTestBlockParametersBySpecName(string specName, string[] parameterNames)
        {
            var dict = new Dictionary<string, string>();
            try
            {
                // Needs the param sheet cached. Despite their names, both zeros below are column
                // indices: column 0 marks the header row and holds the spec names.
                var paramCells = this._dictSheetCells[_workSheetNameParam];
                var headerRow = 0;
                var specRow = 0;
                var headerMap = FindHeaderIdxAndCreateHeaderMap(paramCells, headerRow).HeaderMap;

                // The scan starts at row 0 and uses a case-sensitive Equals, unlike FindSpecRow.
                // Only the first matching row is used, and no match gives an empty dictionary.
                for (int row = 0; row < paramCells.GetLength(0); row++)
                {
                    if (paramCells[row, specRow].Equals(specName))
                    {
                        foreach (var parameterName in parameterNames)
                        {
                            // A parameter name without a header throws KeyNotFoundException, which
                            // ends up as TestRunnerException.
                            var column = headerMap[parameterName];
                            var val = paramCells[row, column];
                            dict.Add(parameterName, val);
                        }

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new TestRunnerException(ex.Message);
            }

            return dict;
        }

        /// <summary>
        /// Gets the test block parameter ranges by specification name.
        /// </summary>
        /// <param name="specName">Name of the specific.</param>
        /// <param name="parameterRanges">The parameter ranges.</param>
        /// <returns>test block parameter ranges</returns>
        /// <exception cref="Tool.TestCenter.Tests.TestRunnerException"></exception>
        public List<TestBlockParameterRange> GetTestBlockParameterRangesBySpecName(string specName, string[] parameterRanges)
        {
            var list = new List<TestBlockParameterRange>();
            try
            {
                // Min and max sheets each get their own header map and spec row, so column order
                // and row position may differ between them.
                var minCells = this._dictSheetCells[_workSheetNameMin];
                var headerRow = 0;
                var headerMap = FindHeaderIdxAndCreateHeaderMap(minCells, headerRow).HeaderMap;
                var markerRow = 0;
                var minRow = FindSpecRow(specName, minCells, markerRow);
                var maxCells = this._dictSheetCells[_workSheetNameMax];
                var headerMapMax = FindHeaderIdxAndCreateHeaderMap(maxCells, headerRow).HeaderMap;
                var maxRow = FindSpecRow(specName, maxCells, markerRow);

                // For each name, its min and max values are paired. For example, parameter "Gain"
                // with "1" in min and "5" in max gives "Gain Min=1  Max=5".
                foreach (var parameter in parameterRanges)
                {
                    var min = minCells[minRow, headerMap[parameter]];
                    var max = maxCells[maxRow, headerMapMax[parameter]];

                    list.Add(new TestBlockParameterRange(parameter, min, max));
                }
            }
            catch (Exception ex)
            {
                throw new TestRunnerException(ex.Message);
            }

            return list;
        }

        #endregion NEW API

        #endregion PUBLIC API

        #region PRIVATE API - STATICS

        /// <summary>
        /// Gets the memory stream from excel file.
        /// </summary>
        /// <param name="path2ExcelSheet">The path to excel sheet.</param>
        /// <param name="password">The password.</param>
        /// <returns>memory stream</returns>
        /// <exception cref="System.Exception">No or more than one Excel file included.</exception>
        public static MemoryStream GetMemoryStreamFromExcelFile(string path2ExcelSheet, string password)
        {
            MemoryStream ms;
            // A non-empty password means the file is read as a zip archive; a null or empty
            // password means it is read as a plain workbook.
            if (!string.IsNullOrEmpty(password))
            {
                ms = new MemoryStream();
                byte[] zipBytes = CalrefenFile.ReadAllBytes(path2ExcelSheet);

                // Only entries ending in .xlsx, ignoring case, count, and exactly one must exist;
                // other entries are ignored.
                var entryNames = ZipUtility.GetEntryPaths(zipBytes).Where(x => x.EndsWith(".xlsx", StringComparison.InvariantCultureIgnoreCase)).ToList();
                if (entryNames.Count != 1)
                {
                    throw new Exception("No or more than one Excel file included in zip: " + path2ExcelSheet);
                }

                // Only the selected entry is decrypted with the password, and its bytes are copied
                // into the new stream.
                byte[] bytes = ZipUtility.ExtractEncryptedEntryAsBytes(zipBytes, entryNames[0], password);

                ms.Write(bytes, 0, bytes.Length);
            }
            else
            {
                // The whole file is wrapped in the stream as it is, without any password.
                ms = new MemoryStream(CalrefenFile.ReadAllBytes(path2ExcelSheet));
            }

            return ms;
        }

        /// <summary>
        /// Finds the index of the header idx and create header map.
        /// </summary>
        /// <param name="cells">The cells.</param>
        /// <param name="markerColumn">The marker column.</param>
        /// <returns>cell cache</returns>
        public static (int HeaderIdx, Dictionary<string, int> HeaderMap) FindHeaderIdxAndCreateHeaderMap(string[,] cells, int markerColumn = 0)
        {
            // The header row is the first row whose cell in the marker column is non-empty.
            var headerIdx = -1;
            for (int r = 0; r < cells.GetLength(0); r++)
            {
                if (!string.IsNullOrEmpty(cells[r, markerColumn]))
                {
                    headerIdx = r;
                    break;
                }
            }

            var columnCount = cells.GetLength(1);
            var dictHeader = new Dictionary<string, int>(columnCount);
            // Header names are mapped from column 0 rightward, and the map stops at the first
            // empty header cell. For example, "MatNo", "TestBlock", "", "X" maps only the first
            // two. A repeated header name makes Add throw.
            for (int c = 0; c < columnCount; c++)
            {
                var val = cells[headerIdx, c];
                if (string.IsNullOrEmpty(val))
                {
                    break;
                }

                dictHeader.Add(val, c);
            }

            return (headerIdx, dictHeader);
        }

        #endregion PRIVATE API - STATICS

        #region PRIVATE API - NON-STATICS

        /// <summary>
        /// Returns 0 for a column index outside the grid, such as the -1 used for an absent
        /// optional column, and also for empty, negative or non-numeric text. For example, "5"
        /// gives 5.
        /// </summary>
        private static uint GetConfigValue(string[,] cells, int findIndex, int columnHeaderIndex)
        {
            if (columnHeaderIndex < 0 || columnHeaderIndex >= cells.GetLength(1))
            {
                return 0;
            }

            string configValue = cells[findIndex, columnHeaderIndex];
            if (uint.TryParse(configValue, out var parsed))
            {
                return parsed;
            }

            return 0;
        }

        // Helper to extract uint config value
        private static uint GetConfigValue(string[,] cells, Dictionary<string, int> headerMap, string columnHeader, int findIndex)
        {
            // A header missing from the map also gives 0, so callers treat that row as having no
            // config bits set.
            if (!headerMap.ContainsKey(columnHeader))
            {
                return 0;
            }

            int columnIndex = headerMap[columnHeader];
            return GetConfigValue(cells, findIndex, columnIndex);
        }

        /// <summary>
        /// Determines whether [is material number equal] [the specified cell number].
        /// </summary>
        /// <param name="cellNumber">The cell number.</param>
        /// <param name="searchNumber">The search number.</param>
        /// <returns> <c>true</c> if [is material number equal] [the specified cell number]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsMaterialNumberEqual(string cellNumber, string searchNumber)
        {
            // The cell is cut at its first underscore, then both sides lose dashes and pass
            // through TrimLeadingZeros before a case-sensitive compare. For example, cell
            // "12-34_B" and search "1234" both reduce to "1234".
            var firstnumbers = cellNumber.Split('_')[0].Replace("-", string.Empty).TrimLeadingZeros();

            var secondMatNoCleaned = searchNumber.Replace("-", string.Empty).TrimLeadingZeros();

            return firstnumbers.Equals(secondMatNoCleaned);
        }

        /// <summary>
        /// Determines whether [is configuration equal full identifier] [the specified cell number].
        /// </summary>
        /// <param name="cellNumber">The cell number.</param>
        /// <param name="searchNumber">The search number.</param>
        /// <returns> <c>true</c> if [is configuration equal full identifier] [the specified cell number]; otherwise,
        /// <c>false</c>
        /// . </returns>
        private static bool IsConfigurationEqualFullId(string cellNumber, string searchNumber)
        {
            // Both sides drop dashes and underscores and nothing is truncated, so "AB-12_3" equals
            // "AB123". The compare is case-sensitive.
            var firstnumbers = cellNumber.Replace("-", string.Empty).Replace("_", string.Empty);

            var secondMatNoCleaned = searchNumber.Replace("-", string.Empty);
            secondMatNoCleaned = secondMatNoCleaned.Replace("_", string.Empty);

            return firstnumbers.Equals(secondMatNoCleaned);
        }

        /// <summary>
        /// Gets the memory stream from excel file.
        /// </summary>
        /// <returns>memory stream</returns>
        private MemoryStream GetMemoryStreamFromExcelFile()
        {
            // The password is only passed on when ReadSheets found a .zip or .tcsf extension.
            return GetMemoryStreamFromExcelFile(this.Path2ExcelSheet, this._isExcelSheetZippedAndEncrypted ? this.PasswordZip : null);
        }

        /// <summary>
        /// Finds the index of the spec row.
        /// </summary>
        /// <param name="searchedColumnValue">The searched column value.</param>
        /// <param name="cells">The cells.</param>
        /// <param name="columnIndex">Index of the column.</param>
        /// <returns>index of spec</returns>
        private static int FindSpecRow(string searchedColumnValue, string[,] cells, int columnIndex)
        {
            // The first row whose cell in the given column equals the searched value, ignoring
            // case, wins; -1 means no row matched.
            var specRow = -1;
            for (int rowIndex = 0; rowIndex < cells.GetLength(0); rowIndex++)
            {
                if (cells[rowIndex, columnIndex].Equals(searchedColumnValue, StringComparison.InvariantCultureIgnoreCase))
                {
                    specRow = rowIndex;
                    break;
                }
            }

            return specRow;
        }

        /// <summary>
        /// Find first non empty cell in a given column.
        /// </summary>
        /// <param name="cells">The cells.</param>
        /// <param name="markerColumn">The marker column.</param>
        /// <returns>index of non-empty cell</returns>
        private static int FindHeaderIdx(string[,] cells, int markerColumn)
        {
            // This uses the same rule as the row search in FindHeaderIdxAndCreateHeaderMap,
            // without building the header map; -1 means the column is empty throughout.
            var headerIdx = -1;
            int rowCount = cells.GetLength(0);
            for (int r = 0; r < rowCount; r++)
            {
                if (!string.IsNullOrEmpty(cells[r, markerColumn]))
                {
                    headerIdx = r;
                    break;
                }
            }

            return headerIdx;
        }

        #endregion PRIVATE API - NON-STATICS
    }
}
