/*
 * Holds the user-adjustable options of a plate list table: how many plates to show, the trend
 * filter, number formatting, tolerance colouring, which columns, header rows and row kinds appear,
 * and theme overrides for column widths and overlay colours. Every option is a plain auto-property
 * with three attributes. A ViewItemOption entry describes how the option is offered and grouped,
 * and matching XmlElement and DataMember names give the XML form and the data-contract form the
 * same element name. The constructor fills in defaults, and Clone builds a field-by-field copy
 * that both the base-class Clone and the typed ICloneable Clone return.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product.Theming;
using static CALREFEN.Toolkit.Product.Theming.ChartStyles;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Data-contract deserialization builds instances without running the constructor, so members
	/// missing from stored data come back as false, zero or null rather than the defaults set
	/// below; XmlSerializer does run the parameterless constructor.
	/// </summary>
	[DataContract]
	public class PlateListViewItemSettings : OMSTableViewItemSettingsBase, ICloneable<PlateListViewItemSettings>
	{
	    /// <summary>
	    /// Defaults are 10 plates, an empty TrendFilter, 2 decimals and most display flags on.
	    /// Flags not set here stay false, so a new instance hides the five metadata columns, the
	    /// absolute X position column, the nominal and nominal-delta columns, the nominal-in-header
	    /// option and the median rows. AllowNoResultSelection is also off, and PlateRangeSyncMode
	    /// keeps its enum default.
	    /// </summary>
	    public PlateListViewItemSettings()
	    {
            NumPlates = DefaultNumPlates;
		    Filter = new TrendFilter();
            Decimals = DefaultDecimals;

			ColorizePlateColumnByTolerance = true;
			ColorizeMeasurementPointIndexColumnByTolerance = true;
			ColorizeByTolerance = true;
		    ShowPlateColumn = true;
		    ShowMeasurementPointIndexColumn = true;
		    ShowTimeColumn = true;
		    ShowXPositionColumn = true;
		    ShowYPositionColumn = true;
	        ShowValueColumn = true;
	        ShowSourcesHeader = true;
	        ShowResultHeader = true;
	        ShowColumnNameHeader = true;
	        ShowSingleMeasurementsRows = true;
	        ShowAverageRows = true;
	        ShowVarianceRows = true;
	        ShowEmptyEndRows = true;
	    }

		/// <summary>
		/// These bounds for NumPlates are handed to the option attribute below; the property itself
		/// stores any assigned int without clamping it.
		/// </summary>
		public const int DefaultNumPlates = 10;
		public const int MinNumPlates = 1;
		public const int MaxNumPlates = 1000;
	    [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, MinValue = MinNumPlates, MaxValue = MaxNumPlates)]
	    [XmlElement("NumPlates")]
		[DataMember(Name="NumPlates")]
		public int NumPlates { get; set; }

		/// <summary>
		/// A filter change is flagged with GetData, like NumPlates, while purely visual options
		/// such as Decimals carry no OnChange setting.
		/// </summary>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        [XmlElement("Filter")]
		[DataMember(Name="Filter")]
		public TrendFilter Filter { get; set; }

		/// <summary>
		/// The AvailableValues list on Decimals spells out 0 through 10, the same range as these
		/// constants, so changing one without the other lets them disagree.
		/// </summary>
		public const int DefaultDecimals = 2;
		public const int MinDecimals = 0;
		public const int MaxDecimals = 10;
        [ViewItemOption(AvailableValues=new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 })]
        [XmlElement("Decimals")]
		[DataMember(Name="Decimals")]
		public int Decimals { get; set; }

        /// <summary>
        /// Defaults to false. Besides this option, only the two column-specific colouring switches
        /// and PlateRangeSyncMode are marked IsHistoryOnly.
        /// </summary>
        [ViewItemOption(IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.GetData, HasDescription = true)]
        [XmlElement("AllowNoResultSelection")]
		[DataMember(Name = "AllowNoResultSelection")]
		public bool AllowNoResultSelection { get; set; }

        /// <summary>
        /// Colouring is controlled at two levels: this general switch, plus separate history-only
        /// switches for the plate column and the measurement-point-index column; the constructor
        /// turns all three on.
        /// </summary>
        [ViewItemOption(HasDescription = true)]
        [XmlElement("ColorizeByTolerance")]
		[DataMember(Name="ColorizeByTolerance")]
		public bool ColorizeByTolerance { get; set; }

        [ViewItemOption(IsHistoryOnly = true, HasDescription = true)]
        [XmlElement("ColorizePlateColumnByTolerance")]
		[DataMember(Name="ColorizePlateColumnByTolerance")]
		public bool ColorizePlateColumnByTolerance { get; set; }

        [ViewItemOption(IsHistoryOnly = true, HasDescription = true)]
        [XmlElement("ColorizeMeasurementPointIndexColumnByTolerance")]
		[DataMember(Name="ColorizeMeasurementPointIndexColumnByTolerance")]
		public bool ColorizeMeasurementPointIndexColumnByTolerance { get; set; }

        /// <summary>
        /// Options in the "Columns" category toggle individual table columns; the constructor
        /// enables the plate, point index, time, X, Y and value columns and leaves the rest hidden.
        /// </summary>
        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowPlateColumn")]
		[DataMember(Name="ShowPlateColumn")]
		public bool ShowPlateColumn { get; set; }

        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowMeasurementPointIndexColumn")]
		[DataMember(Name="ShowMeasurementPointIndexColumn")]
		public bool ShowMeasurementPointIndexColumn { get; set; }

        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowMetaData1Column")]
		[DataMember(Name="ShowMetaData1Column")]
		public bool ShowMetaData1Column { get; set; }

        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowMetaData2Column")]
		[DataMember(Name="ShowMetaData2Column")]
		public bool ShowMetaData2Column { get; set; }

        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowMetaData3Column")]
		[DataMember(Name="ShowMetaData3Column")]
		public bool ShowMetaData3Column { get; set; }

        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowMetaData4Column")]
		[DataMember(Name="ShowMetaData4Column")]
		public bool ShowMetaData4Column { get; set; }

        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowMetaData5Column")]
		[DataMember(Name="ShowMetaData5Column")]
		public bool ShowMetaData5Column { get; set; }

        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowTimeColumn")]
		[DataMember(Name="ShowTimeColumn")]
		public bool ShowTimeColumn { get; set; }

        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowAbsXPositionColumn")]
		[DataMember(Name="ShowAbsXPositionColumn")]
		public bool ShowAbsXPositionColumn { get; set; }

        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowXPositionColumn")]
		[DataMember(Name="ShowXPositionColumn")]
		public bool ShowXPositionColumn { get; set; }

        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowYPositionColumn")]
		[DataMember(Name="ShowYPositionColumn")]
		public bool ShowYPositionColumn { get; set; }

        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowValueColumn")]
		[DataMember(Name="ShowValueColumn")]
		public bool ShowValueColumn { get; set; }

        /// <summary>
        /// The nominal and nominal-delta columns default to off, as does the related
        /// ShowNominalInValueColumnNameHeader option in the Headers group.
        /// </summary>
        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowNominalColumn")]
        [DataMember(Name = "ShowNominalColumn")]
        public bool ShowNominalColumn { get; set; }

        [ViewItemOption(Category = "Columns")]
        [XmlElement("ShowNominalDeltaColumn")]
        [DataMember(Name = "ShowNominalDeltaColumn")]
        public bool ShowNominalDeltaColumn { get; set; }

        /// <summary>
        /// Header options are grouped under "Headers"; the first three default to on.
        /// </summary>
        [ViewItemOption(Category = "Headers")]
        [XmlElement("ShowSourcesHeader")]
		[DataMember (Name = "ShowSourcesHeader")]
		public bool ShowSourcesHeader { get; set; }

        [ViewItemOption(Category = "Headers")]
        [XmlElement("ShowResultHeader")]
		[DataMember (Name = "ShowResultHeader")]
		public bool ShowResultHeader { get; set; }

        [ViewItemOption(Category = "Headers")]
        [XmlElement("ShowColumnNameHeader")]
		[DataMember(Name="ShowColumnNameHeader")]
		public bool ShowColumnNameHeader { get; set; }

        [ViewItemOption(Category = "Headers", HasDescription = true)]
        [XmlElement("ShowNominalInValueColumnNameHeader")]
        [DataMember(Name = "ShowNominalInValueColumnNameHeader")]
        public bool ShowNominalInValueColumnNameHeader { get; set; }

        /// <summary>
        /// Of the row options, only this one triggers GetData on change; the average, variance,
        /// median and empty-end row toggles carry no OnChange setting.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, Category = "Rows")]
        [XmlElement("ShowSingleMeasurementsRows")]
		[DataMember(Name="ShowSingleMeasurementsRows")]
		public bool ShowSingleMeasurementsRows { get; set; }

        [ViewItemOption(Category = "Rows")]
        [XmlElement("ShowAverageRows")]
		[DataMember(Name="ShowAverageRows")]
		public bool ShowAverageRows { get; set; }

        [ViewItemOption(Category = "Rows")]
        [XmlElement("ShowVarianceRows")]
		[DataMember(Name="ShowVarianceRows")]
		public bool ShowVarianceRows { get; set; }

        [ViewItemOption(Category = "Rows")]
        [XmlElement("ShowMedianRows")]
        [DataMember(Name = "ShowMedianRows")]
        public bool ShowMedianRows { get; set; }

        [ViewItemOption(Category = "Rows")]
        [XmlElement("ShowEmptyEndRows")]
		[DataMember(Name="ShowEmptyEndRows")]
		public bool ShowEmptyEndRows { get; set; }

        /// <summary>
        /// GetData is triggered on change. The option is restricted by both the IsGarmerioOnly and
        /// IsHistoryOnly flags.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, IsGarmerioOnly = true, IsHistoryOnly = true)]
        [XmlElement("PlateRangeSyncMode")]
        [DataMember(Name="PlateRangeSyncMode")]
        public PlateRangeSyncMode PlateRangeSyncMode { get; set; }

        /// <summary>
        /// Each ThemeEntryDefinition links a theme index to a named entry. Five of them are column
        /// widths with no category, and three overlay or border colours sit under "Style". The
        /// overrides themselves are kept as one string, serialized under the same name in both
        /// forms.
        /// </summary>
        [ThemeEntryDefinition(ThemeEntryIndex.PlateListView_LoadIdColumnWidth, nameof(LoadIdColumnWidth))]
        [ThemeEntryDefinition(ThemeEntryIndex.PlateListView_PointIndexColumnWidth, nameof(PointIndexColumnWidth))]
        [ThemeEntryDefinition(ThemeEntryIndex.PlateListView_PositionColumnWidth, nameof(PositionColumnWidth))]
        [ThemeEntryDefinition(ThemeEntryIndex.PlateListView_TimestampColumnWidth, nameof(TimestampColumnWidth))]
        [ThemeEntryDefinition(ThemeEntryIndex.PlateListView_MetaDataColumnWidth, nameof(MetaDataColumnWidth))]

        [ThemeEntryDefinition(ThemeEntryIndex.PlateListView_SelectedOverlayColor, nameof(SelectedOverlayColor), category: "Style")]
        [ThemeEntryDefinition(ThemeEntryIndex.PlateListView_HotOverlayColor, nameof(HotOverlayColor), category: "Style")]
        [ThemeEntryDefinition(ThemeEntryIndex.PlateListView_CurrentBorderColor, nameof(CurrentBorderColor), category: "Style")]
        [XmlElement("ThemeOverrides")]
        [DataMember(Name="ThemeOverrides")]
        public override string ThemeOverrides { get; set; }

        /// <summary>
        /// Starts from the constructor's defaults and overwrites each one through the object
        /// initializer, so every property declared here is copied. A property added later must also
        /// be listed here, or clones revert it to its default. Filter is cloned rather than shared,
        /// and a null Filter stays null; the other members are value types, enums or strings and
        /// are copied by assignment.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new PlateListViewItemSettings
            {
                NumPlates = NumPlates,
                Filter = Filter?.Clone(),
                Decimals = Decimals,
                AllowNoResultSelection = AllowNoResultSelection,
                ColorizeByTolerance = ColorizeByTolerance,
                ColorizePlateColumnByTolerance = ColorizePlateColumnByTolerance,
                ColorizeMeasurementPointIndexColumnByTolerance = ColorizeMeasurementPointIndexColumnByTolerance,
                ShowPlateColumn = ShowPlateColumn,
                ShowMeasurementPointIndexColumn = ShowMeasurementPointIndexColumn,
                ShowMetaData1Column = ShowMetaData1Column,
                ShowMetaData2Column = ShowMetaData2Column,
                ShowMetaData3Column = ShowMetaData3Column,
                ShowMetaData4Column = ShowMetaData4Column,
                ShowMetaData5Column = ShowMetaData5Column,
                ShowTimeColumn = ShowTimeColumn,
                ShowAbsXPositionColumn = ShowAbsXPositionColumn,
                ShowXPositionColumn = ShowXPositionColumn,
                ShowYPositionColumn = ShowYPositionColumn,
                ShowValueColumn = ShowValueColumn,
                ShowNominalColumn = ShowNominalColumn,
                ShowNominalDeltaColumn = ShowNominalDeltaColumn,
                ShowSourcesHeader = ShowSourcesHeader,
                ShowResultHeader = ShowResultHeader,
                ShowColumnNameHeader = ShowColumnNameHeader,
                ShowNominalInValueColumnNameHeader = ShowNominalInValueColumnNameHeader,
                ShowSingleMeasurementsRows = ShowSingleMeasurementsRows,
                ShowAverageRows = ShowAverageRows,
                ShowVarianceRows = ShowVarianceRows,
                ShowMedianRows = ShowMedianRows,
                ShowEmptyEndRows = ShowEmptyEndRows,
                PlateRangeSyncMode = PlateRangeSyncMode,
                ThemeOverrides = ThemeOverrides
            };
        }

        /// <summary>
        /// The typed clone reuses the override above, and the cast cannot fail because that method
        /// always constructs a PlateListViewItemSettings.
        /// </summary>
        PlateListViewItemSettings ICloneable<PlateListViewItemSettings>.Clone()
        {
            return (PlateListViewItemSettings)Clone();
        }
    }
}
