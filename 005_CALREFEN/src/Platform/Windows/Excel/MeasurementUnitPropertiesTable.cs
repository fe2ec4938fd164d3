/*
 * Builds an in-memory lookup of per-device settings from an Excel sheet read with EPPlus, taken
 * either from a file path or from an embedded workbook resource. All parsing runs once, inside the
 * constructor: the used cell range is measured, the two header rows are found by the group and
 * field texts attached to TableHeader members, each header is mapped to its column, and every data
 * row from row 3 on becomes a DeviceInformation. Results go into a two-level dictionary keyed
 * first by a normalized category-plus-device key and then by profile name. The public getters only
 * read that dictionary, and they log and return null when a key is missing.
 */
using OfficeOpenXml;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Driver;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CALREFEN.Platform.Windows.Excel
{
	public class MeasurementUnitPropertiesTable
	{
		/// <summary>
		/// Accepted cell texts for the "Zeitpunkt der Dunkelmessung" column;
		/// GetDarkOnExternalReferenceBehavior compares them case-insensitively with the invariant
		/// culture, so each array can take more spellings without other changes.
		/// </summary>
		readonly string[] _darkOnExternalWhite = { "Nach Weißmessung" };
		readonly string[] _darkOnExternalBlack = { "Nach Schwarzmessung" };
		readonly string[] _darkOnExternalWhiteAndBlack = { "Nach Weiß- und Schwarzmessung" };
		readonly string[] _darkOnExternalWhiteNever = { "Nie" };

		/// <summary>
		/// Outer key comes from GetNormalizedKey; inner key is the profile name, with the empty
		/// string used for a row that has no profile. Only ParseTable writes to it, so the content
		/// is fixed once construction finishes.
		/// </summary>
		readonly Dictionary<string, Dictionary<string, DeviceInformation>> _deviceProperties =
			new Dictionary<string, Dictionary<string, DeviceInformation>>();

		/// <summary>
		/// Yields normalized keys (upper case, spaces removed), not the names as written in the
		/// sheet.
		/// </summary>
		public IEnumerable<string> Devices => _deviceProperties.Keys;
		/// <summary>
		/// Count of TableHeader members whose group and field pair was found in the header rows; it
		/// is less than NumberOfRequiredColumns when the sheet lacks some headers.
		/// </summary>
		public int NumberOfAvailableColumns { get; private set ; }
		/// <summary>
		/// Last is the sentinel after the 45 real headers (values 0 to 44), so this evaluates to
		/// 45.
		/// </summary>
		public int NumberOfRequiredColumns => (int)TableHeader.Last;

		#region constants
		const string group_AllgemeineInformationen = "Allgemeine Informationen";
		const string group_OptionenDerInternenReferenz = "Optionen der internen Referenz";
		const string group_OptionenDerExternenReferenz = "Optionen der externen Referenz";
		const string group_BewertungDerReferenzmessungen = "Bewertung der Referenzmessungen";
		const string group_Interpolationseinstellungen = "Interpolationseinstellungen";
		const string group_ErweiterteEinstellungen = "Erweiterte Einstellungen";
		const string group_Lampensteuerung = "Lampensteuerung";
		#endregion

		#region enums
		/// <summary>
		/// Binds an enum member to its text in the upper group header row and its text in the lower
		/// field header row. Both texts must match for a column to be assigned, because some field
		/// texts, such as "Automatische Messung" and "Karenzzeit [s]", appear under more than one
		/// group.
		/// </summary>
		sealed class TableHeaderAttribute : Attribute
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
		/// The numeric values are not column positions; columns are found by header text in
		/// GetColumnsFromHeader, so the sheet's column order can differ from this order.
		/// </summary>
		enum TableHeader
		{
			/// <summary>
			/// Besides naming a column, this member's group and field texts are the markers
			/// searched for in column 1 to find the two header rows.
			/// </summary>
			[TableHeaderAttribute(group_AllgemeineInformationen, "Gerätekategorie")]
			GeneralInformationDeviceCategory = 0,
			[TableHeaderAttribute(group_AllgemeineInformationen, "Gerätename")]
			GeneralInformationDeviceName= 1,
			[TableHeaderAttribute(group_AllgemeineInformationen, "Profilname")]
			GeneralInformationProfileName= 2,

			[TableHeaderAttribute(group_OptionenDerInternenReferenz, "Automatische Messung")]
			InternalReferenceAutomaticMeasurement = 3,
			[TableHeaderAttribute(group_OptionenDerInternenReferenz, "Temperaturänderungen überwachen")]
			InternalReferenceVerifyDeltaTemperature = 4,
			[TableHeaderAttribute(group_OptionenDerInternenReferenz, "Kritische Temperaturdifferenz")]
			InternalReferenceDeltaTemperature = 5,
			[TableHeaderAttribute(group_OptionenDerInternenReferenz, "Max. Zeit zw. Messungen [s]")]
			InternalReferenceMaxRefreshTime = 6,
			[TableHeaderAttribute(group_OptionenDerInternenReferenz, "Karenzzeit [s]")]
			InternalReferenceDermentPeriod = 7,

			[TableHeaderAttribute(group_OptionenDerExternenReferenz, "Automatische Messung")]
			ExternalReferenceAutomaticMeasurement = 8,
			[TableHeaderAttribute(group_OptionenDerExternenReferenz, "Integrationszeit bestimmen")]
			ExternalReferenceDetermineIntegrationTime = 9,
			[TableHeaderAttribute(group_OptionenDerExternenReferenz, "Minimumreferenz ignorieren")]
			ExternalReferenceIgnoreMinimumReferenceForNormalization = 10,
			[TableHeaderAttribute(group_OptionenDerExternenReferenz, "Zeitpunkt der Dunkelmessung")]
			ExternalReferenceDarkBehavior = 11,
			[TableHeaderAttribute(group_OptionenDerExternenReferenz, "Max. Zeit zw. Messungen [s]")]
			ExternalReferenceMaxRefreshTime = 12,
			[TableHeaderAttribute(group_OptionenDerExternenReferenz, "Karenzzeit [s]")]
			ExternalReferenceDefermentPeriod = 13,

			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Bewertung der Integrationszeit")]
			ReferenceVerificationVerifyIntegrationTime = 14,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Obergrenze Integrationszeit")]
			ReferenceVerificationCriticalIntegrationTime = 15,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Bewertung des Dunkelsignals")]
			ReferenceVerificationVerifyDarkLevel = 16,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Obergrenze Dunkelsignal")]
			ReferenceVerificationCriticalDarkLevel = 17,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Bewertung des Rohsignals")]
			ReferenceVerificationVerifySignalLevel = 18,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Obere Fehlergrenze")]
			ReferenceVerificationErrorMaxSignalLevel = 19,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Obere Warngrenze")]
			ReferenceVerificationWarningMaxSignalLevel = 20,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Untere Warngrenze")]
			ReferenceVerificationWarningMinSignalLevel = 21,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Untere Fehlergrenze")]
			ReferenceVerificationErrorMinSignalLevel = 22,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Bewertung des Nettosignals")]
			ReferenceVerificationVerifyNettoSignalLevel = 23,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Untergrenze im Maximum")]
			ReferenceVerificationCriticalNettoSignalAtMaxLevel = 24,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Untergrenze im Interpolationsbereich")]
			ReferenceVerificationCriticalNettoSignalInInterpolRangeLevel = 25,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Bewertung der Schwarzmessung")]
			ReferenceVerificationVerifyBlackLevel = 26,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Obergrenze Schwarzmessung")]
			ReferenceVerificationCriticalBlackLevel = 27,
			[TableHeaderAttribute(group_BewertungDerReferenzmessungen, "Bewertung der Lampenstabilisierung")]
			ReferenceVerificationVerifyExtendedLampSwitchTime = 28,

			[TableHeaderAttribute(group_Interpolationseinstellungen, "Interpolation benutzen")]
			InterpolationUseInterpolatedResultWavelengths = 29,
			[TableHeaderAttribute(group_Interpolationseinstellungen, "Automatisch ermitteln")]
			InterpolationWaveAutoDetect = 30,
			[TableHeaderAttribute(group_Interpolationseinstellungen, "Anfangswellenlänge")]
			InterpolationStartWave = 31,
			[TableHeaderAttribute(group_Interpolationseinstellungen, "Endwellenlänge")]
			InterpolationEndWave = 32,
			[TableHeaderAttribute(group_Interpolationseinstellungen, "Schrittweite")]
			InterpolationStepWidth = 33,
			[TableHeaderAttribute(group_Interpolationseinstellungen, "Verknüpfungswellenlänge")]
			InterpolationMergeWavelength = 34,
			[TableHeaderAttribute(group_Interpolationseinstellungen, "Externe Bereiche ignorieren")]
			IgnoreExternalRanges = 35,

			[TableHeaderAttribute(group_ErweiterteEinstellungen, "Strahlengang-Normalzustand")]
			DefaultMeasuringBeamState = 36,

			[TableHeaderAttribute(group_Lampensteuerung, "Lampentyp")]
			LampType = 37,
			[TableHeaderAttribute(group_Lampensteuerung, "Lampenzustand nach Initialisierung (offen/an)")]
			InitOpensMeasuringbeam = 38,
			[TableHeaderAttribute(group_Lampensteuerung, "Shutter verfügbar")]
			LampHasShutter = 39,
			[TableHeaderAttribute(group_Lampensteuerung, "Stabilisierungszeit in ms")]
			LampSwitchExtendedDelay = 40,
			[TableHeaderAttribute(group_Lampensteuerung, "Verzögerung nach 'Lampe an' in ms")]
			LampSwitchOnDelay = 41,
			[TableHeaderAttribute(group_Lampensteuerung, "Verzögerung nach 'Lampe aus' in ms")]
			LampSwitchOffDelay = 42,
			[TableHeaderAttribute(group_Lampensteuerung, "Verzögerung nach 'Shutter öffnen' in ms")]
			ShutterOpenDelay = 43,
			[TableHeaderAttribute(group_Lampensteuerung, "Verzögerung nach 'Shutter schließen' in ms")]
			ShutterCloseDelay = 44,

			/// <summary>
			/// Has no attribute, so the header matching skips it; it stays last so its value equals
			/// the header count.
			/// </summary>
			Last
		}
		#endregion


		/// <summary>
		/// Existence is checked through CalrefenFile, and a missing path raises
		/// FileNotFoundException with the path as the message before any parsing starts.
		/// </summary>
		public MeasurementUnitPropertiesTable(string filePathToExcelFile)
		{
			if (!CalrefenFile.Exists(filePathToExcelFile))
			{
				throw new FileNotFoundException(filePathToExcelFile);
			}

			ParseTable(filePathToExcelFile);
		}

		/// <summary>
		/// Reads the workbook shipped inside this assembly instead of a file on disk.
		/// </summary>
		public MeasurementUnitPropertiesTable()
		{
			var assembly = Assembly.GetExecutingAssembly();
			const string resourceName = "MeasurementUnitPropertiesTable.xlsx";

			// Matched by suffix because manifest resource names carry the default namespace and
			// folder path in front of the file name; the first match wins.
			var resourceFilename = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(resourceName, StringComparison.InvariantCultureIgnoreCase));

			using (var stream = assembly.GetManifestResourceStream(resourceFilename))
			{
				ParseTable(stream);
			}
		}

		/// <summary>
		/// Expects the normalized key from Devices or GetNormalizedKey, since the dictionary
		/// compares keys exactly. Returns null for an unknown device and also for a device with
		/// only one profile, so a non-null result always has two or more names, e.g. "" and "A".
		/// </summary>
		public IEnumerable<string> GetProfileNames(string deviceKey)
		{
			if (!_deviceProperties.ContainsKey(deviceKey))
			{
				return null;
			}

			var device = _deviceProperties[deviceKey];
			return (device?.Count ?? 0) < 2 ? null : device.Keys;
		}

		/// <summary>
		/// The empty profile name selects the entry made from a row whose profile cell was blank.
		/// </summary>
		public TableInternalReferenceMeasurementSettings GetInternalReferenceMeasurementSettings(string deviceName)
		{
			return GetInternalReferenceMeasurementSettings(deviceName, string.Empty);
		}

		/// <summary>
		/// A missing device or profile makes the indexer throw KeyNotFoundException, which is
		/// logged here and turned into null. The returned object is the instance stored during
		/// parsing, not a copy, so changes made by a caller are seen by later lookups.
		/// </summary>
		public TableInternalReferenceMeasurementSettings GetInternalReferenceMeasurementSettings(string deviceName, string profileName)
		{
			try
			{
				return _deviceProperties[deviceName][profileName].InternalReferenceMeasurementSettings;
			}
			catch (Exception e)
			{
				Logger.Error($"Unable to parse internal reference options for device \"{deviceName}\" with profile \"{profileName}\": {e.GetWellFormatedExceptionTree()}");
			}

			return null;
		}

		public TableExternalReferenceMeasurementSettings GetExternalReferenceMeasurementSettings(string deviceName)
		{
			return GetExternalReferenceMeasurementSettings(deviceName, string.Empty);
		}

		/// <summary>
		/// Same lookup pattern as the internal reference getter: exact key match, logged failure,
		/// null result, shared stored instance.
		/// </summary>
		public TableExternalReferenceMeasurementSettings GetExternalReferenceMeasurementSettings(string deviceName, string profileName)
		{
			try
			{
				return _deviceProperties[deviceName][profileName].ExternalReferenceMeasurementSettings;
			}
			catch (Exception e)
			{
				Logger.Error($"Unable to parse external reference settings for device \"{deviceName}\" with profile \"{profileName}\": {e.GetWellFormatedExceptionTree()}");
			}

			return null;
		}

		public TableReferenceMeasurementVerificationSettings GetReferenceMeasurementVerificationSettings(string deviceName)
		{
			return GetReferenceMeasurementVerificationSettings(deviceName, string.Empty);
		}

		/// <summary>
		/// Reads the reference verification section; lookup failures are logged and give null.
		/// </summary>
		public TableReferenceMeasurementVerificationSettings GetReferenceMeasurementVerificationSettings(string deviceName, string profileName)
		{
			try
			{
				return _deviceProperties[deviceName][profileName].ReferenceMeasurementVerificationSettings;
			}
			catch (Exception e)
			{
				Logger.Error($"Unable to parse reference verification settings for device \"{deviceName}\" with profile \"{profileName}\": {e.GetWellFormatedExceptionTree()}");
			}

			return null;
		}

		public TableInterpolationSettings GetInterpolationSettings(string deviceName)
		{
			return GetInterpolationSettings(deviceName, string.Empty);
		}

		/// <summary>
		/// Reads the interpolation section; lookup failures are logged and give null.
		/// </summary>
		public TableInterpolationSettings GetInterpolationSettings(string deviceName, string profileName)
		{
			try
			{
				return _deviceProperties[deviceName][profileName].InterpolationSettings;
			}
			catch (Exception e)
			{
				Logger.Error($"Unable to parse interpolation settings for device \"{deviceName}\" with profile \"{profileName}\": {e.GetWellFormatedExceptionTree()}");
			}
			return null;
		}

		public TableExtendedSettings GetExtendedSettings(string deviceName)
		{
			return GetExtendedSettings(deviceName, string.Empty);
		}

		/// <summary>
		/// Reads the extended section, whose beam state is still the raw cell text.
		/// </summary>
		public TableExtendedSettings GetExtendedSettings(string deviceName, string profileName)
		{
			try
			{
				return _deviceProperties[deviceName][profileName].ExtendedSettings;
			}
			catch (Exception e)
			{
				Logger.Error($"Unable to parse extended settings for device \"{deviceName}\" with profile \"{profileName}\": {e.GetWellFormatedExceptionTree()}");
			}
			return null;
		}

		public TableLampSettings GetLampSettings(string deviceName)
		{
			return GetLampSettings(deviceName, string.Empty);
		}

		/// <summary>
		/// Reads the lamp section, whose lamp type is still the raw cell text.
		/// </summary>
		public TableLampSettings GetLampSettings(string deviceName, string profileName)
		{
			try
			{
				return _deviceProperties[deviceName][profileName].LampSettings;
			}
			catch (Exception e)
			{
				Logger.Error($"Unable to parse lamp settings for device \"{deviceName}\" with profile \"{profileName}\": {e.GetWellFormatedExceptionTree()}");
			}
			return null;
		}

		/// <summary>
		/// Finds the first row whose column 1 text equals firstFieldValue exactly and returns its
		/// texts per 1-based column. A blank cell takes the text of the column to its left, so a
		/// group header spanning several columns fills all of them: "A", blank, blank, "B" becomes
		/// {1:A, 2:A, 3:A, 4:B}. Column 1 is never blank here because it holds the marker.
		/// </summary>
		private static Dictionary<int, string> GetFieldStringsFromRow(ExcelRange cells, string firstFieldValue, int columns = 0)
		{
			// Zero means read the full width of the given range.
			if (columns == 0)
			{
				columns = cells.Columns;
			}

			// Pre-increment makes row 1 the first row tested.
			var row = 0;
			while (cells[++row, 1].GetValue<string>() != firstFieldValue) ;

			var ret = new Dictionary<int, string>();
			for (var i = 1; i <= columns; i++)
			{
				ret.Add(i, cells[row, i].GetValue<string>() ?? ret[i - 1]);
			}

			return ret;
		}

		/// <summary>
		/// Reads the attribute through reflection on the enum member of that name; gives null for a
		/// member without one, such as Last.
		/// </summary>
		static TableHeaderAttribute GetTableHeaderAttribute(TableHeader header)
		{
			return ((TableHeaderAttribute[])header.GetType().GetMember(header.ToString())[0].GetCustomAttributes(typeof(TableHeaderAttribute), false))
				.FirstOrDefault();
		}

		/// <summary>
		/// Returns a map from header to 1-based column. Headers not found are left out, so any
		/// later columns[...] lookup for them throws KeyNotFoundException.
		/// </summary>
		private static Dictionary<TableHeader, int> GetColumnsFromHeader(ExcelRange cells)
		{
			//Create lists with <column, name> for the group and field rows
			var groupAttribText = GetTableHeaderAttribute(TableHeader.GeneralInformationDeviceCategory);

			if (groupAttribText == null)
			{
				Logger.Error("Unable to find row identifiers for parsing Excel file.");
				return null;
			}

			// The group row is found by "Allgemeine Informationen" and the field row by
			// "Gerätekategorie", both in column 1.
			var headerGroupNames = GetFieldStringsFromRow(cells, groupAttribText.Group);
			// The field row is read only as wide as the group row so both maps cover the same
			// columns.
			var headerFields = GetFieldStringsFromRow(cells, groupAttribText.Field, headerGroupNames.Count);

			var fields = (TableHeader[])Enum.GetValues(typeof(TableHeader));
			var columns = new Dictionary<TableHeader, int>();
			var enums = typeof(TableHeader);
			// GetMembers also returns the enum's inherited methods and its value field; these
			// carry no TableHeaderAttribute and are filtered out below.
			foreach (var enumMember in enums.GetMembers())
			{
				var tableHeader = (TableHeaderAttribute)enumMember.GetCustomAttributes(typeof(TableHeaderAttribute), false).FirstOrDefault();
				if (tableHeader != null)
				{
					var tableHeaderName = fields.FirstOrDefault(e => e.ToString() == enumMember.Name);
					// Takes the first column whose field text matches and whose group text in the
					// same column also matches. With no match the default KeyValuePair comes back
					// with a null Value, which the next check relies on.
					KeyValuePair<int, string> column = headerFields.FirstOrDefault(field => field.Value == tableHeader.Field && headerGroupNames.Any(group => group.Key == field.Key && group.Value == tableHeader.Group));
					if (column.Value != null)
					{
						columns.Add(tableHeaderName, column.Key);
					}
				}
			}
			return columns;
		}

		/// <summary>
		/// Scans rows 1 to 999 and columns 1 to 1000, keeping the largest row and the largest
		/// column that hold non-empty text, and returns the rectangle from A1 to that corner. Text
		/// outside that scan area is not part of the result; the two maxima are tracked
		/// independently, so the corner need not itself hold text.
		/// </summary>
		private ExcelRange GetUsedExcelRange(ExcelRange cells)
		{
			var maxRow = 0;
			var maxCol = 0;
			for (var row = 1; row < 1000; ++row)
			{
				for (var col = 1; col <= 1000; ++col)
				{
					if (string.IsNullOrEmpty(cells[row, col].GetValue<string>()))
					{
						continue;
					}

					maxRow = row > maxRow ? row : maxRow;
					maxCol = col > maxCol ? col : maxCol;
				}
			}
			return cells[1, 1, maxRow, maxCol];
		}

		/// <summary>
		/// Combines category and device so equal device names in different categories stay apart,
		/// e.g. ("Camera", "Model X 2") gives "CAMERA.MODELX2". ToUpper uses the current culture
		/// and only space characters are removed. Public so callers can build the same keys the
		/// getters expect.
		/// </summary>
		public static string GetNormalizedKey(string category, string deviceName)
		{
			return (category + "." + deviceName).ToUpper().Replace(" ", string.Empty);
		}

		private void ParseTable(ExcelPackage package)
		{
			// Only the first worksheet is read.
			var cells = package.Workbook.Worksheets?.FirstOrDefault()?.Cells;

			var usedRange = GetUsedExcelRange(cells);

			var rowCount = usedRange.Rows;			
			// The three general-information columns are indexed outside the per-row try below, so
			// if any of them is missing from the header the exception leaves the constructor.
			var columns = GetColumnsFromHeader(usedRange);

			NumberOfAvailableColumns = columns.Count;

			var currentCategory = default(string);
			// Data is taken from row 3 on, the row after the two header rows, whatever rows the
			// header search matched.
			for (var row = 3; row <= rowCount; row++)
			{
				// A category cell is only filled on the first row of its group; blank cells keep
				// the last category seen above, so rows 3 "Cam"/"D1" and 4 blank/"D2" both fall
				// under "Cam".
				var category = usedRange[row, columns[TableHeader.GeneralInformationDeviceCategory]].GetValue<string>();
				if (category != null)
				{
					currentCategory = category;
				}

				// Rows above the first category are skipped.
				if (currentCategory == null)
				{
					continue;
				}

				var deviceName = usedRange[row, columns[TableHeader.GeneralInformationDeviceName]].GetValue<string>();
				// Rows without a device name, such as spacer rows, are skipped.
				if (string.IsNullOrEmpty(deviceName))
				{
					continue;
				}

				var key = GetNormalizedKey(currentCategory, deviceName);

				// A blank profile cell stands for the default profile, stored under the empty
				// string.
				var profileName = usedRange[row, columns[TableHeader.GeneralInformationProfileName]].GetValue<string>() ?? string.Empty;

				// The first row of a device is always stored, whatever its profile name. Later
				// rows of the same device are stored only when they name a profile, so an
				// empty-string entry exists only if the device's first row had a blank profile.
				if (!_deviceProperties.ContainsKey(key))
				{
					_deviceProperties.Add(key, new Dictionary<string, DeviceInformation>());
				}
				else if (profileName == string.Empty)
				{
					continue;
				}

				// For a repeated device and profile pair the first row wins and later ones are
				// ignored.
				if (_deviceProperties[key].ContainsKey(profileName))
				{
					continue;
				}

				// A failing row is logged and skipped so the remaining rows still load; the device
				// key added above stays registered without an entry for this profile.
				try
				{
					_deviceProperties[key].Add(profileName, ParseDevice(usedRange, row, columns));
				}
				catch (Exception ex)
				{
					Logger.Error($"Unable to parse device \"{deviceName}\" with profile \"{profileName}\": {ex.GetWellFormatedExceptionTree()}");
				}
			}
		}

		private void ParseTable(string excelFile)
		{			
			// The package is disposed when this method returns, after ParseTable has copied
			// everything it needs into the dictionary.
			using var package = new ExcelPackage(new FileInfo(excelFile));
			ParseTable(package);
		}

		private void ParseTable(Stream stream)
		{
			// The stream itself belongs to the caller, which disposes it in the resource
			// constructor.
			using var package = new ExcelPackage(stream);
			ParseTable(package);
		}

		/// <summary>
		/// Builds every settings section from one row. Each value comes from GetValueOrDefault,
		/// whose out flag is stored in the matching IsAvailable property so consumers can tell a
		/// missing cell from a real default. Any header absent from columns throws
		/// KeyNotFoundException, which ParseTable catches for the row.
		/// </summary>
		private DeviceInformation ParseDevice(ExcelRange cells, int row, Dictionary<TableHeader, int> columns)
		{
			var internalReferenceMeasurementSettings = new TableInternalReferenceMeasurementSettings
			{
				AutomaticInternalReferenceMeasurement = cells[row, columns[TableHeader.InternalReferenceAutomaticMeasurement]]
					.GetValueOrDefault<bool>(out var isAvailableAutomaticInternalReferenceMeasurement),
				IsAvailableAutomaticInternalReferenceMeasurement = isAvailableAutomaticInternalReferenceMeasurement,

				VerifyDeltaTemperature = cells[row, columns[TableHeader.InternalReferenceVerifyDeltaTemperature]]
					.GetValueOrDefault<bool>(out var isAvailableVerifyDeltaTemperature),
				IsAvailableVerifyDeltaTemperature = isAvailableVerifyDeltaTemperature,

				DeltaTemperatureInGrad = cells[row, columns[TableHeader.InternalReferenceDeltaTemperature]]
					.GetValueOrDefault<double>(out var isAvailableDeltaTemperatureInGrad),
				IsAvailableDeltaTemperatureInGrad = isAvailableDeltaTemperatureInGrad,

				MaxRefreshTimeInSecondsForInternalReference = cells[row, columns[TableHeader.InternalReferenceMaxRefreshTime]]
					.GetValueOrDefault<int>(out var isAvailableMaxRefreshTimeInSecondsForInternalReference),
				IsAvailableMaxRefreshTimeInSecondsForInternalReference = isAvailableMaxRefreshTimeInSecondsForInternalReference,

				DefermentPeriodForInternalReference = cells[row, columns[TableHeader.InternalReferenceDermentPeriod]]
					.GetValueOrDefault<int>(out var karenzTimeInSecondsForInternalReference),
				IsAvailableKarenzTimeInSecondsForInternalReference = karenzTimeInSecondsForInternalReference
			};

			// The dark-measurement timing cell is read as text and converted to the enum through
			// GetDarkOnExternalReferenceBehavior; its availability flag still reflects the raw
			// cell.
			var externalReferenceMeasurementSettings = new TableExternalReferenceMeasurementSettings
			{
				AutomaticExternalReferenceMeasurement = cells[row, columns[TableHeader.ExternalReferenceAutomaticMeasurement]]
					.GetValueOrDefault<bool>(
						out var isAvailableAutomaticExternalReferenceMeasurement),
				IsAvailableAutomaticExternalReferenceMeasurement = isAvailableAutomaticExternalReferenceMeasurement,

				DetermineIntegrationTimeOnExternalReference = cells[row, columns[TableHeader.ExternalReferenceDetermineIntegrationTime]]
					.GetValueOrDefault<bool>(out var isAvailableDetermineIntegrationTimeOnExternalReference),
				IsAvailableDetermineIntegrationTimeOnExternalReference = isAvailableDetermineIntegrationTimeOnExternalReference,

				IgnoresMinimumReferenceForNormalization = cells[row, columns[TableHeader.ExternalReferenceIgnoreMinimumReferenceForNormalization]]
					.GetValueOrDefault<bool>(out var isAvailableIgnoresMinimumReferenceForNormalization),
				IsAvailableIgnoresMinimumReferenceForNormalization = isAvailableIgnoresMinimumReferenceForNormalization,

				DarkOnExternalReferenceBehavior = GetDarkOnExternalReferenceBehavior(cells[row, columns[TableHeader.ExternalReferenceDarkBehavior]]
					.GetValueOrDefault<string>(out var isAvailableDarkOnExternalReferenceBehavior)),
				IsAvailableDarkOnExternalReferenceBehavior = isAvailableDarkOnExternalReferenceBehavior,

				MaxRefreshTimeInSecondsForExternalReference = cells[row, columns[TableHeader.ExternalReferenceMaxRefreshTime]]
					.GetValueOrDefault<int>(out var isAvailableMaxRefreshTimeInSecondsForExternalReference),
				IsAvailableMaxRefreshTimeInSecondsForExternalReference = isAvailableMaxRefreshTimeInSecondsForExternalReference,

				DefermentPeriodForExternalReference = cells[row, columns[TableHeader.ExternalReferenceDefermentPeriod]]
					.GetValueOrDefault<int>(out var karenzTimeInSecondsForExternalReference),
				IsAvailableKarenzTimeInSecondsForExternalReference = karenzTimeInSecondsForExternalReference
			};

			// Verification switches are read as bool and their limits as double.
			var referenceMeasurementVerificationSettings = new TableReferenceMeasurementVerificationSettings
			{
				VerifyIntegrationTime = cells[row, columns[TableHeader.ReferenceVerificationVerifyIntegrationTime]]
					.GetValueOrDefault<bool>(out var isAvailableVerifyIntegrationTime),
				IsAvailableVerifyIntegrationTime = isAvailableVerifyIntegrationTime,

				CriticalIntegrationTime = cells[row, columns[TableHeader.ReferenceVerificationCriticalIntegrationTime]]
					.GetValueOrDefault<double>(out var isAvailableCriticalIntegrationTime),
				IsAvailableCriticalIntegrationTime = isAvailableCriticalIntegrationTime,

				VerifyDarkLevel = cells[row, columns[TableHeader.ReferenceVerificationVerifyDarkLevel]]
					.GetValueOrDefault<bool>(out var isAvailableVerifyDarkLevel),
				IsAvailableVerifyDarkLevel = isAvailableVerifyDarkLevel,

				CriticalDarkLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationCriticalDarkLevel]]
					.GetValueOrDefault<double>(out var isAvailableCriticalDarkLevelPercent),
				IsAvailableCriticalDarkLevelPercent = isAvailableCriticalDarkLevelPercent,

				VerifySignalLevel = cells[row, columns[TableHeader.ReferenceVerificationVerifySignalLevel]]
					.GetValueOrDefault<bool>(out var isAvailableVerifySignalLevel),
				IsAvailableVerifySignalLevel = isAvailableVerifySignalLevel,

				ErrorMaxSignalLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationErrorMaxSignalLevel]]
					.GetValueOrDefault<double>(out var isAvailableErrorMaxSignalLevelPercent),
				IsAvailableErrorMaxSignalLevelPercent = isAvailableErrorMaxSignalLevelPercent,

				WarningMaxSignalLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationWarningMaxSignalLevel]]
					.GetValueOrDefault<double>(out var isAvailableWarningMaxSignalLevelPercent),
				IsAvailableWarningMaxSignalLevelPercent = isAvailableWarningMaxSignalLevelPercent,

				WarningMinSignalLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationWarningMinSignalLevel]]
					.GetValueOrDefault<double>(out var isAvailableWarningMinSignalLevelPercent),
				IsAvailableWarningMinSignalLevelPercent = isAvailableWarningMinSignalLevelPercent,

				ErrorMinSignalLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationErrorMinSignalLevel]]
					.GetValueOrDefault<double>(out var isAvailableErrorMinSignalLevelPercent),
				IsAvailableErrorMinSignalLevelPercent = isAvailableErrorMinSignalLevelPercent,

				VerifyNettoSignalLevel = cells[row, columns[TableHeader.ReferenceVerificationVerifyNettoSignalLevel]]
					.GetValueOrDefault<bool>(out var isAvailableVerifyNettoSignalLevel),
				IsAvailableVerifyNettoSignalLevel = isAvailableVerifyNettoSignalLevel,

				CriticalNettoSignalAtMaxLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationCriticalNettoSignalAtMaxLevel]]
					.GetValueOrDefault<double>(out var isAvailableCriticalNettoSignalAtMaxLevelPercent),
				IsAvailableCriticalNettoSignalAtMaxLevelPercent = isAvailableCriticalNettoSignalAtMaxLevelPercent,

				CriticalNettoSignalInInterpolRangeLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationCriticalNettoSignalInInterpolRangeLevel]]
					.GetValueOrDefault<double>(out var isAvailableCriticalNettoSignalInInterpolRangeLevelPercent),
				IsAvailableCriticalNettoSignalInInterpolRangeLevelPercent = isAvailableCriticalNettoSignalInInterpolRangeLevelPercent,

				VerifyBlackLevel = cells[row, columns[TableHeader.ReferenceVerificationVerifyBlackLevel]]
					.GetValueOrDefault<bool>(out var isAvailableVerifyBlackLevel),
				IsAvailableVerifyBlackLevel = isAvailableVerifyBlackLevel,

				CriticalBlackLevelPercent = cells[row, columns[TableHeader.ReferenceVerificationCriticalBlackLevel]]
					.GetValueOrDefault<double>(out var isAvailableCriticalBlackLevelPercent),
				IsAvailableCriticalBlackLevelPercent = isAvailableCriticalBlackLevelPercent,

				VerifyExtendedLampSwitchTime = cells[row, columns[TableHeader.ReferenceVerificationVerifyExtendedLampSwitchTime]]
					.GetValueOrDefault<bool>(out var isAvailableVerifyExtendedLampSwitchTime),
				IsAvailableVerifyExtendedLampSwitchTime = isAvailableVerifyExtendedLampSwitchTime
			};

			// Wavelength bounds, step width and merge wavelength are read as double; the two
			// switches as bool.
			var interpolationSettings = new TableInterpolationSettings
			{
				UseInterpolatedResultWavelengths = cells[row, columns[TableHeader.InterpolationUseInterpolatedResultWavelengths]]
					.GetValueOrDefault<bool>(out var isAvailableUseInterpolatedResultWavelengths),
				IsAvailableUseInterpolatedResultWavelengths = isAvailableUseInterpolatedResultWavelengths,

				InterpolatedWaveAutoDetect = cells[row, columns[TableHeader.InterpolationWaveAutoDetect]]
					.GetValueOrDefault<bool>(out var isAvailableInterpolatedWaveAutoDetect),
				IsAvailableInterpolatedWaveAutoDetect = isAvailableInterpolatedWaveAutoDetect,

				InterpolatedStartWave = cells[row, columns[TableHeader.InterpolationStartWave]]
					.GetValueOrDefault<double>(out var isAvailableInterpolatedStartWave),
				IsAvailableInterpolatedStartWave = isAvailableInterpolatedStartWave,

				InterpolatedEndWave = cells[row, columns[TableHeader.InterpolationEndWave]]
					.GetValueOrDefault<double>(out var isAvailableInterpolatedEndWave),
				IsAvailableInterpolatedEndWave = isAvailableInterpolatedEndWave,

				InterpolatedStepWidth = cells[row, columns[TableHeader.InterpolationStepWidth]]
					.GetValueOrDefault<double>(out var isAvailableInterpolatedStepWidth),
				IsAvailableInterpolatedStepWidth = isAvailableInterpolatedStepWidth,

				MergeWavelength = cells[row, columns[TableHeader.InterpolationMergeWavelength]]
					.GetValueOrDefault<double>(out var isAvailableMergeWavelength),
				IsAvailableMergeWavelength = isAvailableMergeWavelength,

				IgnoreExternalRanges = cells[row, columns[TableHeader.IgnoreExternalRanges]]
					.GetValueOrDefault<bool>(out var isAvailableIgnoreExternalRanges),
				IsAvailableIgnoreExternalRanges = isAvailableIgnoreExternalRanges
			};

			// The beam state stays as cell text here; no conversion to another type is done in
			// this class.
			var extendedSettings = new TableExtendedSettings
			{
				DefaultMeasuringBeamStateAsString = cells[row, columns[TableHeader.DefaultMeasuringBeamState]]
					.GetValueOrDefault<string>(out var isAvailableDefaultMeasuringBeamState),
				IsAvailableDefaultMeasuringBeamState = isAvailableDefaultMeasuringBeamState
			};

			// Lamp type stays as text; the five delay columns, labelled in milliseconds, are read
			// as uint.
			var lampSettings = new TableLampSettings
			{
				LampTypeAsString = cells[row, columns[TableHeader.LampType]].GetValueOrDefault<string>(out var isAvailableLampType),
				IsAvailableLampType = isAvailableLampType,
				
				InitOpensMeasuringbeam = cells[row, columns[TableHeader.InitOpensMeasuringbeam]]
					.GetValueOrDefault<bool>(out var isAvailableInitOpensMeasuringbeam),
				IsAvailableInitOpensMeasuringbeam = isAvailableInitOpensMeasuringbeam,

				LampHasShutter = cells[row, columns[TableHeader.LampHasShutter]].GetValueOrDefault<bool>(out var isAvailableLampHasShutter),
				IsAvailableLampHasShutter = isAvailableLampHasShutter,
				
				LampSwitchExtendedDelay = cells[row, columns[TableHeader.LampSwitchExtendedDelay]]
					.GetValueOrDefault<uint>(out var isAvailableLampSwitchExtendedDelay),
				IsAvailableLampSwitchExtendedDelay = isAvailableLampSwitchExtendedDelay,

				LampSwitchOnDelay = cells[row, columns[TableHeader.LampSwitchOnDelay]].GetValueOrDefault<uint>(out var isAvailableLampSwitchOnDelay),
				IsAvailableLampSwitchOnDelay = isAvailableLampSwitchOnDelay,

				LampSwitchOffDelay = cells[row, columns[TableHeader.LampSwitchOffDelay]].GetValueOrDefault<uint>(out var isAvailableLampSwitchOffDelay),
				IsAvailableLampSwitchOffDelay = isAvailableLampSwitchOffDelay,

				ShutterOpenDelay = cells[row, columns[TableHeader.ShutterOpenDelay]].GetValueOrDefault<uint>(out var isAvailableShutterOpenDelay),
				IsAvailableShutterOpenDelay = isAvailableShutterOpenDelay,

				ShutterCloseDelay = cells[row, columns[TableHeader.ShutterCloseDelay]].GetValueOrDefault<uint>(out var isAvailableShutterCloseDelay),
				IsAvailableShutterCloseDelay = isAvailableShutterCloseDelay
			};
			// Groups the six sections into the object stored per device and profile.
			return new DeviceInformation
			{
				InternalReferenceMeasurementSettings = internalReferenceMeasurementSettings,
				ExternalReferenceMeasurementSettings = externalReferenceMeasurementSettings,
				ReferenceMeasurementVerificationSettings = referenceMeasurementVerificationSettings,
				InterpolationSettings = interpolationSettings,
				ExtendedSettings = extendedSettings,
				LampSettings =  lampSettings
			};
		}

		/// <summary>
		/// Compares the text with each accepted list in turn, case-insensitively; the first list
		/// that matches decides the result.
		/// </summary>
		private DarkOnExternalReferenceBehavior GetDarkOnExternalReferenceBehavior(string value)
		{
			if (_darkOnExternalWhite.Any(db => string.Equals(db, value, StringComparison.InvariantCultureIgnoreCase)))
			{
				return DarkOnExternalReferenceBehavior.AfterWhiteMeasurement;
			}

			if (_darkOnExternalBlack.Any(db => string.Equals(db, value, StringComparison.InvariantCultureIgnoreCase)))
			{
				return DarkOnExternalReferenceBehavior.AfterBlackMeasurement;
			}

			if (_darkOnExternalWhiteAndBlack.Any(db => string.Equals(db, value, StringComparison.InvariantCultureIgnoreCase)))
			{
				return DarkOnExternalReferenceBehavior.AfterWhiteBlackMeasurement;
			}

			if (_darkOnExternalWhiteNever.Any(db => string.Equals(db, value, StringComparison.InvariantCultureIgnoreCase)))
			{
				return DarkOnExternalReferenceBehavior.Never;
			}

			// Null, blank or unrecognized text gives Never, the same result as the explicit "Nie"
			// text, so a missing cell cannot be told apart from it by this value alone.
			return DarkOnExternalReferenceBehavior.Never;
		}
	}
}
