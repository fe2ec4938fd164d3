/*
 * Carries the saved options of a table view item: how many decimals to show, which columns to
 * show, a theme override string, and optional font size and colour overrides. The constructor
 * supplies the option defaults. Clone builds its copy through that constructor, then overwrites
 * every option and override with the source's values, deep-copying each Color4D. The typed
 * ICloneable Clone only casts the base result, so Clone is the one method to extend when a member
 * is added.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Themeing;

namespace CALREFEN.Toolkit.Product
{

	/// <summary>
	/// Setting for the TableViewItem.
	/// </summary>
	[DataContract]
	public class TableViewItemSettings : ViewItemSettingBase, ICloneable<TableViewItemSettings>
	{
		/// <summary>
		/// Default and bounds for ValueDecimals; MinDecimals and MaxDecimals feed the option
		/// attribute's range, so a new table shows 2 decimals and the editor allows 0 to 10.
		/// </summary>
		public const int DefaultDecimals = 2;
		public const int MinDecimals = 0;
		public const int MaxDecimals = 10;

		/// <summary>
		/// Only ValueDecimals, ShowValueColumn and MayShowSnapshotColumns are set here;
		/// ShowRawValueColumn and ShowNominalDeltaColumn stay false. DataContractSerializer does
		/// not run constructors, so these defaults come into play with new and with XmlSerializer.
		/// </summary>
		public TableViewItemSettings()
		{
			ValueDecimals = DefaultDecimals;
			ShowValueColumn = true;
			MayShowSnapshotColumns = true;
		}

		#region Options

		/// <summary>
		/// The 0 to 10 range is declared only on the attribute, and the property itself accepts any
		/// int, so code that assigns it directly must stay within MinDecimals and MaxDecimals.
		/// </summary>
		[ViewItemOption(MinValue = MinDecimals, MaxValue = MaxDecimals)]
		[DataMember(Name = "ValueDecimals")]
		[XmlElement("ValueDecimals")]
		public int ValueDecimals { get; set; }

		[ViewItemOption()]
		[DataMember(Name = "ShowValueColumn")]
		[XmlElement("ShowValueColumn")]
		public bool ShowValueColumn { get; set; }

		[ViewItemOption()]
		[DataMember(Name = "ShowRawValueColumn")]
		[XmlElement("ShowRawValueColumn")]
		public bool ShowRawValueColumn { get; set; }

		[ViewItemOption()]
		[DataMember(Name = "ShowNominalDeltaColumn")]
		[XmlElement("ShowNominalDeltaColumn")]
		public bool ShowNominalDeltaColumn { get; set; }

		[ViewItemOption()]
		[DataMember(Name = "MayShowSnapshotColumns")]
		[XmlElement("MayShowSnapshotColumns")]
		public bool MayShowSnapshotColumns { get; set; }
		#endregion Options

		#region Theme
		/// <summary>
		/// Entries are grouped by their first number and category: 0 for the font size, the 100s
		/// for Style colours and the 300s for borders and margins.
		/// </summary>
		[ThemeEntryDefinition(    0, nameof(FontSize))]
																	   
		[ThemeEntryDefinition(  100, nameof(BackgroundColor), "Style")]
		[ThemeEntryDefinition(  101, nameof(CaptionColor), "Style")]
		[ThemeEntryDefinition(  102, nameof(CaptionBackgroundColor), "Style")]
		[ThemeEntryDefinition(  103, nameof(ValueColor), "Style")]
		[ThemeEntryDefinition(  103, nameof(NominalDeltaColor), "Style")]
		[ThemeEntryDefinition(  103, nameof(SnapshotColor), "Style")]
		[ThemeEntryDefinition(  103, nameof(ValueNormalBackgroundColor), "Style")]
		[ThemeEntryDefinition(  103, nameof(ValueWarningBackgroundColor), "Style")]
		[ThemeEntryDefinition(  103, nameof(ValueErrorBackgroundColor), "Style")]
		[ThemeEntryDefinition(  103, nameof(ValueInvalidBackgroundColor), "Style")]
		[ThemeEntryDefinition(  103, nameof(ValueUnknownBackgroundColor), "Style")]
		[ThemeEntryDefinition(  300, nameof(BorderThickness), "BordersAndMargins")]
		[ThemeEntryDefinition(  301, nameof(BorderColor), "BordersAndMargins")]
		[ThemeEntryDefinition(  302, nameof(ViewItemMargin), "BordersAndMargins")]
		[DataMember(Name = "ThemeOverrides")]
		[XmlElement("ThemeOverrides")]
		public string ThemeOverrides { get; set; }

		/// <summary>
		/// Every override from here down starts as null, and Clone keeps a null as null through ?.;
		/// CategoryColor, CategoryBackgroundColor and RawValueColor have no theme entry above, yet
		/// they are still serialized and copied.
		/// </summary>
		[DataMember(Name = "FontSize")]
		[XmlElement("FontSize")]
		public double? FontSize { get; set; } = null;

		[DataMember(Name = "ValueNormalBackgroundColor")]
		[XmlElement("ValueNormalBackgroundColor")]
		public Color4D ValueNormalBackgroundColor { get; set; } = null;

		[DataMember(Name = "ValueWarningBackgroundColor")]
		[XmlElement("ValueWarningBackgroundColor")]
		public Color4D ValueWarningBackgroundColor { get; set; } = null;

		[DataMember(Name = "ValueErrorBackgroundColor")]
		[XmlElement("ValueErrorBackgroundColor")]
		public Color4D ValueErrorBackgroundColor { get; set; } = null;

		[DataMember(Name = "ValueUnknownBackgroundColor")]
		[XmlElement("ValueUnknownBackgroundColor")]
		public Color4D ValueUnknownBackgroundColor { get; set; } = null;

		[DataMember(Name = "ValueInvalidBackgroundColor")]
		[XmlElement("ValueInvalidBackgroundColor")]
		public Color4D ValueInvalidBackgroundColor { get; set; } = null;

		[DataMember(Name = "ValueColor")]
		[XmlElement("ValueColor")]
		public Color4D ValueColor { get; set; } = null;

		[DataMember(Name = "RawValueColor")]
		[XmlElement("RawValueColor")]
		public Color4D RawValueColor { get; set; } = null;

		[DataMember(Name = "NominalDeltaColor")]
		[XmlElement("NominalDeltaColor")]
		public Color4D NominalDeltaColor { get; set; } = null;

		[DataMember(Name = "SnapshotColor")]
		[XmlElement("SnapshotColor")]
		public Color4D SnapshotColor { get; set; } = null;

		[DataMember(Name = "BackgroundColor")]
		[XmlElement("BackgroundColor")]
		public Color4D BackgroundColor { get; set; } = null;

		[DataMember(Name = "BorderColor")]
		[XmlElement("BorderColor")]
		public Color4D BorderColor { get; set; } = null;

		[DataMember(Name = "CaptionColor")]
		[XmlElement("CaptionColor")]
		public Color4D CaptionColor { get; set; } = null;

		[DataMember(Name = "CaptionBackgroundColor")]
		[XmlElement("CaptionBackgroundColor")]
		public Color4D CaptionBackgroundColor { get; set; } = null;

		[DataMember(Name = "CategoryColor")]
		[XmlElement("CategoryColor")]
		public Color4D CategoryColor { get; set; } = null;

		[DataMember(Name = "CategoryBackgroundColor")]
		[XmlElement("CategoryBackgroundColor")]
		public Color4D CategoryBackgroundColor { get; set; } = null;

		#endregion Theme
		public override ViewItemSettingBase Clone()
		{
			// new runs the constructor first, so its defaults are overwritten at once by the
			// source's values; a source with ShowValueColumn false gives a copy with false, not
			// the default true.
			return new TableViewItemSettings
			{
				ValueDecimals = ValueDecimals,
				ShowValueColumn = ShowValueColumn,
				ShowRawValueColumn = ShowRawValueColumn,
				ShowNominalDeltaColumn = ShowNominalDeltaColumn,
				MayShowSnapshotColumns = MayShowSnapshotColumns,
				ThemeOverrides = ThemeOverrides,

				FontSize = FontSize,
				ValueNormalBackgroundColor = ValueNormalBackgroundColor?.Clone(),
				ValueWarningBackgroundColor = ValueWarningBackgroundColor?.Clone(),
				ValueErrorBackgroundColor = ValueErrorBackgroundColor?.Clone(),
				ValueInvalidBackgroundColor = ValueInvalidBackgroundColor?.Clone(),
				ValueUnknownBackgroundColor = ValueUnknownBackgroundColor?.Clone(),
				ValueColor = ValueColor?.Clone(),
				RawValueColor = RawValueColor?.Clone(),
				NominalDeltaColor = NominalDeltaColor?.Clone(),
				SnapshotColor = SnapshotColor?.Clone(),
				BackgroundColor = BackgroundColor?.Clone(),
				BorderColor = BorderColor?.Clone(),
				CaptionColor = CaptionColor?.Clone(),
				CaptionBackgroundColor = CaptionBackgroundColor?.Clone(),
				CategoryColor = CategoryColor?.Clone(),
				CategoryBackgroundColor = CategoryBackgroundColor?.Clone()
			};
		}

		TableViewItemSettings ICloneable<TableViewItemSettings>.Clone()
		{
			return (TableViewItemSettings)Clone();
		}

	}

}
