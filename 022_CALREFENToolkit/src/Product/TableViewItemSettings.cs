/*
 * Holds the saved settings of a table view item: how many decimals values are shown with, which
 * value columns may appear, a font size, theme overrides and a set of optional colors. Each option
 * carries both a DataMember name and an XmlElement name, so the DataContract and XmlSerializer
 * forms use the same names. ViewItemOption attributes mark the options that can be edited, and the
 * ThemeEntryDefinition attributes on ThemeOverrides list the theme entries by number and group.
 * Clone builds a deep copy, and the typed ICloneable Clone goes through it.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// DataContract deserialization creates the object without running the constructor. A member
	/// missing from the stream therefore keeps the type default, such as false or 0, and not the
	/// defaults set below.
	/// </summary>
	[DataContract]
	public class TableViewItemSettings : ViewItemSettingBase, ICloneable<TableViewItemSettings>
	{
		/// <summary>
		/// The default of 2 lies inside the Min..Max range of 0..10 that the ValueDecimals option
		/// advertises.
		/// </summary>
		public const int DefaultDecimals = 2;
		public const int MinDecimals = 0;
		public const int MaxDecimals = 10;

		/// <summary>
		/// These defaults apply to objects made in code and to XmlSerializer, which calls the
		/// parameterless constructor. ShowRawValueColumn and ShowNominalDeltaColumn start false,
		/// and every color and FontSize start null.
		/// </summary>
		public TableViewItemSettings()
		{
			this.ValueDecimals = DefaultDecimals;
			this.ShowValueColumn = true;
			this.MayShowSnapshotColumns = true;
		}

		#region View Item Settings

		/// <summary>
		/// The 0..10 range is only carried in the attribute for whoever reads the option. The
		/// setter itself does not clamp, so any int can be stored.
		/// </summary>
		[ViewItemOption(MinValue = MinDecimals, MaxValue = MaxDecimals)]
		[DataMember(Name = "ValueDecimals")]
		[XmlElement("ValueDecimals")]
		public int ValueDecimals { get; set; }

		[ViewItemOption]
		[DataMember(Name = "ShowValueColumn")]
		[XmlElement("ShowValueColumn")]
		public bool ShowValueColumn { get; set; }

		[ViewItemOption]
		[DataMember(Name = "ShowRawValueColumn")]
		[XmlElement("ShowRawValueColumn")]
		public bool ShowRawValueColumn { get; set; }

		[ViewItemOption]
		[DataMember(Name = "ShowNominalDeltaColumn")]
		[XmlElement("ShowNominalDeltaColumn")]
		public bool ShowNominalDeltaColumn { get; set; }

		[ViewItemOption]
		[DataMember(Name = "MayShowSnapshotColumns")]
		[XmlElement("MayShowSnapshotColumns")]
		public bool MayShowSnapshotColumns { get; set; }

		/// <summary>
		/// Each entry gives a number, a name and an optional group. Entries that match a property
		/// here use nameof, so a rename updates them. BorderThickness and ViewItemMargin are plain
		/// strings because this class has no property by those names.
		/// </summary>
		[ThemeEntryDefinition(0, nameof(FontSize))]
		[ThemeEntryDefinition(100, nameof(BackgroundColor), "Style")]
		[ThemeEntryDefinition(101, nameof(CaptionColor), "Style")]
		[ThemeEntryDefinition(102, nameof(CaptionBackgroundColor), "Style")]
		[ThemeEntryDefinition(103, nameof(ValueColor), "Style")]
		[ThemeEntryDefinition(103, nameof(NominalDeltaColor), "Style")]
		[ThemeEntryDefinition(103, nameof(SnapshotColor), "Style")]
		[ThemeEntryDefinition(103, nameof(ValueNormalBackgroundColor), "Style")]
		[ThemeEntryDefinition(103, nameof(ValueWarningBackgroundColor), "Style")]
		[ThemeEntryDefinition(103, nameof(ValueErrorBackgroundColor), "Style")]
		[ThemeEntryDefinition(103, nameof(ValueInvalidBackgroundColor), "Style")]
		[ThemeEntryDefinition(103, nameof(ValueUnknownBackgroundColor), "Style")]
		[ThemeEntryDefinition(300, "BorderThickness", "BordersAndMargins")]
		[ThemeEntryDefinition(301, nameof(BorderColor), "BordersAndMargins")]
		[ThemeEntryDefinition(302, "ViewItemMargin", "BordersAndMargins")]
		[DataMember(Name = "ThemeOverrides")]
		[XmlElement("ThemeOverrides")]
		public string? ThemeOverrides { get; set; }

		/// <summary>
		/// FontSize is nullable, so a null value passes unchanged through Clone.
		/// </summary>
		[DataMember(Name = "FontSize")]
		[XmlElement("FontSize")]
		public double? FontSize { get; set; }

		[DataMember(Name = "ValueNormalBackgroundColor")]
		[XmlElement("ValueNormalBackgroundColor")]
		public Color4D? ValueNormalBackgroundColor { get; set; }

		[DataMember(Name = "ValueWarningBackgroundColor")]
		[XmlElement("ValueWarningBackgroundColor")]
		public Color4D? ValueWarningBackgroundColor { get; set; }

		[DataMember(Name = "ValueErrorBackgroundColor")]
		[XmlElement("ValueErrorBackgroundColor")]
		public Color4D? ValueErrorBackgroundColor { get; set; }

		[DataMember(Name = "ValueUnknownBackgroundColor")]
		[XmlElement("ValueUnknownBackgroundColor")]
		public Color4D? ValueUnknownBackgroundColor { get; set; }

		[DataMember(Name = "ValueInvalidBackgroundColor")]
		[XmlElement("ValueInvalidBackgroundColor")]
		public Color4D? ValueInvalidBackgroundColor { get; set; }

		[DataMember(Name = "ValueColor")]
		[XmlElement("ValueColor")]
		public Color4D? ValueColor { get; set; }

		[DataMember(Name = "RawValueColor")]
		[XmlElement("RawValueColor")]
		public Color4D? RawValueColor { get; set; }

		[DataMember(Name = "NominalDeltaColor")]
		[XmlElement("NominalDeltaColor")]
		public Color4D? NominalDeltaColor { get; set; }

		[DataMember(Name = "SnapshotColor")]
		[XmlElement("SnapshotColor")]
		public Color4D? SnapshotColor { get; set; }

		[DataMember(Name = "BackgroundColor")]
		[XmlElement("BackgroundColor")]
		public Color4D? BackgroundColor { get; set; }

		[DataMember(Name = "BorderColor")]
		[XmlElement("BorderColor")]
		public Color4D? BorderColor { get; set; }

		[DataMember(Name = "CaptionColor")]
		[XmlElement("CaptionColor")]
		public Color4D? CaptionColor { get; set; }

		[DataMember(Name = "CaptionBackgroundColor")]
		[XmlElement("CaptionBackgroundColor")]
		public Color4D? CaptionBackgroundColor { get; set; }

		[DataMember(Name = "CategoryColor")]
		[XmlElement("CategoryColor")]
		public Color4D? CategoryColor { get; set; }

		[DataMember(Name = "CategoryBackgroundColor")]
		[XmlElement("CategoryBackgroundColor")]
		public Color4D? CategoryBackgroundColor { get; set; }

		#endregion

		#region ICloneable Implementation

		/// <summary>
		/// Each non-null Color4D is duplicated with its own Clone, so the copy shares no color
		/// objects with this one. A null color stays null through ?. Value types and the string
		/// ThemeOverrides are assigned directly.
		/// </summary>
		public override ViewItemSettingBase Clone()
		{
			return new TableViewItemSettings
			{
				ValueDecimals = this.ValueDecimals,
				ShowValueColumn = this.ShowValueColumn,
				ShowRawValueColumn = this.ShowRawValueColumn,
				ShowNominalDeltaColumn = this.ShowNominalDeltaColumn,
				MayShowSnapshotColumns = this.MayShowSnapshotColumns,
				ThemeOverrides = this.ThemeOverrides,
				FontSize = this.FontSize,
				ValueNormalBackgroundColor = this.ValueNormalBackgroundColor?.Clone(),
				ValueWarningBackgroundColor = this.ValueWarningBackgroundColor?.Clone(),
				ValueErrorBackgroundColor = this.ValueErrorBackgroundColor?.Clone(),
				ValueInvalidBackgroundColor = this.ValueInvalidBackgroundColor?.Clone(),
				ValueUnknownBackgroundColor = this.ValueUnknownBackgroundColor?.Clone(),
				ValueColor = this.ValueColor?.Clone(),
				RawValueColor = this.RawValueColor?.Clone(),
				NominalDeltaColor = this.NominalDeltaColor?.Clone(),
				SnapshotColor = this.SnapshotColor?.Clone(),
				BackgroundColor = this.BackgroundColor?.Clone(),
				BorderColor = this.BorderColor?.Clone(),
				CaptionColor = this.CaptionColor?.Clone(),
				CaptionBackgroundColor = this.CaptionBackgroundColor?.Clone(),
				CategoryColor = this.CategoryColor?.Clone(),
				CategoryBackgroundColor = this.CategoryBackgroundColor?.Clone()
			};
		}

		/// <summary>
		/// The cast holds because the override above always constructs a TableViewItemSettings.
		/// </summary>
		TableViewItemSettings ICloneable<TableViewItemSettings>.Clone()
		{
			return (TableViewItemSettings)Clone();
		}

		#endregion
	}
}
