/*
 * Holds the stored settings of a table item that shows load results: a filter, a decimal count,
 * expected measurement points, tolerance colouring, header and column visibility, and a theme
 * override string. There is no constructor, so the defaults come from property initializers, and
 * each setting is serialized under a fixed data-contract and XML name. Clone builds a fresh
 * instance and copies the settings declared here, deep-copying the two nested objects.
 */
using CALREFEN.Themeing;
using CALREFEN.Themeing.Product;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class LoadResultTableViewItemSettings : OMSTableViewItemSettingsBase, CALREFEN.Common.ICloneable<LoadResultTableViewItemSettings>
    {
        /// <summary>
        /// Sets the initial value of Decimals. The option's list of 0 to 10 is written out
        /// literally rather than taken from MinDecimals and MaxDecimals.
        /// </summary>
        public const int DefaultDecimals = 2;
        public const int MinDecimals = 0;
        public const int MaxDecimals = 10;

        /// <summary>
        /// Starts as a new TrendFilter from its initializer, and a change to it reloads the item.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.Reload)]
        [DataMember(Name = "Filter")]
        [XmlElement("Filter")]
        public TrendFilter Filter { get; set; } = new TrendFilter();

        [ViewItemOption(AvailableValues = new object[] {
            0,
            1,
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            10,
        })]
        [DataMember(Name = "Decimals")]
        [XmlElement("Decimals")]
        public int Decimals { get; set; } = DefaultDecimals;
        
        /// <summary>
        /// Defaults to true and is offered only in live mode, with a description attached.
        /// </summary>
        [ViewItemOption(IsLiveOnly = true, HasDescription = true)]
        [DataMember(Name = "ShowFinishedUnitsOnly")]
        [XmlElement("ShowFinishedUnitsOnly")]
        public bool ShowFinishedUnitsOnly { get; set; } = true;

        /// <summary>
        /// Starts as a new ExpectedMeasurementPoints, and Clone gives each copy its own instance.
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "PointsExpected")]
        [XmlElement("PointsExpected")]
        public ExpectedMeasurementPoints PointsExpected { get; set; } = new ExpectedMeasurementPoints();

        /// <summary>
        /// Of the three tolerance colouring flags, only this one starts enabled.
        /// </summary>
        [ViewItemOption(HasDescription = true)]
        [DataMember(Name = "ColorizeMeasurementsByTolerance")]
        [XmlElement("ColorizeMeasurementsByTolerance")]
        public bool ColorizeMeasurementsByTolerance { get; set; } = true;

        [ViewItemOption(HasDescription = true)]
        [DataMember(Name = "ColorizeMeasurementPointIndicesByTolerance")]
        [XmlElement("ColorizeMeasurementPointIndicesByTolerance")]
        public bool ColorizeMeasurementPointIndicesByTolerance { get; set; } = false;

        [ViewItemOption(HasDescription = true)]
        [DataMember(Name = "ColorizeResultsByTolerance")]
        [XmlElement("ColorizeResultsByTolerance")]
        public bool ColorizeResultsByTolerance { get; set; } = false;

        /// <summary>
        /// The two Headers flags start with the column-name header shown and the sources header
        /// hidden.
        /// </summary>
        [ViewItemOption(Category = "Headers")]
        [DataMember(Name = "ShowColumnNameHeader")]
        [XmlElement("ShowColumnNameHeader")]
        public bool ShowColumnNameHeader { get; set; } = true;

        [ViewItemOption(Category = "Headers")]
        [DataMember(Name = "ShowSourcesHeader")]
        [XmlElement("ShowSourcesHeader")]
        public bool ShowSourcesHeader { get; set; } = false;

        /// <summary>
        /// The Columns category holds eight visibility flags: Median and Spread start hidden, and
        /// the other six start shown.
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
        public bool ShowMedianColumn { get; set; } = false;

        [ViewItemOption(Category = "Columns")]
        [DataMember(Name = "ShowVarianceColumn")]
        [XmlElement("ShowVarianceColumn")]
        public bool ShowVarianceColumn { get; set; } = true;

        [ViewItemOption(Category = "Columns")]
        [DataMember(Name = "ShowSpreadColumn")]
        [XmlElement("ShowSpreadColumn")]
        public bool ShowSpreadColumn { get; set; } = false;

        /// <summary>
        /// Overrides the base ThemeOverrides to attach one theme entry, key 11, named
        /// ResultsColumnWidth and without a group. Clone assigns the string directly.
        /// </summary>
        [ThemeEntryDefinition(11, "ResultsColumnWidth")]
        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public override string ThemeOverrides { get; set; } = null;

        /// <summary>
        /// The object initializer overwrites the initializer defaults, so a null Filter or
        /// PointsExpected in the source stays null in the copy. Only members declared in this class
        /// are assigned, so any other state in OMSTableViewItemSettingsBase holds whatever a new
        /// instance starts with.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new LoadResultTableViewItemSettings()
            {
                Filter = this.Filter?.Clone(),
                Decimals = this.Decimals,
                ShowFinishedUnitsOnly = this.ShowFinishedUnitsOnly,
                PointsExpected = this.PointsExpected?.Clone(),

                ColorizeMeasurementsByTolerance = this.ColorizeMeasurementsByTolerance,
                ColorizeMeasurementPointIndicesByTolerance = this.ColorizeMeasurementPointIndicesByTolerance,
                ColorizeResultsByTolerance = this.ColorizeResultsByTolerance,

                ShowColumnNameHeader = this.ShowColumnNameHeader,
                ShowSourcesHeader = this.ShowSourcesHeader,

                ShowResultsColumn = this.ShowResultsColumn,
                ShowMeasurementColumns = this.ShowMeasurementColumns,
                ShowMinColumn=this.ShowMinColumn,
                ShowMaxColumn=this.ShowMaxColumn,
                ShowAverageColumn=this.ShowAverageColumn,
                ShowMedianColumn = this.ShowMedianColumn,
                ShowVarianceColumn = this.ShowVarianceColumn,
                ShowSpreadColumn = this.ShowSpreadColumn,

                ThemeOverrides = this.ThemeOverrides,
            };
        }

        /// <summary>
        /// Gives callers of the typed interface a LoadResultTableViewItemSettings; the cast holds
        /// because the override always constructs one.
        /// </summary>
        LoadResultTableViewItemSettings CALREFEN.Common.ICloneable<LoadResultTableViewItemSettings>.Clone() => (LoadResultTableViewItemSettings)Clone();
    }
}
