using CALREFEN.IO.INI;
using System.Collections.Generic;
using System.Linq;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.Protocol;

namespace Tool.TestCenter.Tests.ProtocolCheck {
    /// <summary>
    /// One line of the test setup sheet, describing a single test block and its configuration
    /// flags.
    /// </summary>
    public class TestBlockInfo {
        #region Fields

        /// <summary>
        /// The setup sheet line
        /// </summary>
        private Dictionary<string, string> _setupSheetLine;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// TestOrder stays null when the text is not an integer. TestBlockIdFull and LeadMatNo
        /// start empty and are set later through their public setters.
        /// </summary>
        public TestBlockInfo(string testMode, string testOrder, string materialNo, string testBlockIdShort, string testBlockName, uint testConfig, string clearName, string systemTypeFullName, string profile, string specName, string packageLabel, string opticalUnit, string printSerialPattern) {
            this.TestMode = testMode;
            if (int.TryParse(testOrder, out var parsedTestOrder)) {
                this.TestOrder = parsedTestOrder;
            }
            this.TestBlockIdFull = string.Empty;
            this.MaterialNo = materialNo;
            this.TestBlockIdShort = testBlockIdShort;
            this.TestBlockName = testBlockName;
            this.TestConfig = testConfig;
            this.ClearName = clearName;
            this.SystemTypeFullName = systemTypeFullName;
            this.Profile = profile;
            this.SpecName = specName;
            // The package label may carry a "count=" suffix. For example, "LBL count=3" gives
            // label "LBL" and number 3. A missing, non-numeric or non-positive count leaves the
            // number at 1.
            var splitResult = packageLabel.Split(new[] { "count=" }, System.StringSplitOptions.None);
            PackageLabel = splitResult[0].Trim();
            PackageLabelNumber = 1;
            // A label with more than one "count=" splits into more than two parts, so the default
            // count of 1 is kept.
            if (splitResult.Length == 2) {
                if (int.TryParse(splitResult[1], out var count)) {
                    if (count > 0) {
                        PackageLabelNumber = count;
                    }
                }
            }
            this.OpticalUnit = opticalUnit;
            this.LeadMatNo = string.Empty;
            this.PrintSerialPattern = printSerialPattern;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The testblock identifier full
        /// </summary>
        public string TestBlockIdFull { get; set; }

        /// <summary>
        /// The test mode
        /// </summary>
        public string TestMode { get; private set; }

        /// <summary>
        /// The test order
        /// </summary>
        public int? TestOrder { get; private set; }

        /// <summary>
        /// The testblock identifier short
        /// </summary>
        public string TestBlockIdShort { get; private set; }

        /// <summary>
        /// The testblock name
        /// </summary>
        public string TestBlockName { get; private set; }

        /// <summary>
        /// The clear name
        /// </summary>
        public string ClearName { get; private set; }

        /// <summary>
        /// The lead mat no
        /// </summary>
        public string LeadMatNo { get; set; }

        /// <summary>
        /// The system type full name
        /// </summary>
        public string SystemTypeFullName { get; private set; }

        /// <summary>
        /// The system type
        /// </summary>
        public string SystemType {
            // Returns the first character of the full name in upper case. For example, "standard"
            // gives "S". A null, empty or whitespace-only name gives an empty string.
            get {
                if (string.IsNullOrEmpty(this.SystemTypeFullName)) {
                    return string.Empty;
                }
                else if (this.SystemTypeFullName.Trim().Length > 0) {
                    return this.SystemTypeFullName.Substring(0, 1).ToUpper();
                }
                else {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The profile
        /// </summary>
        public string Profile { get; private set; }

        /// <summary>
        /// The spec name
        /// </summary>
        public string SpecName { get; private set; }

        /// <summary>
        /// The package label
        /// </summary>
        public string PackageLabel { get; private set; }

        /// <summary>
        /// The package label count
        /// </summary>
        public int PackageLabelNumber { get; private set; }

        /// <summary>
        /// The print serial pattern
        /// </summary>
        public string PrintSerialPattern { get; private set; }

        /// <summary>
        /// The optical unit
        /// </summary>
        public string OpticalUnit { get; private set; }

        /// <summary>
        /// The material no
        /// </summary>
        public string MaterialNo { get; private set; }

        /// <summary>
        /// The test configuration
        /// </summary>
        public uint TestConfig { get; private set; }

        /// <summary>
        /// Bit 0 of TestConfig enables the test, so a cleared bit means disabled. Bits 1 to 3 work
        /// the other way: a set bit disables.
        /// </summary>
        public bool IsDisabled_Test => (this.TestConfig & (uint)1) == 0;

        public bool IsDisabled_ScanTypePlate => (this.TestConfig & (uint)2) != 0;

        /// <summary>
        /// Disabling the type plate scan also disables saving to the quality data store.
        /// </summary>
        public bool IsDisabled_SaveToQualityDataStore => (this.TestConfig & (uint)4) != 0 || IsDisabled_ScanTypePlate;

        public bool IsDisabled_DigitalCheckList => (this.TestConfig & (uint)8) != 0;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets the setup values.
        /// </summary>
        /// <param name="headerMap">The header map.</param>
        /// <param name="cells">The cells.</param>
        /// <param name="lineIndex">Index of the line.</param>
        public void SetSetupValues(Dictionary<string, int> headerMap, string[,] cells, int lineIndex) {
            // Rebuilds the row on every call. Column names are lowercased so lookups ignore case,
            // and two headers that differ only in case would throw on Add.
            this._setupSheetLine = new Dictionary<string, string>();
            foreach (var columnName in headerMap.Keys) {
                var columnIndex = headerMap[columnName];
                var value = cells[lineIndex, columnIndex];
                this._setupSheetLine.Add(columnName.ToLower(), value);
            }
        }

        /// <summary>
        /// Gets the setup value as integer.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>System.Nullable&lt;System.Int32&gt;.</returns>
        public int? GetSetupValueAsInteger(string columnName) {
            var value = this.GetSetupValueAsString(columnName);
            if (!int.TryParse(value, out var intValue)) {
                return null;
            }
            return intValue;
        }

        /// <summary>
        /// Gets the setup value as string.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>System.String.</returns>
        public string GetSetupValueAsString(string columnName) {
            var columnNameKey = columnName.ToLower();
            // Returns null both when SetSetupValues has not run and when the column does not
            // exist.
            if (this._setupSheetLine?.ContainsKey(columnNameKey) != true) {
                return null;
            }
            return this._setupSheetLine[columnNameKey].Trim();
        }

        /// <summary>
        /// Gets the parameter value as integer.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>System.Nullable&lt;System.Int32&gt;.</returns>
        public int? GetParameterValueAsInteger(string columnName) {
            var value = this.GetParameterValueAsString(columnName);
            if (!int.TryParse(value, out var intValue)) {
                return null;
            }
            return intValue;
        }

        /// <summary>
        /// Gets the parameter value as string.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>System.String.</returns>
        public string GetParameterValueAsString(string columnName) {
            // Reads from the test spec named by SpecName in the "param" section. An empty value is
            // treated the same as a missing one.
            var value = TestCenterTestManager.Instance.GetTestSpecDataProvider().GetTestSpecParameters(SpecName, new[] { "param" }, new[] { columnName })?.Values.FirstOrDefault();
            if (string.IsNullOrEmpty(value)) {
                return null;
            }

            return value.Trim();
        }

        public override string ToString() {
            return $"{this.TestBlockIdFull}:{this.TestBlockName}:{this.TestOrder}:{this.ClearName}:{this.SystemType}";
        }

        #endregion Methods
    }
}
