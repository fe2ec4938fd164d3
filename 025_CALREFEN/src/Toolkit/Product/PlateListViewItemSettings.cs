using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Reflection;
using CALREFEN.Serialization.Extensions;
using CALREFEN.Themeing;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	///     Helper class holding all settings specific for the plate list view item
	/// </summary>
	[DataContract]
	public class PlateListViewItemSettings : OMSTableViewItemSettingsBase, ICloneable<PlateListViewItemSettings>
	{
		/// <summary>
		///     Default value for number of displayed plates
		/// </summary>
		public const int DefaultNumPlates = 10;

		/// <summary>
		///     Minimum value for number of displayed plates
		/// </summary>
		public const int MinNumPlates = 1;

		/// <summary>
		///     Maximum value for number of displayed plates
		/// </summary>
		public const int MaxNumPlates = 1000;

		/// <summary>
		///     Default value for number of decimals
		/// </summary>
		public const int DefaultDecimals = 2;

		/// <summary>
		///     Minimum value for number of decimals
		/// </summary>
		public const int MinDecimals = 0;

		/// <summary>
		///     Maximum value for number of decimals
		/// </summary>
		public const int MaxDecimals = 10;

		#region Constructor

		/// <summary>
		///     <see cref="PlateListViewItemSettings" />-Constructor
		/// </summary>
		public PlateListViewItemSettings()
		{
			// Deserializing with DataContractSerializer skips constructors, so these defaults
			// apply only to new instances and to XmlSerializer, which calls this constructor.
			// Members missing from a data-contract stream keep their CLR default instead.
			NumPlates = DefaultNumPlates;
			// Clone copies this filter only when it is non-null, so a settings object without a
			// filter stays valid.
			Filter = new TrendFilter();
			// Keep inside 0..10, the fixed list in AvailableValues on Decimals. Changing
			// MinDecimals or MaxDecimals does not change that list, so both must be edited
			// together.
			Decimals = DefaultDecimals;

			// Make sure all plate list settings will be default
			ColorizePlateColumnByTolerance = true;
			// Flags not set here start as false: the MetaData1..5, AbsXPosition, Nominal and
			// NominalDelta columns, ShowNominalInValueColumnNameHeader, ShowMedianRows and
			// AllowNoResultSelection.
			ColorizeMeasurementPointIndexColumnByTolerance = true;
			// Per its description, ColorizeByTolerance colours nothing unless one of the
			// column-specific colorize flags above is also set.
			ColorizeByTolerance = true;

			// The default table shows plate, point index, time, X/Y position and value columns,
			// all three headers, and every row kind except median.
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

		#endregion

		#region Public Properties

		/// <summary>
		///     Number of plates that should be displayed per page. Not the real number but the preferred one.
		/// </summary>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.ResetResults, MinValue = MinNumPlates, MaxValue = MaxNumPlates)]
		[DataMember(Name = "NumPlates")]
		[XmlElement("NumPlates")]
		public int NumPlates { get; set; }

		/// <summary>
		///     Filter settings to be applied to the results
		/// </summary>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.ResetResults)]
		[DataMember(Name = "Filter")]
		[XmlElement("Filter")]
		public TrendFilter Filter { get; set; }

		/// <summary>
		///     Number of decimals for numerical values
		/// </summary>
		[ViewItemOption(AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 })]
		[DataMember(Name = "Decimals")]
		[XmlElement("Decimals")]
		public int Decimals { get; set; }

		/// <summary>
		///     Flag determining whether a result of the float local history is selectable or not
		/// </summary>
		[ViewItemOption(IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.ResetResults, HasDescription = true)]
		[DataMember(Name = "AllowNoResultSelection")]
		[XmlElement("AllowNoResultSelection")]
		public bool AllowNoResultSelection { get; set; }

		/// <summary>
		///     Flag determining whether the numerical value in cell or the cell itself will be colorized by its tolerance. Must be
		///     used in combination with any ColorTolerance-flag otherwise no tolerance colors will be applied to the rendered
		///     numeric values
		/// </summary>
		[ViewItemOption(HasDescription = true)]
		[DataMember(Name = "ColorizeByTolerance")]
		[XmlElement("ColorizeByTolerance")]
		public bool ColorizeByTolerance { get; set; }

		/// <summary>
		///     Flag determining whether the numerical value in column "plate" in cell or the cell itself will be colorized by its
		///     tolerance.
		/// </summary>
		[ViewItemOption(IsHistoryOnly = true, HasDescription = true)]
		[DataMember(Name = "ColorizePlateColumnByTolerance")]
		[XmlElement("ColorizePlateColumnByTolerance")]
		public bool ColorizePlateColumnByTolerance { get; set; }

		/// <summary>
		///     Flag determining whether the numerical value in column "measPointIndex" in cell or the cell itself will be
		///     colorized by its tolerance.
		/// </summary>
		[ViewItemOption(IsHistoryOnly = true, HasDescription = true)]
		[DataMember(Name = "ColorizeMeasurementPointIndexColumnByTolerance")]
		[XmlElement("ColorizeMeasurementPointIndexColumnByTolerance")]
		public bool ColorizeMeasurementPointIndexColumnByTolerance { get; set; }

		/// <summary>
		///     Flag determining whether the "Plate"-column should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowPlateColumn")]
		[XmlElement("ShowPlateColumn")]
		public bool ShowPlateColumn { get; set; }

		/// <summary>
		///     Flag determining whether the "MeasurementPointIndex"-column should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowMeasurementPointIndexColumn")]
		[XmlElement("ShowMeasurementPointIndexColumn")]
		public bool ShowMeasurementPointIndexColumn { get; set; }

		/// <summary>
		///     Flag determining whether the "MetaData1"-column should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowMetaData1Column")]
		[XmlElement("ShowMetaData1Column")]
		public bool ShowMetaData1Column { get; set; }

		/// <summary>
		///     Flag determining whether the "MetaData2"-column should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowMetaData2Column")]
		[XmlElement("ShowMetaData2Column")]
		public bool ShowMetaData2Column { get; set; }

		/// <summary>
		///     Flag determining whether the "MetaData3"-column should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowMetaData3Column")]
		[XmlElement("ShowMetaData3Column")]
		public bool ShowMetaData3Column { get; set; }

		/// <summary>
		///     Flag determining whether the "MetaData4"-column should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowMetaData4Column")]
		[XmlElement("ShowMetaData4Column")]
		public bool ShowMetaData4Column { get; set; }

		/// <summary>
		///     Flag determining whether the "MetaData5"-column should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowMetaData5Column")]
		[XmlElement("ShowMetaData5Column")]
		public bool ShowMetaData5Column { get; set; }

		/// <summary>
		///     Flag determining whether the "Time"-column should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowTimeColumn")]
		[XmlElement("ShowTimeColumn")]
		public bool ShowTimeColumn { get; set; }

		/// <summary>
		///     Flag determining whether the absoluteX position should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowAbsXPositionColumn")]
		[XmlElement("ShowAbsXPositionColumn")]
		public bool ShowAbsXPositionColumn { get; set; }

		/// <summary>
		///     Flag determining whether the relative, xposition should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowXPositionColumn")]
		[XmlElement("ShowXPositionColumn")]
		public bool ShowXPositionColumn { get; set; }

		/// <summary>
		///     Flag determining whether the yposition should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowYPositionColumn")]
		[XmlElement("ShowYPositionColumn")]
		public bool ShowYPositionColumn { get; set; }

		/// <summary>
		///     Flag determining whether the "value"-column should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowValueColumn")]
		[XmlElement("ShowValueColumn")]
		public bool ShowValueColumn { get; set; }

		/// <summary>
		///     Flag determining whether the "nominal"-column should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowNominalColumn")]
		[XmlElement("ShowNominalColumn")]
		public bool ShowNominalColumn { get; set; }

		/// <summary>
		///     Flag determining whether the "nominalDelta"-column should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Columns)]
		[DataMember(Name = "ShowNominalDeltaColumn")]
		[XmlElement("ShowNominalDeltaColumn")]
		public bool ShowNominalDeltaColumn { get; set; }

		/// <summary>
		///     Flag determining whether the "Source"-header should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Headers)]
		[DataMember(Name = "ShowSourcesHeader")]
		[XmlElement("ShowSourcesHeader")]
		public bool ShowSourcesHeader { get; set; }

		/// <summary>
		///     Flag determining whether the "Result"-header should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Headers)]
		[DataMember(Name = "ShowResultHeader")]
		[XmlElement("ShowResultHeader")]
		public bool ShowResultHeader { get; set; }

		/// <summary>
		///     Flag determining whether the "ColumnName"-header should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Headers)]
		[DataMember(Name = "ShowColumnNameHeader")]
		[XmlElement("ShowColumnNameHeader")]
		public bool ShowColumnNameHeader { get; set; }

		/// <summary>
		///     Flag determining whether the "value"- and the "nominal"-columns should have the nominal in the header or not (only
		///     valid if <code>ShowColumnNameHeader</code> is set)
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Headers, HasDescription = true)]
		[DataMember(Name = "ShowNominalInValueColumnNameHeader")]
		[XmlElement("ShowNominalInValueColumnNameHeader")]
		public bool ShowNominalInValueColumnNameHeader { get; set; }

		/// <summary>
		///     Flag determining whether the single measuremnts rows should be shown or not
		/// </summary>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.ResetResults, Category = OptionCategory.Rows)]
		[DataMember(Name = "ShowSingleMeasurementsRows")]
		[XmlElement("ShowSingleMeasurementsRows")]
		public bool ShowSingleMeasurementsRows { get; set; }

		/// <summary>
		///     Flag determining whether the "average"-row should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Rows)]
		[DataMember(Name = "ShowAverageRows")]
		[XmlElement("ShowAverageRows")]
		public bool ShowAverageRows { get; set; }

		/// <summary>
		///     Flag determining whether the "variance"-row should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Rows)]
		[DataMember(Name = "ShowVarianceRows")]
		[XmlElement("ShowVarianceRows")]
		public bool ShowVarianceRows { get; set; }

		/// <summary>
		///     Flag determining whether the "Median"-row should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Rows)]
		[DataMember(Name = "ShowMedianRows")]
		[XmlElement("ShowMedianRows")]
		public bool ShowMedianRows { get; set; }

		/// <summary>
		///     Flag determining whether the empty rows should be shown or not
		/// </summary>
		[ViewItemOption(Category = OptionCategory.Rows)]
		[DataMember(Name = "ShowEmptyEndRows")]
		[XmlElement("ShowEmptyEndRows")]
		public bool ShowEmptyEndRows { get; set; }

		/// <summary>
		///     Defines how direct PlateRange-synchronization is done:
		///     - All PlateListViews have same ALL PlateRange
		///     - All PlateListViews have same PlateRange but CustomQuery dependent
		///     - All PlateListViews are independent
		/// </summary>
		[ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.ResetResults)]
		[DataMember(Name = "PlateRangeSyncMode")]
		[XmlElement("PlateRangeSyncMode")]
		public PlateRangeSyncMode PlateRangeSyncMode { get; set; }

		#endregion

		#region Styling

		/// <summary>
		/// Theme overrides.
		/// </summary>
		[ThemeEntryDefinition((int)PlateListViewItemSettingsTheming.LoadIdColumnWidth, nameof(PlateListViewItemSettingsTheming.LoadIdColumnWidth))]
		[ThemeEntryDefinition((int)PlateListViewItemSettingsTheming.PointIndexColumnWidth, nameof(PlateListViewItemSettingsTheming.PointIndexColumnWidth))]
		[ThemeEntryDefinition((int)PlateListViewItemSettingsTheming.PositionColumnWidth, nameof(PlateListViewItemSettingsTheming.PositionColumnWidth))]
		[ThemeEntryDefinition((int)PlateListViewItemSettingsTheming.TimestampColumnWidth, nameof(PlateListViewItemSettingsTheming.TimestampColumnWidth))]
		[ThemeEntryDefinition((int)PlateListViewItemSettingsTheming.MetaDataColumnWidth, nameof(PlateListViewItemSettingsTheming.MetaDataColumnWidth))]
		[ThemeEntryDefinition((int)PlateListViewItemSettingsTheming.SelectedOverlayColor, nameof(PlateListViewItemSettingsTheming.SelectedOverlayColor), CALREFEN.Themeing.ThemeEntryCategories.Style)]
		[ThemeEntryDefinition((int)PlateListViewItemSettingsTheming.HotOverlayColor, nameof(PlateListViewItemSettingsTheming.HotOverlayColor), CALREFEN.Themeing.ThemeEntryCategories.Style)]
		[DataMember(Name = "ThemeOverrides")]
		[XmlElement("ThemeOverrides")]
		public override string ThemeOverrides { get; set; }

		#endregion
		
		#region Clone

		/// <summary>
		///     Creates a clone of this <see cref="PlateListViewItemSettings" />-object
		/// </summary>
		/// <returns>Returns the clone of this <see cref="PlateListViewItemSettings" />-object</returns>
		public override ViewItemSettingBase Clone()
		{
			// Every serialized property must be listed here. A property left out takes its
			// constructor default on the clone, not the source's value. For flags defaulted to
			// true above, that means a cleared flag comes back as true.
			return new PlateListViewItemSettings
			{
				NumPlates = NumPlates,
				Filter = (Filter != null) ? (TrendFilter)Filter.Clone() : null,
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
				ThemeOverrides = ThemeOverrides,
			};
		}

		/// <summary>
		/// Routes through the virtual Clone. The cast only holds while every override returns a
		/// PlateListViewItemSettings or a derived type; otherwise it throws InvalidCastException.
		/// </summary>
		PlateListViewItemSettings ICloneable<PlateListViewItemSettings>.Clone()
		{
			return (PlateListViewItemSettings)Clone();
		}

		#endregion
	}
}
