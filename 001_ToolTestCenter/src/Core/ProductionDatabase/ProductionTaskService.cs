/*
 * Fetches equipment, production-order and material lists, plus a map from personnel number to user
 * name, over HTTP from base URIs supplied by TestCenterTestManager. It keeps them in fields and
 * serves them through lookup methods that return either the stored object or a filtered copy. Init
 * must run first: it records the config folder that every backup read and write combines with a
 * file name, and those methods return silently while it is null. After a download, each data set
 * is written into an encrypted zip holding one xlsx workbook. When a download fails, or
 * forceLoadFromBackup is set, the data is read back from that zip instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Linq;
using Tool.TestCenter.Core.ProductionDatabase.Data.Production;
using Tool.TestCenter.Core.Excel;
using Tool.TestCenter.Core.Logging;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Newtonsoft.Json;
using CALREFEN.Common.Utility;

namespace Tool.TestCenter.Core.ProductionDatabase
{
    public class ProductionTaskService
    {
        #region public functions

        /// <summary>
        /// Stores the folder before either init call because both backup paths are built from it.
        /// VELTEVIK data loads first; if it fails and no backup can be read, its exception escapes
        /// and the personnel data is not loaded.
        /// </summary>
        public void Init(string cfgPath, bool forceLoadFromBackup, bool useMutex)
        {
            _cfgPathWithoutName = cfgPath;
            InitVeltevik(cfgPath, forceLoadFromBackup, useMutex);
            InitPersonnel(cfgPath, forceLoadFromBackup, useMutex);
        }

        /// <summary>
        /// With forceLoadFromBackup, the backup is read with fileMustExist false, so no network
        /// call is made and a missing file leaves the three lists as they were (null on a first
        /// call).
        /// </summary>
        private void InitVeltevik(string cfgPath, bool forceLoadFromBackup, bool useMutex)
        {
            if (forceLoadFromBackup)
            {
                VeltevikLoadFromXls(_veltevikBackupName, false);
                return;
            }

            // The three requests share one try, so a failure in any of them, including JSON
            // parsing, sends control to the catch. That catch replaces all three lists from the
            // backup, even the ones already downloaded in this call.
            try
            {
                // Appended as the last path segment of each base URI.
                string plantId = "YOUR_PLANT_ID";

                WebClient webClient = new WebClient();
                // Every request made through this client carries the credentials of the account
                // the process runs under.
                webClient.UseDefaultCredentials = true;

                string uriEquipment = TestCenterTestManager.Instance.GetEquipmentBaseDataUri();
                // The separator is added only when missing, so a base URI with or without a
                // trailing slash yields base/plantId?Columns=... with exactly one slash between
                // the two parts.
                if (!uriEquipment.EndsWith("/"))
                {
                    uriEquipment += "/";
                }
                uriEquipment += plantId;
                uriEquipment += "?Columns=";
                // Json.NET fills EquipmentData by property name and falls back to a
                // case-insensitive match, so the requested column WartungGueltigbis still lands in
                // WartungGueltigBis. A column whose name matches no property is ignored, and the
                // property stays null.
                uriEquipment += "Equipment,Equipmentbezeichnung,Herstellerteilnummer,EquipmentGueltigbis,WartungGueltigbis";
                byte[] arrayEquipment = webClient.DownloadData(uriEquipment);
                string responseEquipment = Encoding.UTF8.GetString(arrayEquipment);
                // Assigned before the next request. If a later request fails and the backup file
                // is missing, this list keeps the fresh data while the other two keep their
                // earlier values.
                _listEquipmentData = JsonConvert.DeserializeObject<List<EquipmentData>>(responseEquipment);

                string uriOrders = TestCenterTestManager.Instance.GetProductionOrdersUri();
                if (!uriOrders.EndsWith("/"))
                {
                    uriOrders += "/";
                }
                uriOrders += plantId;
                uriOrders += "?Columns=";
                // Status is the field LoadOpenProductionTasks filters on, looking for the text
                // Open.
                uriOrders += "Auftrag,Material,Materialkurztext,Status";
                byte[] arrayOrders = webClient.DownloadData(uriOrders);
                string responseOrders = Encoding.UTF8.GetString(arrayOrders);
                _listProductionTask = JsonConvert.DeserializeObject<List<ProductionTask>>(responseOrders);

                string uriMaterial = TestCenterTestManager.Instance.GetMaterialDataUri();
                if (!uriMaterial.EndsWith("/"))
                {
                    uriMaterial += "/";
                }
                uriMaterial += plantId;
                uriMaterial += "?Columns=";
                uriMaterial += "Material,Materialkurztext";
                byte[] arrayMaterial = webClient.DownloadData(uriMaterial);
                string responseMaterial = Encoding.UTF8.GetString(arrayMaterial);
                _listMaterialData = JsonConvert.DeserializeObject<List<MaterialData>>(responseMaterial);

                // A failed backup write is only logged, so the downloaded lists stay in use even
                // though the save may already have deleted the previous backup file.
                try
                {
                    VeltevikSaveAsXls(_veltevikBackupName, useMutex);
                }
                catch (Exception ex)
                {
                    LogError(ex.Message);
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                try
                {
                    // fileMustExist is true here, so a missing backup raises FileNotFoundException
                    // and reaches the inner catch instead of silently leaving the lists as they
                    // were.
                    VeltevikLoadFromXls(_veltevikBackupName, true);
                }
                catch (Exception ex2)
                {
                    LogError(ex2.Message);
                    // Rethrows the download exception, not the backup one, so callers see why the
                    // network load failed; the backup error is only logged.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Follows the same force, download and fallback sequence as InitVeltevik, but for the
        /// personnel map.
        /// </summary>
        private void InitPersonnel(string cfgPath, bool forceLoadFromBackup, bool useMutex)
        {
            if (forceLoadFromBackup)
            {
                PersonnelLoadFromXls(_personnelBackupName, false);
                return;
            }

            try
            {
                string plantId = "YOUR_PLANT_ID";

                // Cleared before the request, so when both the download and the backup fail, the
                // map stays empty instead of keeping earlier entries.
                _dictPersonnelNumberToName.Clear();

                WebClient webClient = new WebClient();
                webClient.UseDefaultCredentials = true;

                // Unlike the VELTEVIK requests, no Columns query is appended; the response is
                // deserialized as a JSON array of objects with UserName and PersonnelNumber.
                string uriPersonnel = TestCenterTestManager.Instance.GetPersonnelNumberUri();
                if (!uriPersonnel.EndsWith("/"))
                {
                    uriPersonnel += "/";
                }
                uriPersonnel += plantId;
                byte[] arrayPersonnel = webClient.DownloadData(uriPersonnel);
                string responsePersonnel = Encoding.UTF8.GetString(arrayPersonnel);
                var arrayUserPersonnelNumbers = JsonConvert.DeserializeObject<UserPersonnelNumber[]>(responsePersonnel);
                // Each entry has its own try, so one malformed entry is logged and skipped without
                // losing the rest.
                foreach (var x in arrayUserPersonnelNumbers)
                {
                    try
                    {
                        var indexBackslash = x.UserName.LastIndexOf('\\') + 1;
                        // Parsing and reprinting drops leading zeros, so '0012345' and '12345'
                        // share the key '12345'. Text that is not an int, or exceeds its range,
                        // throws and that entry is skipped.
                        string newKey = int.Parse(x.PersonnelNumber).ToString();
                        string newValue = x.UserName.Substring(indexBackslash);
                        // When a number repeats, the first entry wins and later ones are only
                        // logged.
                        if (_dictPersonnelNumberToName.ContainsKey(newKey))
                        {
                            LogWarn($"PersonnelNumber '{newKey}' already exists with value '{_dictPersonnelNumberToName[newKey]}'. New value '{newValue}' will be ignored.");
                        }
                        else
                        {
                            _dictPersonnelNumberToName.Add(newKey, newValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWarn($"{ex.Message} ({x.UserName}: {x.PersonnelNumber})");
                        continue;
                    }
                }
                try
                {
                    PersonnelSaveAsXls(_personnelBackupName, useMutex);
                }
                catch (Exception ex)
                {
                    LogError(ex.Message);
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                try
                {
                    PersonnelLoadFromXls(_personnelBackupName, true);
                }
                catch (Exception ex2)
                {
                    LogError(ex2.Message);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Replaces all three VELTEVIK lists from the backup; a sheet that is absent yields null for its
        /// list.
        /// </summary>
        public void VeltevikLoadFromXls(string nameWithoutPath, bool fileMustExist = true)
        {
            // Before Init has stored a folder, nothing is loaded and no error is raised.
            if (_cfgPathWithoutName == null)
            {
                return;
            }
            string fileWithPath = System.IO.Path.Combine(_cfgPathWithoutName, nameWithoutPath);
            // With fileMustExist false, a missing file returns quietly and leaves the lists
            // unchanged. With true, it raises FileNotFoundException, which the init fallback
            // relies on to rethrow the download error.
            if (!System.IO.File.Exists(fileWithPath))
            {
                if (fileMustExist)
                {
                    throw new System.IO.FileNotFoundException(fileWithPath);
                }
                return;
            }
            // The manager is given, as PasswordZip, the same password the save method encrypts
            // with, before it reads the file.
            TestCenterExcelSheetManager xlsxManager = new TestCenterExcelSheetManager { PasswordZip = _zipPassword };
            string[] workSheetNames = new string[]
            {
                _workSheetNameEquipmentData,
                _workSheetNameProductionTask,
                _workSheetNameMaterialData,
            };
            // Only the three named sheets are requested; GetCells then hands each one back as a
            // row-by-column string grid.
            xlsxManager.ReadSheets(fileWithPath, workSheetNames);

            _listEquipmentData = LoadEquipmentDataFromExcelSheet(xlsxManager.GetCells(_workSheetNameEquipmentData));
            _listProductionTask = LoadProductionTaskFromExcelSheet(xlsxManager.GetCells(_workSheetNameProductionTask));
            _listMaterialData = LoadMaterialDataFromExcelSheet(xlsxManager.GetCells(_workSheetNameMaterialData));
        }

        public void VeltevikSaveAsXls(string nameWithoutPath, bool useMutex)
        {
            if (_cfgPathWithoutName == null)
            {
                return;
            }
            // The finally hands the mutex, or null when useMutex is false, back to
            // MultiInstanceHelper on every path, including exceptions.
            Mutex globalMutexApplication = useMutex ? MultiInstanceHelper.GetMutex() : null;
            try
            {
                string fileWithPath = System.IO.Path.Combine(_cfgPathWithoutName, nameWithoutPath);
                System.IO.FileInfo file = new System.IO.FileInfo(fileWithPath);
                // The old file is removed before the new zip is built, so if building or writing
                // fails after this point, the folder holds no backup until a later save succeeds.
                if (file.Exists)
                {
                    file.Delete();
                }
                System.IO.Stream xlsDataStream = new System.IO.MemoryStream();
                // Each Save...AsExcelSheet call adds its sheet only when its list is non-null, so
                // the workbook can hold fewer than three sheets.
                using (ExcelPackage package = new ExcelPackage(xlsDataStream))
                {
                    SaveEquipmentDataAsExcelSheet(package);
                    SaveProductionTaskAsExcelSheet(package);
                    SaveMaterialDataAsExcelSheet(package);

                    package.Workbook.Properties.Author = "TestCenter";
                    package.Save();

                    // Rewinds the stream EPPlus has just written, so the zip utility reads the
                    // workbook from its first byte.
                    xlsDataStream.Position = 0;
                }
                // The entry inside the zip is always named VeltevikBackup.xlsx, whatever outer
                // file name is passed in.
                var x = new (string nameWithExtension, System.IO.Stream fileDataStream)[]
                {
                    new("VeltevikBackup.xlsx", xlsDataStream)
                };
                ZipUtility.CreateEncryptedZipFileFromStreamList(fileWithPath, _zipPassword, x);
            }
            finally
            {
                MultiInstanceHelper.ReleaseMutex(globalMutexApplication);
            }
        }

        // equipment data

        public List<EquipmentData> LoadEquipmentById(string id)
        {
            // Returns null before any load. Otherwise it returns a new list of the entries whose
            // Equipment compares equal to id under string.CompareTo, which uses the current
            // culture; the list is empty when none match.
            return _listEquipmentData?.Where(x => x.Equipment.CompareTo(id) == 0).ToList();
        }

        #region private functions

        /// <summary>
        /// Turns a sheet grid back into EquipmentData; a null grid, as returned for a sheet absent
        /// from the workbook, gives null.
        /// </summary>
        private List<EquipmentData> LoadEquipmentDataFromExcelSheet(string[,] cells)
        {
            if (cells == null)
            {
                return null;
            }
            // startIdx is the header row, and data rows begin right after it; headerMap gives the
            // column index for each header text.
            var (startIdx, headerMap) = TestCenterExcelSheetManager.FindHeaderIdxAndCreateHeaderMap(cells);

            List<EquipmentData> returnList = new List<EquipmentData>();

            // A header that is absent maps to -1, and the matching property is then left null for
            // every row, so columns may appear in any order or be missing.
            int idxEquipment = headerMap.ContainsKey(_colEquipment) ? headerMap[_colEquipment] : -1;
            int idxEquipmentbezeichnung = headerMap.ContainsKey(_colEquipmentbezeichnung) ? headerMap[_colEquipmentbezeichnung] : -1;
            int idxHerstellerteilnummer = headerMap.ContainsKey(_colHerstellerteilnummer) ? headerMap[_colHerstellerteilnummer] : -1;
            int idxEquipmentGueltigBis = headerMap.ContainsKey(_colEquipmentGueltigBis) ? headerMap[_colEquipmentGueltigBis] : -1;
            int idxWartungGueltigBis = headerMap.ContainsKey(_colWartungGueltigBis) ? headerMap[_colWartungGueltigBis] : -1;

            for (int r = startIdx + 1; r < cells.GetLength(0); ++r)
            {
                var entry = new EquipmentData();

                if (idxEquipment >= 0)
                {
                    entry.Equipment = cells[r, idxEquipment];
                }
                if (idxEquipmentbezeichnung >= 0)
                {
                    entry.Equipmentbezeichnung = cells[r, idxEquipmentbezeichnung];
                }
                if (idxHerstellerteilnummer >= 0)
                {
                    entry.Herstellerteilnummer = cells[r, idxHerstellerteilnummer];
                }
                if(idxEquipmentGueltigBis >= 0)
                {
                    // Dates must match _dateTimeFormatXls exactly under the invariant culture. An
                    // empty cell or any other layout leaves the property null instead of failing
                    // the load.
                    if(DateTime.TryParseExact(cells[r, idxEquipmentGueltigBis], _dateTimeFormatXls, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
                    {
                        entry.EquipmentGueltigbis = d;
                    }
                }
                if (idxWartungGueltigBis >= 0)
                {
                    if (DateTime.TryParseExact(cells[r, idxWartungGueltigBis], _dateTimeFormatXls, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
                    {
                        entry.WartungGueltigBis = d;
                    }
                }

                // Rows without an Equipment value, such as blank rows below the data, are dropped.
                if (!string.IsNullOrEmpty(entry.Equipment))
                {
                    returnList.Add(entry);
                }
            }
            return returnList;
        }

        /// <summary>
        /// Writes the header from the same constants the loader looks up, so a saved sheet loads
        /// back column for column; a null list writes no sheet at all.
        /// </summary>
        private void SaveEquipmentDataAsExcelSheet(ExcelPackage package)
        {
            if(_listEquipmentData == null)
            {
                return;
            }
            var sheet = package.Workbook.Worksheets.Add(_workSheetNameEquipmentData);
            var cells = sheet.Cells;
            // EPPlus cell indices start at 1, and col++ moves along the header, so col ends one
            // past the last written column.
            int row = 1;
            int col = 1;
            cells[row, col++].Value = _colEquipment;
            cells[row, col++].Value = _colEquipmentbezeichnung;
            cells[row, col++].Value = _colHerstellerteilnummer;
            cells[row, col++].Value = _colEquipmentGueltigBis;
            cells[row, col++].Value = _colWartungGueltigBis;
            using (var range = cells[1, 1, 1, col - 1])
            {
                range.Style.Font.Bold = true;

                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.DarkBlue);
                range.Style.Font.Color.SetColor(System.Drawing.Color.White);
            }
            // Freezing at row 2, column 1 keeps the header row in view while scrolling.
            sheet.View.FreezePanes(2, 1);

            row = 2;
            foreach (var entry in _listEquipmentData)
            {
                col = 1;
                cells[row, col++].Value = entry.Equipment;
                cells[row, col++].Value = entry.Equipmentbezeichnung;
                cells[row, col++].Value = entry.Herstellerteilnummer;
                // Dates are written as text in _dateTimeFormatXls, the exact format the loader
                // parses, so values come back to the second and anything finer is lost.
                cells[row, col++].Value = entry.EquipmentGueltigbis.HasValue ? entry.EquipmentGueltigbis.Value.ToString(_dateTimeFormatXls) : null;
                cells[row, col++].Value = entry.WartungGueltigBis.HasValue ? entry.WartungGueltigBis.Value.ToString(_dateTimeFormatXls) : null;

                row++;
            }
            // After the header or any data row, col is 6, so the fitted range covers columns 1 to
            // 5. With an empty list, row is still 2 and only the header row is fitted.
            cells[1, 1, row - 1, col - 1].AutoFitColumns();
        }

        #endregion

        // production task

        public List<ProductionTask> LoadAllProductionTasks()
        {
            // Returns the stored list itself, not a copy, so changes made by the caller show up in
            // later lookups and backups.
            return _listProductionTask;
        }

        public List<ProductionTask> LoadOpenProductionTasks()
        {
            // Keeps tasks whose Status compares equal to Open under the current culture; returns
            // null before any load.
            return _listProductionTask?.Where(x => x.Status.CompareTo("Open") == 0).ToList();
        }

        #region private functions

        /// <summary>
        /// The header texts here are literals and must stay identical to those
        /// SaveProductionTaskAsExcelSheet writes; otherwise the column maps to -1 and its property
        /// stays null.
        /// </summary>
        private List<ProductionTask> LoadProductionTaskFromExcelSheet(string[,] cells)
        {
            if (cells == null)
            {
                return null;
            }
            var (startIdx, headerMap) = TestCenterExcelSheetManager.FindHeaderIdxAndCreateHeaderMap(cells);

            List<ProductionTask> returnList = new List<ProductionTask>();

            int idxAuftrag = headerMap.ContainsKey("Auftrag") ? headerMap["Auftrag"] : -1;
            int idxMaterial = headerMap.ContainsKey("Material") ? headerMap["Material"] : -1;
            int idxMaterialkurztext = headerMap.ContainsKey("Materialkurztext") ? headerMap["Materialkurztext"] : -1;
            int idxStatus = headerMap.ContainsKey("Status") ? headerMap["Status"] : -1;

            for (int r = startIdx + 1; r < cells.GetLength(0); ++r)
            {
                var entry = new ProductionTask();

                if (idxAuftrag >= 0)
                {
                    entry.Auftrag = cells[r, idxAuftrag];
                }
                if (idxMaterial >= 0)
                {
                    entry.Material = cells[r, idxMaterial];
                }
                if (idxMaterialkurztext >= 0)
                {
                    entry.Materialkurztext = cells[r, idxMaterialkurztext];
                }
                if(idxStatus >= 0)
                {
                    entry.Status = cells[r, idxStatus];
                }

                // A row counts only if it has an Auftrag value.
                if (!string.IsNullOrEmpty(entry.Auftrag))
                {
                    returnList.Add(entry);
                }
            }
            return returnList;
        }

        private void SaveProductionTaskAsExcelSheet(ExcelPackage package)
        {
            if (_listProductionTask == null)
            {
                return;
            }
            var sheet = package.Workbook.Worksheets.Add(_workSheetNameProductionTask);
            var cells = sheet.Cells;
            int row = 1;
            int col = 1;
            // These are the same texts LoadProductionTaskFromExcelSheet looks up.
            cells[row, col++].Value = "Auftrag";
            cells[row, col++].Value = "Material";
            cells[row, col++].Value = "Materialkurztext";
            cells[row, col++].Value = "Status";
            using (var range = cells[1, 1, 1, col - 1])
            {
                range.Style.Font.Bold = true;

                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.DarkBlue);
                range.Style.Font.Color.SetColor(System.Drawing.Color.White);
            }
            sheet.View.FreezePanes(2, 1);

            row = 2;
            foreach (var entry in _listProductionTask)
            {
                col = 1;
                cells[row, col++].Value = entry.Auftrag;
                cells[row, col++].Value = entry.Material;
                cells[row, col++].Value = entry.Materialkurztext;
                cells[row, col++].Value = entry.Status;

                row++;
            }
            cells[1, 1, row - 1, col - 1].AutoFitColumns();
        }

        #endregion

        // material data

        public List<MaterialData> LoadAllMaterialData()
        {
            // Returns the stored list itself, which is null until data is loaded.
            return _listMaterialData;
        }

        public List<MaterialData> LoadMaterialDataById(string id)
        {
            // Filters by Material with the same culture-based CompareTo as the equipment lookup
            // and returns a new list.
            return _listMaterialData?.Where(x => x.Material.CompareTo(id) == 0).ToList();
        } 

        #region private functions

        private List<MaterialData> LoadMaterialDataFromExcelSheet(string[,] cells)
        {
            if (cells == null)
            {
                return null;
            }
            var (startIdx, headerMap) = TestCenterExcelSheetManager.FindHeaderIdxAndCreateHeaderMap(cells);

            List<MaterialData> returnList = new List<MaterialData>();

            // The header literals must match those SaveMaterialDataAsExcelSheet writes.
            int idxMaterial = headerMap.ContainsKey("Material") ? headerMap["Material"] : -1;
            int idxMaterialkurztext = headerMap.ContainsKey("Materialkurztext") ? headerMap["Materialkurztext"] : -1;

            for (int r = startIdx + 1; r < cells.GetLength(0); ++r)
            {
                var entry = new MaterialData();

                if (idxMaterial >= 0)
                {
                    entry.Material = cells[r, idxMaterial];
                }
                if (idxMaterialkurztext >= 0)
                {
                    entry.Materialkurztext = cells[r, idxMaterialkurztext];
                }

                // A row counts only if it has a Material value.
                if (!string.IsNullOrEmpty(entry.Material))
                {
                    returnList.Add(entry);
                }
            }
            return returnList;
        }

        private void SaveMaterialDataAsExcelSheet(ExcelPackage package)
        {
            if (_listMaterialData == null)
            {
                return;
            }
            var sheet = package.Workbook.Worksheets.Add(_workSheetNameMaterialData);
            var cells = sheet.Cells;
            int row = 1;
            int col = 1;
            cells[row, col++].Value = "Material";
            cells[row, col++].Value = "Materialkurztext";
            using (var range = cells[1, 1, 1, col - 1])
            {
                range.Style.Font.Bold = true;

                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.DarkBlue);
                range.Style.Font.Color.SetColor(System.Drawing.Color.White);
            }
            sheet.View.FreezePanes(2, 1);

            row = 2;
            foreach (var entry in _listMaterialData)
            {
                col = 1;
                cells[row, col++].Value = entry.Material;
                cells[row, col++].Value = entry.Materialkurztext;

                row++;
            }
            // col is 3 after each row, so the fitted range covers columns 1 and 2.
            cells[1, 1, row - 1, col - 1].AutoFitColumns(); 
        }

        #endregion

        // personnel data

        public class UserPersonnelNumber
        {
            /// <summary>
            /// UserName and PersonnelNumber are the JSON member names InitPersonnel deserializes
            /// the personnel response into.
            /// </summary>
            public string UserName { get; set; }
            public string PersonnelNumber { get; set; }
        }
        
        public void PersonnelLoadFromXls(string nameWithoutPath, bool fileMustExist = true)
        {
            if (_cfgPathWithoutName == null)
            {
                return;
            }
            string fileWithPath = System.IO.Path.Combine(_cfgPathWithoutName, nameWithoutPath);
            if (!System.IO.File.Exists(fileWithPath))
            {
                if (fileMustExist)
                {
                    throw new System.IO.FileNotFoundException(fileWithPath);
                }
                return;
            }
            TestCenterExcelSheetManager xlsxManager = new TestCenterExcelSheetManager { PasswordZip = _zipPassword };
            string[] workSheetNames = new string[]
            {
                _workSheetNamePersonnelNumber,
            };
            xlsxManager.ReadSheets(fileWithPath, workSheetNames);

            // Replaces the map object rather than merging into it. If the sheet is absent, the map
            // becomes null and later personnel saves write nothing.
            _dictPersonnelNumberToName = LoadPersonnelDataFromExcelSheet(xlsxManager.GetCells(_workSheetNamePersonnelNumber));
        }
        
        /// <summary>
        /// Same delete-then-write sequence as the VELTEVIK backup, under the same cross-instance mutex.
        /// </summary>
        public void PersonnelSaveAsXls(string nameWithoutPath, bool useMutex)
        {
            if (_cfgPathWithoutName == null)
            {
                return;
            }
            Mutex globalMutexApplication = useMutex ? MultiInstanceHelper.GetMutex() : null;
            try
            {
                string fileWithPath = System.IO.Path.Combine(_cfgPathWithoutName, nameWithoutPath);
                System.IO.FileInfo file = new System.IO.FileInfo(fileWithPath);
                if (file.Exists)
                {
                    file.Delete();
                }
                System.IO.Stream xlsDataStream = new System.IO.MemoryStream();
                using (ExcelPackage package = new ExcelPackage(xlsDataStream))
                {
                    SavePersonnelDataAsExcelSheet(package);

                    package.Workbook.Properties.Author = "TestCenter";
                    package.Save();

                    xlsDataStream.Position = 0;
                }
                // The entry inside the zip is always named PersonnelBackup.xlsx, whatever outer
                // file name is passed in.
                var x = new (string nameWithExtension, System.IO.Stream fileDataStream)[]
                {
                    new("PersonnelBackup.xlsx", xlsDataStream)
                };
                ZipUtility.CreateEncryptedZipFileFromStreamList(fileWithPath, _zipPassword, x);
            }
            finally
            {
                MultiInstanceHelper.ReleaseMutex(globalMutexApplication);
            }
        }

        public Dictionary<string, string> LoadPersonnelData()
        {
            // Returns the live map, not a copy; it is null after a backup load that found no
            // personnel sheet.
            return _dictPersonnelNumberToName;
        }

        private Dictionary<string, string> LoadPersonnelDataFromExcelSheet(string[,] cells)
        {
            if (cells == null)
            {
                return null;
            }
            var (startIdx, headerMap) = TestCenterExcelSheetManager.FindHeaderIdxAndCreateHeaderMap(cells);

            Dictionary<string, string> retDict = new Dictionary<string, string>();

            // The number column's header is the same text as the sheet name, matching what
            // SavePersonnelDataAsExcelSheet writes in its first header cell.
            int idxPersonnelNumber = headerMap.ContainsKey(_workSheetNamePersonnelNumber) ? headerMap[_workSheetNamePersonnelNumber] : -1;
            int idxUserName = headerMap.ContainsKey("UserName") ? headerMap["UserName"] : -1;

            for (int r = startIdx + 1; r < cells.GetLength(0); ++r)
            {
                // TrimStart('0') mirrors the int.Parse normalisation of the download path, so
                // '0012345' becomes '12345'. Add throws on a repeated key, which ends the whole
                // load with that exception.
                retDict.Add(cells[r, idxPersonnelNumber].TrimStart('0'), cells[r, idxUserName]);
            }
            return retDict;
        }

        private void SavePersonnelDataAsExcelSheet(ExcelPackage package)
        {
            if (_dictPersonnelNumberToName == null)
            {
                return;
            }
            var sheet = package.Workbook.Worksheets.Add(_workSheetNamePersonnelNumber);
            var cells = sheet.Cells;
            int row = 1;
            int col = 1;
            // The header cells are the sheet-name constant and UserName, the two texts the loader
            // reads back.
            cells[row, col++].Value = _workSheetNamePersonnelNumber;
            cells[row, col++].Value = "UserName";
            using (var range = cells[1, 1, 1, col - 1])
            {
                range.Style.Font.Bold = true;

                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.DarkBlue);
                range.Style.Font.Color.SetColor(System.Drawing.Color.White);
            }
            sheet.View.FreezePanes(2, 1);

            row = 2;
            // Rows follow the dictionary's enumeration order, and keys are written as text in
            // their form without leading zeros.
            foreach (var entry in _dictPersonnelNumberToName)
            {
                col = 1;
                cells[row, col++].Value = entry.Key;
                cells[row, col++].Value = entry.Value;

                row++;
            }
            cells[1, 1, row - 1, col - 1].AutoFitColumns();
        }


        #endregion

        #region private properties

        // Keys are PersonnelNumber
        // Values are the user name without the domain part before the '\'
        private Dictionary<string, string> _dictPersonnelNumberToName = new Dictionary<string, string>();

        /// <summary>
        /// Shared by the equipment sheet writer and reader; both must use the same pattern for
        /// dates to survive a save and reload.
        /// </summary>
        private string _dateTimeFormatXls = "dd.MM.yyyy HH:mm:ss";

        // VELTEVIK worksheets
        private const string _workSheetNameEquipmentData = "EquipmentData";
        /// <summary>
        /// Sheet names are used both when writing and when asking the reader for sheets, so
        /// renaming one leaves existing backups without that sheet on load.
        /// </summary>
        private const string _workSheetNameProductionTask = "ProductionTask";
        private const string _workSheetNameMaterialData = "MaterialData";
        /// <summary>
        /// Also serves as the header of the number column in the personnel sheet.
        /// </summary>
        private const string _workSheetNamePersonnelNumber = "PersonnelNumber";

        // default names
        private string _veltevikBackupName = "ProductionTaskService.tcsf";
        /// <summary>
        /// File names inside the config folder; the names of the xlsx entries within the zips are
        /// set separately in the save methods.
        /// </summary>
        private string _personnelBackupName = "Personnel.tcsf";
        /// <summary>
        /// Used both to encrypt and to open the backups, so changing it leaves existing backup
        /// files unreadable.
        /// </summary>
        private string _zipPassword = "YOUR_ZIP_PASSWORD";

        // cols of EquipmentData
        private const string _colEquipment = "Equipment";
        /// <summary>
        /// Column headers for the equipment sheet; they only need to match between writer and
        /// reader, not the JSON names.
        /// </summary>
        private const string _colEquipmentbezeichnung = "Equipmentbezeichnung";
        private const string _colHerstellerteilnummer = "Herstellerteilnummer";
        private const string _colEquipmentGueltigBis = "EquipmentGueltigbis";
        private const string _colWartungGueltigBis = "WartungGueltigbis";

        // data from VELTEVIK
        private List<EquipmentData> _listEquipmentData;
        /// <summary>
        /// All three lists stay null until a download or backup load succeeds, and each lookup
        /// returns null in that state.
        /// </summary>
        private List<ProductionTask> _listProductionTask;
        private List<MaterialData> _listMaterialData;

        // path
        private string _cfgPathWithoutName;

        #endregion

        #region private functions

        /// <summary>
        /// Each logging helper falls back to the class name as the log context when none is given.
        /// </summary>
        private static void LogInfo(string message, string context = null)
        {
            if (context == null)
            {
                context = DefaultContext;
            }
            TcLog4NetWrapper.LogInfo(message, context);
        }

        private static void LogWarn(string message, string context = null)
        {
            if (context == null)
            {
                context = DefaultContext;
            }
            TcLog4NetWrapper.LogWarn(message, context);
        }

        private static void LogError(string message, string context = null)
        {
            if (context == null)
            {
                context = DefaultContext;
            }
            TcLog4NetWrapper.LogError(message, context);
        }

        private static void LogError(Exception e, string context = null)
        {
            if (context == null)
            {
                context = DefaultContext;
            }
            TcLog4NetWrapper.LogError(e, context);
        }

        private static string DefaultContext { get { return nameof(ProductionTaskService); } }

        #endregion
    }
}
