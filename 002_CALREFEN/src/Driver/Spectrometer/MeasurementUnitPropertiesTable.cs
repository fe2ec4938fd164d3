/*
 * Loads a spreadsheet of spectrometer settings, one row per device and profile, either from a
 * given file path or from an embedded resource copied to a temporary file. ParseTable narrows the
 * worksheet to its used range. GetColumnsFromHeader then matches the two header rows against the
 * group and field texts attached to the TableHeader enum members, which maps each setting to a
 * column. Each data row becomes a DeviceInformation in a two-level dictionary keyed by device
 * name, then profile name. The dictionary is filled only by the constructors. The public getters
 * only read it, logging and returning null when a lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using OfficeOpenXml;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.Spectrometer
{
    public class MeasurementUnitPropertiesTable
    {
        /// <summary>
        /// Live view of the outer dictionary's keys. A device appears here once any of its rows had
        /// a name, even if every profile row for it failed to parse.
        /// </summary>
        public IEnumerable<string> Devices => _deviceProperties.Keys;

        /// <summary>
        /// Holds the four settings groups parsed from a single spreadsheet row, stored under one
        /// device name and one profile name.
        /// </summary>
        private class DeviceInformation
        {
            internal IInternalReferenceMeasurementSettings InternalReferenceMeasurementSettings { get; set; }
            internal ISpectralExternalReferenceMeasurementSettings SpectralExternalReferenceMeasurementSettings { get; set; }
            internal IReferenceMeasurementVerificationSettings ReferenceMeasurementVerificationSettings { get; set; }
            internal IInterpolationSettings InterpolationSettings { get; set; }
        }

        /// <summary>
        /// Accepted cell texts for each dark-measurement timing, compared case-insensitively by
        /// GetDarkOnExternalReferenceBehavior; as arrays, each can take further spellings without
        /// changing that method.
        /// </summary>
        private readonly string[] _darkOnExternalWhite = { "Nach Weißmessung" };
        private readonly string[] _darkOnExternalBlack = { "Nach Schwarzmessung" };
        private readonly string[] _darkOnExternalWhiteAndBlack = { "Nach Weiß- und Schwarzmessung" };
        private readonly string[] _darkOnExternalWhiteNever = { "Nie" };
        /// <summary>
        /// Outer key is the device name cell, inner key is the profile name cell, where an empty
        /// cell becomes string.Empty, the key the one-argument getters use as the default profile.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, DeviceInformation /* ProfileName */ >> _deviceProperties = new Dictionary<string, Dictionary<string, DeviceInformation>>();

        /// <summary>
        /// Parses the file eagerly, so a constructed instance is already fully populated; a missing
        /// path fails here with FileNotFoundException rather than later during lookup.
        /// </summary>
        public MeasurementUnitPropertiesTable(string filePathToExcelFile)
        {
            if (!File.Exists(filePathToExcelFile))
            {
                throw new FileNotFoundException(filePathToExcelFile);
            }

            ParseTable(filePathToExcelFile);
        }

        /// <summary>
        /// Reads the table shipped inside the assembly; because ParseTable opens the workbook
        /// through a FileInfo, the resource stream is first written out to disk.
        /// </summary>
        public MeasurementUnitPropertiesTable()
        {
            using (var measurementUnitPropertiesTableResource = Assembly.GetExecutingAssembly().GetManifestResourceStream("Spectrometer.MeasurementUnitPropertiesTable.xlsx"))
            {
                // Path.GetTempFileName creates an empty file, which File.OpenWrite then overwrites
                // with the resource bytes before parsing.
                var tempFile = Path.GetTempFileName();
                try
                {
                    using (var fileStream = File.OpenWrite(tempFile))
                    {
                        measurementUnitPropertiesTableResource.CopyTo(fileStream);
                    }

                    // ParseTable disposes its ExcelPackage before returning, so the file is no
                    // longer held open when the finally block deletes it.
                    ParseTable(tempFile);
                }
                finally
                {
                    // Runs whether parsing succeeded or threw, so no temporary copy is left behind
                    // either way.
                    File.Delete(tempFile);
                }
            }
        }

        /// <summary>
        /// Shorthand for the default profile, i.e. rows whose profile name cell was empty.
        /// </summary>
        public IInternalReferenceMeasurementSettings GetInternalReferenceMeasurementSettings(string deviceName)
        {
            return GetInternalReferenceMeasurementSettings(deviceName, string.Empty /* default profile */);
        }

        public IInternalReferenceMeasurementSettings GetInternalReferenceMeasurementSettings(string deviceName, string profileName)
        {
            try
            {
                // An unknown device or profile throws KeyNotFoundException from the indexer; the
                // catch turns any such exception into a log entry and a null result, so callers
                // must check for null. The other three getter pairs work the same way on their own
                // settings group.
                return _deviceProperties[deviceName][profileName].InternalReferenceMeasurementSettings;
            }
            catch (Exception ex)
            {
                Logger.Error($"Unable to parse internal reference options for device \"{deviceName}\" with profile \"{profileName}\": {ex.GetWellFormatedExceptionTree()}");
            }
            return null;
        }

        public ISpectralExternalReferenceMeasurementSettings GetExternalReferenceMeasurementSettings(string deviceName)
        {
            return GetExternalReferenceMeasurementSettings(deviceName, string.Empty /* default profile */);
        }

        /// <summary>
        /// Same lookup as the internal reference getter, returning the external reference group of
        /// the stored row.
        /// </summary>
        public ISpectralExternalReferenceMeasurementSettings GetExternalReferenceMeasurementSettings(string deviceName, string profileName)
        {
            try
            {
                return _deviceProperties[deviceName][profileName].SpectralExternalReferenceMeasurementSettings;
            }
            catch (Exception ex)
            {
                Logger.Error($"Unable to parse external reference settings for device \"{deviceName}\" with profile \"{profileName}\": {ex.GetWellFormatedExceptionTree()}");
            }
            return null;
        }

        public IReferenceMeasurementVerificationSettings GetReferenceMeasurementVerificationSettings(string deviceName)
        {
            return GetReferenceMeasurementVerificationSettings(deviceName, string.Empty /* default profile */);
        }

        /// <summary>
        /// Same lookup pattern, returning the verification thresholds parsed for that device and
        /// profile.
        /// </summary>
        public IReferenceMeasurementVerificationSettings GetReferenceMeasurementVerificationSettings(string deviceName, string profileName)
        {
            try
            {
                return _deviceProperties[deviceName][profileName].ReferenceMeasurementVerificationSettings;
            }
            catch (Exception ex)
            {
                Logger.Error($"Unable to parse reference verification settings for device \"{deviceName}\" with profile \"{profileName}\": {ex.GetWellFormatedExceptionTree()}");
            }
            return null;
        }

        public IInterpolationSettings GetInterpolationSettings(string deviceName)
        {
            return GetInterpolationSettings(deviceName, string.Empty /* default profile */);
        }

        /// <summary>
        /// Same lookup pattern, returning the interpolation range and step parsed for that device
        /// and profile.
        /// </summary>
        public IInterpolationSettings GetInterpolationSettings(string deviceName, string profileName)
        {
            try
            {
                return _deviceProperties[deviceName][profileName].InterpolationSettings;
            }
            catch (Exception ex)
            {
                Logger.Error($"Unable to parse interpolation settings for device \"{deviceName}\" with profile \"{profileName}\": {ex.GetWellFormatedExceptionTree()}");
            }
            return null;
        }

        /// <summary>
        /// Create a dictionary for an excel row from a certain point and fill it with the values of the given row
        /// </summary>
        /// <param name="cells">One worksheetof the excel document</param>
        /// <param name="firstFieldValue">The first value to going on from. The line with this value is read out.</param>
        /// <param name="columns">Number of entries in this line to read out</param>
        static Dictionary<int, string> GetFieldStringsFromRow(ExcelRange cells, string firstFieldValue, int columns = 0)
        {
            // A column count of 0 means read the full width of the range passed in.
            if (columns == 0)
            {
                columns = cells.Columns;
            }
            // Row starts at 0 and is pre-incremented, so the first cell tested is row 1, column 1;
            // the loop stops at the first row whose column-1 text equals firstFieldValue.
            var row = 0;
            // Find the row with the info we need
            while (cells[++row, 1].GetValue<string>() != firstFieldValue) ;

            var fields = new Dictionary<int, string>();
            // Empty cells inherit the previous column's text, which spreads a group header written
            // once over its following columns. Example: group row "Allgemeine Informationen",
            // empty, empty, "Optionen der internen Referenz" gives columns 1 to 3 the first group
            // and column 4 the second. Column 1 holds firstFieldValue itself, so it never needs a
            // previous entry.
            for (var i = 1; i <= columns; i++)
            {
                fields.Add(i, cells[row, i].GetValue<string>() ?? fields[i - 1]);
            }
            return fields;
        }
        /// <summary>
        /// Pairs the text from the group header row with the text from the field header row;
        /// together they identify exactly one column, since field texts such as "Automatische
        /// Messung" repeat under different groups.
        /// </summary>
        private sealed class TableHeaderAttribute : Attribute
        {
            internal string Group { get; }
            internal string Field { get; }

            internal TableHeaderAttribute(string group, string field)
            {
                Group = group;
                Field = field;
            }
        }

        /// <summary>
        /// Every setting the parser reads has a member here, and its attribute gives the header
        /// texts used to find its column. Adding a column needs both a member and a matching read
        /// in ParseDevice. The first member's texts also serve as the column-1 markers of the two
        /// header rows.
        /// </summary>
        private enum TableHeader
        {
            [TableHeader("Allgemeine Informationen", "Gerätekategorie")]
            GeneralInformationDeviceCategory,
            [TableHeader("Allgemeine Informationen", "Gerätename")]
            GeneralInformationDeviceName,
            [TableHeader("Allgemeine Informationen", "Profilname")]
            GeneralInformationProfileName,
            [TableHeader("Optionen der internen Referenz", "Automatische Messung")]
            InternalReferenceAutomaticMeasurement,
            [TableHeader("Optionen der internen Referenz", "Temperaturänderungen überwachen")]
            InternalReferenceVerifyDeltaTemperature,
            [TableHeader("Optionen der internen Referenz", "Kritische Temperaturdifferenz")]
            InternalReferenceDeltaTemperature,
            [TableHeader("Optionen der internen Referenz", "Max. Zeit zw. Messungen [s]")]
            InternalReferenceMaxRefreshTime,
            [TableHeader("Optionen der internen Referenz", "Karenzzeit [s]")]
            InternalReferenceKarenzTime,
            [TableHeader("Optionen der externen Referenz", "Automatische Messung")]
            ExternalReferenceAutomaticMeasurement,
            [TableHeader("Optionen der externen Referenz", "Integrationszeit bestimmen")]
            ExternalReferenceDetermineIntegrationTime,
            [TableHeader("Optionen der externen Referenz", "Minimumreferenz ignorieren")]
            ExternalReferenceIgnoreMinimumReferenceForNormalization,
            [TableHeader("Optionen der externen Referenz", "Zeitpunkt der Dunkelmessung")]
            ExternalReferenceDarkBehavior,
            [TableHeader("Optionen der externen Referenz", "Max. Zeit zw. Messungen [s]")]
            ExternalReferenceMaxRefreshTime,
            [TableHeader("Optionen der externen Referenz", "Karenzzeit [s]")]
            ExternalReferenceKarenzTime,
            [TableHeader("Bewertung der Referenzmessungen", "Bewertung der Integrationszeit")]
            ReferenceVerificationVerifyIntegrationTime,
            [TableHeader("Bewertung der Referenzmessungen", "Obergrenze Integrationszeit")]
            ReferenceVerificationCriticalIntegrationTime,
            [TableHeader("Bewertung der Referenzmessungen", "Bewertung des Dunkelsignals")]
            ReferenceVerificationVerifyDarkLevel,
            [TableHeader("Bewertung der Referenzmessungen", "Obergrenze Dunkelsignal")]
            ReferenceVerificationCriticalDarkLevel,
            [TableHeader("Bewertung der Referenzmessungen", "Bewertung des Rohsignals")]
            ReferenceVerificationVerifySignalLevel,
            [TableHeader("Bewertung der Referenzmessungen", "Obere Fehlergrenze")]
            ReferenceVerificationErrorMaxSignalLevel,
            [TableHeader("Bewertung der Referenzmessungen", "Obere Warngrenze")]
            ReferenceVerificationWarningMaxSignalLevel,
            [TableHeader("Bewertung der Referenzmessungen", "Untere Warngrenze")]
            ReferenceVerificationWarningMinSignalLevel,
            [TableHeader("Bewertung der Referenzmessungen", "Untere Fehlergrenze")]
            ReferenceVerificationErrorMinSignalLevel,
            [TableHeader("Bewertung der Referenzmessungen", "Bewertung des Nettosignals")]
            ReferenceVerificationVerifyNettoSignalLevel,
            [TableHeader("Bewertung der Referenzmessungen", "Untergrenze im Maximum")]
            ReferenceVerificationCriticalNettoSignalAtMaxLevel,
            [TableHeader("Bewertung der Referenzmessungen", "Untergrenze im Interpolationsbereich")]
            ReferenceVerificationCriticalNettoSignalInInterpolRangeLevel,
            [TableHeader("Bewertung der Referenzmessungen", "Bewertung der Schwarzmessung")]
            ReferenceVerificationVerifyBlackLevel,
            [TableHeader("Bewertung der Referenzmessungen", "Obergrenze Schwarzmessung")]
            ReferenceVerificationCriticalBlackLevel,
            [TableHeader("Bewertung der Referenzmessungen", "Bewertung der Lampenstabilisierung")]
            ReferenceVerificationVerifyExtendedLampSwitchTime,
            [TableHeader("Interpolationseinstellungen", "Interpolation benutzen")]
            InterpolationUseInterpolatedResultWavelengths,
            [TableHeader("Interpolationseinstellungen", "Automatisch ermitteln")]
            InterpolationWaveAutoDetect,
            [TableHeader("Interpolationseinstellungen", "Anfangswellenlänge")]
            InterpolationStartWave,
            [TableHeader("Interpolationseinstellungen", "Endwellenlänge")]
            InterpolationEndWave,
            [TableHeader("Interpolationseinstellungen", "Schrittweite")]
            InterpolationStepWidth,
            [TableHeader("Interpolationseinstellungen", "Verknüpfungswellenlänge")]
            InterpolationMergeWavelength
        }

        /// <summary>
        /// Reads the attribute through reflection on the enum field with the same name as the
        /// value; returns null when that member has none.
        /// </summary>
        private static TableHeaderAttribute GetTableHeaderAttribute(TableHeader header)
        {
            return ((TableHeaderAttribute[])header.GetType().GetMember(header.ToString())[0].GetCustomAttributes(typeof(TableHeaderAttribute), false)).FirstOrDefault();
        }

        private static Dictionary<TableHeader, int> GetColumnsFromHeader(ExcelRange cells)
        {
            // The group and field texts of this member are searched for in column 1 to locate the
            // group header row and the field header row.
            var tableHeader = GetTableHeaderAttribute(TableHeader.GeneralInformationDeviceCategory);
            if (tableHeader == null)
            {
                Logger.Error("Unable to find row identifiers for parsing Excel file.");
                return null;
            }
            // Create dictionary of groupname per column (e.g. General information) and one of the fieldnames (e.g. "Device category")
            var headerGroupNames = GetFieldStringsFromRow(cells, tableHeader.Group);
            // Reading the field row with the group row's count keeps both dictionaries on the same
            // column keys, 1 to Count, so they can be joined by key below.
            var headerFields = GetFieldStringsFromRow(cells, tableHeader.Field, headerGroupNames.Count);

            var allHeaderValues = (TableHeader[])Enum.GetValues(typeof(TableHeader));

            var columnsByHeaderValues = new Dictionary<TableHeader, int>();
            // GetMembers also returns the enum's methods and special value field; these carry no
            // TableHeaderAttribute and are skipped by the null check.
            foreach (var enumMember in typeof(TableHeader).GetMembers())
            {
                var tableHeaderAttribute = (TableHeaderAttribute)enumMember.GetCustomAttributes(typeof(TableHeaderAttribute), false).FirstOrDefault();
                if (tableHeaderAttribute != null)
                {
                    // Maps the reflected field back to its enum value by matching names.
                    var tableHeaderValue = allHeaderValues.FirstOrDefault(e => e.ToString() == enumMember.Name);

                    // A column matches only when its field text equals the attribute's field and
                    // the group text in that same column equals the attribute's group. The first
                    // such column wins.
                    var header = headerFields.FirstOrDefault(field => field.Value == tableHeaderAttribute.Field && headerGroupNames.Any(group => group.Key == field.Key && group.Value == tableHeaderAttribute.Group));
                    // A default KeyValuePair has a null Value, which marks a header not found in
                    // the sheet; it is left out of the map. ParseDevice then throws
                    // KeyNotFoundException for every row, and ParseTable logs and skips that row.
                    if (header.Value != null)
                    {
                        columnsByHeaderValues.Add(tableHeaderValue, header.Key);
                    }
                }
            }
            return columnsByHeaderValues;
        }

        /// <summary>
        /// Finds the bounding box of non-empty cells by scanning rows 1 to 999 and columns 1 to
        /// 1000. The result always starts at cell (1,1), so row and column numbers inside it equal
        /// worksheet numbers.
        /// </summary>
        private ExcelRange GetUsedExcelRange(ExcelRange cells)
        {
            var maxRow = 0;
            var maxCol = 0;
            // Find max size of range
            for (var row = 1; row < 1000; row++)
            {
                for (var col = 1; col <= 1000; col++)
                {
                    if (!string.IsNullOrEmpty(cells[row, col].GetValue<string>()))
                    {
                        // Row and column maxima are tracked separately. For example, the only
                        // texts being at (2,5) and (7,3) give a range of 7 rows by 5 columns.
                        maxRow = row > maxRow ? row : maxRow;
                        maxCol = col > maxCol ? col : maxCol;
                    }
                }
            }
            // Narrowing to the used range keeps cells.Rows and cells.Columns small; ParseTable and
            // GetFieldStringsFromRow loop over these sizes instead of the whole sheet.
            return cells[1, 1, maxRow, maxCol];
        }

        /// <summary>
        /// Fills _deviceProperties from the worksheet: used range, then header-to-column map, then
        /// one DeviceInformation per data row.
        /// </summary>
        private void ParseTable(string excelFile)
        {
            using (var package = new ExcelPackage(new FileInfo(excelFile)))
            {
                // Only the worksheet at index 1 of the workbook is read; other sheets are ignored.
                var cells = GetUsedExcelRange(package.Workbook.Worksheets[1].Cells);
                var rows = cells.Rows;

                var columnsByHeaderValues = GetColumnsFromHeader(cells);
                // First two rows contain headers - start with row #3
                for (var row = 3; row <= rows; row++)
                {
                    // The device and profile name columns are looked up directly, so a sheet
                    // lacking either header throws out of ParseTable and out of the constructor,
                    // unlike other missing columns.
                    var deviceName = cells[row, columnsByHeaderValues[TableHeader.GeneralInformationDeviceName]].GetValue<string>();

                    // Rows without a device name, such as blank spacer rows, are skipped entirely.
                    if (deviceName != null)
                    {
                        // The device key is added before its row is parsed, so it stays in Devices
                        // even when ParseDevice fails for that row.
                        if (!_deviceProperties.ContainsKey(deviceName))
                        {
                            _deviceProperties.Add(deviceName, new Dictionary<string, DeviceInformation>());
                        }
                        // An empty profile cell becomes string.Empty, which makes that row the
                        // device's default profile.
                        var profileName = cells[row, columnsByHeaderValues[TableHeader.GeneralInformationProfileName]].GetValue<string>() ?? string.Empty;
                        // When the same device and profile appear twice, the earlier row is kept
                        // and later duplicates are silently ignored.
                        if (!_deviceProperties[deviceName].ContainsKey(profileName))
                        {
                            try
                            {
                                // A row that fails to parse is logged and left out, so one bad row
                                // does not stop the rows after it from loading.
                                _deviceProperties[deviceName].Add(profileName, ParseDevice(cells, row, columnsByHeaderValues));
                            }
                            catch (Exception ex)
                            {
                                Logger.Error($"Unable to parse device \"{deviceName}\" with profile \"{profileName}\": {ex.GetWellFormatedExceptionTree()}");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds all four settings groups from one row, finding each cell through the column map.
        /// Any header absent from that map throws KeyNotFoundException, which rejects the whole row
        /// rather than only the affected setting.
        /// </summary>
        private DeviceInformation ParseDevice(ExcelRange cells, int row, Dictionary<TableHeader, int> columns)
        {
            // Each value goes through GetValueOrDefault with the target type of its property. The
            // dark-measurement timing is the only value read as text, to be translated into an
            // enum value.
            return new DeviceInformation
            {
                InternalReferenceMeasurementSettings = new InternalReferenceSettings
                {
                    AutomaticInternalReferenceMeasurement = cells[row, columns[TableHeader.InternalReferenceAutomaticMeasurement]].GetValueOrDefault<bool>(),
                    VerifyDeltaTemperature = cells[row, columns[TableHeader.InternalReferenceVerifyDeltaTemperature]].GetValueOrDefault<bool>(),
                    DeltaTemperatureInGrad = cells[row, columns[TableHeader.InternalReferenceDeltaTemperature]].GetValueOrDefault<double>(),
                    MaxRefreshTimeInSecondsForInternalReference = cells[row, columns[TableHeader.InternalReferenceMaxRefreshTime]].GetValueOrDefault<int>(),
                    DefermentPeriodForInternalReference = cells[row, columns[TableHeader.InternalReferenceKarenzTime]].GetValueOrDefault<int>()
                },
                SpectralExternalReferenceMeasurementSettings = new SpectralExternalReferenceSettings
                {
                    AutomaticExternalReferenceMeasurement = cells[row, columns[TableHeader.ExternalReferenceAutomaticMeasurement]].GetValueOrDefault<bool>(),
                    DetermineIntegrationTimeOnExternalReference = cells[row, columns[TableHeader.ExternalReferenceDetermineIntegrationTime]].GetValueOrDefault<bool>(),
                    IgnoresMinimumReferenceForNormalization = cells[row, columns[TableHeader.ExternalReferenceIgnoreMinimumReferenceForNormalization]].GetValueOrDefault<bool>(),
                    DarkOnExternalReferenceBehavior = GetDarkOnExternalReferenceBehavior(cells[row, columns[TableHeader.ExternalReferenceDarkBehavior]].GetValueOrDefault<string>()),
                    MaxRefreshTimeInSecondsForExternalReference = cells[row, columns[TableHeader.ExternalReferenceMaxRefreshTime]].GetValueOrDefault<int>(),
                    DefermentPeriodForExternalReference = cells[row, columns[TableHeader.ExternalReferenceKarenzTime]].GetValueOrDefault<int>()
                },
                ReferenceMeasurementVerificationSettings = new ReferenceMeasurementVerificationSettings
                {
                    VerifyIntegrationTime = cells[row, columns[TableHeader.ReferenceVerificationVerifyIntegrationTime]].GetValueOrDefault<bool>(),
                    CriticalIntegrationTime = cells[row, columns[TableHeader.ReferenceVerificationCriticalIntegrationTime]].GetValueOrDefault<double>(),
                    VerifyDarkLevel = cells[row, columns[TableHeader.ReferenceVerificationVerifyDarkLevel]].GetValueOrDefault<bool>(),
                    CriticalDarkLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationCriticalDarkLevel]].GetValueOrDefault<double>(),
                    VerifySignalLevel = cells[row, columns[TableHeader.ReferenceVerificationVerifySignalLevel]].GetValueOrDefault<bool>(),
                    ErrorMaxSignalLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationErrorMaxSignalLevel]].GetValueOrDefault<double>(),
                    WarningMaxSignalLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationWarningMaxSignalLevel]].GetValueOrDefault<double>(),
                    WarningMinSignalLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationWarningMinSignalLevel]].GetValueOrDefault<double>(),
                    ErrorMinSignalLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationErrorMinSignalLevel]].GetValueOrDefault<double>(),
                    VerifyNettoSignalLevel = cells[row, columns[TableHeader.ReferenceVerificationVerifyNettoSignalLevel]].GetValueOrDefault<bool>(),
                    CriticalNettoSignalAtMaxLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationCriticalNettoSignalAtMaxLevel]].GetValueOrDefault<double>(),
                    CriticalNettoSignalInInterpolRangeLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationCriticalNettoSignalInInterpolRangeLevel]].GetValueOrDefault<double>(),
                    VerifyBlackLevel = cells[row, columns[TableHeader.ReferenceVerificationVerifyBlackLevel]].GetValueOrDefault<bool>(),
                    CriticalBlackLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationCriticalBlackLevel]].GetValueOrDefault<double>(),
                    VerifyExtendedLampSwitchTime = cells[row, columns[TableHeader.ReferenceVerificationVerifyExtendedLampSwitchTime]].GetValueOrDefault<bool>()
                },
                InterpolationSettings = new InterpolationSettings
                {
                    UseInterpolatedResultWavelengths = cells[row, columns[TableHeader.InterpolationUseInterpolatedResultWavelengths]].GetValueOrDefault<bool>(),
                    InterpolatedWaveAutoDetect = cells[row, columns[TableHeader.InterpolationWaveAutoDetect]].GetValueOrDefault<bool>(),
                    InterpolatedStartWave = cells[row, columns[TableHeader.InterpolationStartWave]].GetValueOrDefault<double>(),
                    InterpolatedEndWave = cells[row, columns[TableHeader.InterpolationEndWave]].GetValueOrDefault<double>(),
                    InterpolatedStepWidth = cells[row, columns[TableHeader.InterpolationStepWidth]].GetValueOrDefault<double>(),
                    MergeWavelength = cells[row, columns[TableHeader.InterpolationMergeWavelength]].GetValueOrDefault<double>(),
                }
            };
        }

        /// <summary>
        /// Translates the dark-measurement cell text into a DarkOnExternalReferenceBehavior.
        /// Comparison ignores case and uses the invariant culture, so "nie" and "NIE" both give
        /// Never.
        /// </summary>
        private DarkOnExternalReferenceBehavior GetDarkOnExternalReferenceBehavior(string value)
        {
            // The arrays are tried in a fixed order: after white, after black, after both, never.
            // Each array holds distinct text, so the order does not change which one matches.
            if (_darkOnExternalWhite.Any(db => string.Equals(db, value, StringComparison.InvariantCultureIgnoreCase)))
            {
                return DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement;
            }
            if (_darkOnExternalBlack.Any(db => string.Equals(db, value, StringComparison.InvariantCultureIgnoreCase)))
            {
                return DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurement;
            }
            if (_darkOnExternalWhiteAndBlack.Any(db => string.Equals(db, value, StringComparison.InvariantCultureIgnoreCase)))
            {
                return DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement;
            }
            if (_darkOnExternalWhiteNever.Any(db => string.Equals(db, value, StringComparison.InvariantCultureIgnoreCase)))
            {
                // An empty cell, a null value or any unrecognised text also falls through to
                // Never, so a typo in the sheet never causes a dark measurement to be scheduled.
                return DarkOnExternalReferenceBehavior.Never;
            }
            // fallback
            return DarkOnExternalReferenceBehavior.Never;
        }
    }
}
