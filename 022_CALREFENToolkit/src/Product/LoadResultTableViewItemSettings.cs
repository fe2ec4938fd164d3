/*
 * Holds the persisted display options of a load result table view item: a trend filter, a decimal
 * count, expected measurement points, tolerance colouring switches, and visibility switches for
 * header rows and statistic columns. Each option is serialized under the same name by data
 * contract and XML serialization. Each also carries ViewItemOption metadata that groups it by
 * category or limits its values. Defaults come from property initializers. Clone builds a fresh
 * instance from the current values and passes the two reference-typed options through their own
 * Clone methods rather than sharing them, and the generic ICloneable Clone routes through that
 * override.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class LoadResultTableViewItemSettings : OMSTableViewItemSettingsBase, ICloneable<LoadResultTableViewItemSettings>
    {
        /// <summary>
        /// Starting value of Decimals.
        /// </summary>
        public const int DefaultDecimals = 2;
        /// <summary>
        /// MinDecimals and MaxDecimals bound the 0 to 10 list offered for Decimals; the Decimals
        /// setter does not check them, so any int assigned in code or read from a serialized file
        /// is kept unchanged.
        /// </summary>
        public const int MinDecimals = 0;
        public const int MaxDecimals = 10;

        /// <summary>
        /// The initializer runs only when a constructor runs; DataContractSerializer creates
        /// objects without calling constructors, so a Filter missing from a data contract payload
        /// stays null, which is why Clone reaches it through ?.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = "Filter")]
        [XmlElement("Filter")]
        public TrendFilter Filter { get; set; } = new TrendFilter();

        /// <summary>
        /// AvailableValues lists 0 through 10 inclusive, the same range as MinDecimals and
        /// MaxDecimals.
        /// </summary>
        [ViewItemOption(AvailableValues = new object[] {0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 })]
        [DataMember(Name = "Decimals")]
        [XmlElement("Decimals")]
        public int Decimals { get; set; } = DefaultDecimals;

        /// <summary>
        /// Defaults to true and is flagged live only.
        /// </summary>
        [ViewItemOption(IsLiveOnly = true, HasDescription = true)]
        [DataMember(Name = "ShowFinishedUnitsOnly")]
        [XmlElement("ShowFinishedUnitsOnly")]
        public bool ShowFinishedUnitsOnly { get; set; } = true;

        [ViewItemOption]
        [DataMember(Name = "PointsExpected")]
        [XmlElement("PointsExpected")]
        public ExpectedMeasurementPoints PointsExpected { get; set; } = new ExpectedMeasurementPoints();

        [ViewItemOption(HasDescription = true)]
        [DataMember(Name = "ColorizeMeasurementsByTolerance")]
        [XmlElement("ColorizeMeasurementsByTolerance")]
        public bool ColorizeMeasurementsByTolerance { get; set; } = true;

        /// <summary>
        /// No initializer, so this and ColorizeResultsByTolerance start false while
        /// ColorizeMeasurementsByTolerance starts true.
        /// </summary>
        [ViewItemOption(HasDescription = true)]
        [DataMember(Name = "ColorizeMeasurementPointIndicesByTolerance")]
        [XmlElement("ColorizeMeasurementPointIndicesByTolerance")]
        public bool ColorizeMeasurementPointIndicesByTolerance { get; set; }

        [ViewItemOption(HasDescription = true)]
        [DataMember(Name = "ColorizeResultsByTolerance")]
        [XmlElement("ColorizeResultsByTolerance")]
        public bool ColorizeResultsByTolerance { get; set; }

        /// <summary>
        /// Category groups this with ShowSourcesHeader under Headers; the column name header is on
        /// by default, the sources header off.
        /// </summary>
        [ViewItemOption(Category = "Headers")]
        [DataMember(Name = "ShowColumnNameHeader")]
        [XmlElement("ShowColumnNameHeader")]
        public bool ShowColumnNameHeader { get; set; } = true;

        [ViewItemOption(Category = "Headers")]
        [DataMember(Name = "ShowSourcesHeader")]
        [XmlElement("ShowSourcesHeader")]
        public bool ShowSourcesHeader { get; set; }

        /// <summary>
        /// Of the eight Columns switches, all default to on except the median and spread columns.
        /// </summary>
        [ViewItemOption(Category = "Columns")]
        [DataMember(Name = "ShowResultsColumn")]
        [XmlElement("ShowResultsColumn")]
        public bool ShowResultsColumn { get; set; } = true;

        [ViewItemOption(Category = "Columns")]
        [DataMember(Name = "ShowMeasurementColumns")]
        [XmlElement("ShowMeasurementColumns")]
        public bool ShowMeasurementColumns { get; set; } = true;

        [ViewItemOption(Category = "Columns")]
        [DataMember(Name = "ShowMinColumn")]
        [XmlElement("ShowMinColumn")]
        public bool ShowMinColumn { get; set; } = true;

        [ViewItemOption(Category = "Columns")]
        [DataMember(Name = "ShowMaxColumn")]
        [XmlElement("ShowMaxColumn")]
        public bool ShowMaxColumn { get; set; } = true;

        [ViewItemOption(Category = "Columns")]
        [DataMember(Name = "ShowAverageColumn")]
        [XmlElement("ShowAverageColumn")]
        public bool ShowAverageColumn { get; set; } = true;

        [ViewItemOption(Category = "Columns")]
        [DataMember(Name = "ShowMedianColumn")]
        [XmlElement("ShowMedianColumn")]
        public bool ShowMedianColumn { get; set; }

        [ViewItemOption(Category = "Columns")]
        [DataMember(Name = "ShowVarianceColumn")]
        [XmlElement("ShowVarianceColumn")]
        public bool ShowVarianceColumn { get; set; } = true;

        [ViewItemOption(Category = "Columns")]
        [DataMember(Name = "ShowSpreadColumn")]
        [XmlElement("ShowSpreadColumn")]
        public bool ShowSpreadColumn { get; set; }

        /// <summary>
        /// Overrides the inherited ThemeOverrides so this type can attach its own
        /// ThemeEntryDefinition, here a single entry; Clone copies the string reference, and since
        /// strings are immutable the copies cannot affect each other.
        /// </summary>
        [ThemeEntryDefinition(11, "ResultsColumnWidth")]
        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public override string ThemeOverrides { get; set; }

        /// <summary>
        /// Every setting is listed by hand, so a property added to this class must be added here
        /// too, or the clone falls back to the initializer: a new bool defaulting to true would
        /// read true in the clone even when the source holds false. Filter and PointsExpected use
        /// ?. so a null value copies as null instead of throwing.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new LoadResultTableViewItemSettings
            {
                Filter = Filter?.Clone(),
                Decimals = Decimals,
                ShowFinishedUnitsOnly = ShowFinishedUnitsOnly,
                PointsExpected = PointsExpected?.Clone(),
                ColorizeMeasurementsByTolerance = ColorizeMeasurementsByTolerance,
                ColorizeMeasurementPointIndicesByTolerance = ColorizeMeasurementPointIndicesByTolerance,
                ColorizeResultsByTolerance = ColorizeResultsByTolerance,
                ShowColumnNameHeader = ShowColumnNameHeader,
                ShowSourcesHeader = ShowSourcesHeader,
                ShowResultsColumn = ShowResultsColumn,
                ShowMeasurementColumns = ShowMeasurementColumns,
                ShowMinColumn = ShowMinColumn,
                ShowMaxColumn = ShowMaxColumn,
                ShowAverageColumn = ShowAverageColumn,
                ShowMedianColumn = ShowMedianColumn,
                ShowVarianceColumn = ShowVarianceColumn,
                ShowSpreadColumn = ShowSpreadColumn,
                ThemeOverrides = ThemeOverrides
            };
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the override; the cast holds because
        /// the override always constructs a LoadResultTableViewItemSettings.
        /// </summary>
        LoadResultTableViewItemSettings ICloneable<LoadResultTableViewItemSettings>.Clone()
        {
            return (LoadResultTableViewItemSettings) Clone();
        }
    }
}
