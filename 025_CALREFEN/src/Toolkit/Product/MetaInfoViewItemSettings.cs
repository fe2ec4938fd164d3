/*
 * Maps each kind of meta information to a tag name and to a default template text, and stores the
 * settings of a view item that shows such information. ToDefaultFormattedTag wraps the ToTagName
 * result in braces with an optional format and unit. For the Custom kind it instead assembles a
 * table from the templates of the other four kinds. The settings class starts its Document out as
 * that Custom table, and Clone copies all five settings, deep-copying only the filter.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Data;
using CALREFEN.Terminal;
using CALREFEN.Themeing;
namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Helper class for <see cref="MetaInfoViewItemContent"/>.
    /// </summary>
    public static class MetaInfoViewItemContentExtensions
    {
        /// <summary>Gets the tag name.</summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static string ToTagName(this MetaInfoViewItemContent m)
        {
            // Only four kinds have a tag name. Custom, and any other value such as an integer cast
            // to the enum, falls to the default branch and throws.
            switch (m)
            {
                case MetaInfoViewItemContent.LoadId:
                    return "LoadId";
                case MetaInfoViewItemContent.AbsoluteXPosition:
                    // Both X kinds map to longitudinal names and YPosition maps to a lateral name;
                    // these are the exact strings that the default templates put inside braces.
                    return "AbsoluteLongitudinalPosition";
                case MetaInfoViewItemContent.XPosition:
                    return "LongitudinalPosition";
                case MetaInfoViewItemContent.YPosition:
                    return "LateralPosition";
                default:
                    // Throwing rather than returning an empty name keeps an unmapped kind from
                    // silently producing a blank placeholder such as "{}".
                    throw new NotSupportedException($"No tag name defined for '{m}'");
            }
        }

        /// <summary>Gets the default formatted tag.</summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static string ToDefaultFormattedTag(this MetaInfoViewItemContent m)
        {
            // Each template puts the tag name in braces. Where a colon follows the name, the text
            // after it is a format, and a unit may follow the closing brace.
            switch (m)
            {
                case MetaInfoViewItemContent.LoadId:
                    // LoadId takes no format and no unit, so the template is exactly "{LoadId}".
                    return "{" + m.ToTagName() + "}";
                case MetaInfoViewItemContent.AbsoluteXPosition:
                    // This yields "{AbsoluteLongitudinalPosition:N3} m". N3 matches .NET standard
                    // numeric notation for three decimal places with group separators.
                    return "{" + m.ToTagName() + ":N3} m";
                case MetaInfoViewItemContent.XPosition:
                case MetaInfoViewItemContent.YPosition:
                    // Both relative positions share one template shape and differ only in the tag
                    // name. They yield "{LongitudinalPosition:N0} mm" and "{LateralPosition:N0}
                    // mm", that is, no decimal places.
                    return "{" + m.ToTagName() + ":N0} mm";
                case MetaInfoViewItemContent.Custom:
                    // Custom has no tag name of its own, so it never calls ToTagName. It builds
                    // table markup with a 200-wide label column and an auto-sized value column,
                    // and one row for each of the other four kinds; the first row uses font size
                    // 20. Each right-aligned value cell is filled by a recursive call for that
                    // kind, and the recursion stops after one level because those four cases never
                    // reach Custom. Lines are joined with Environment.NewLine, so the text carries
                    // the platform's line ending.
                    return "<Table Padding=\"10\" CellSpacing=\"5\">" + Environment.NewLine +
                           "    <Table.Columns>" + Environment.NewLine +
                           "        <TableColumn Width=\"200\"/>" + Environment.NewLine +
                           "        <TableColumn Width=\"Auto\"/>" + Environment.NewLine +
                           "    </Table.Columns>" + Environment.NewLine +
                           "    <TableRowGroup>" + Environment.NewLine +
                           "        <TableRow FontSize=\"20\">" + Environment.NewLine +
                           "            <TableCell><Paragraph>Load Id</Paragraph></TableCell>" + Environment.NewLine +
                           "            <TableCell><Paragraph TextAlignment=\"Right\">" + MetaInfoViewItemContent.LoadId.ToDefaultFormattedTag() + "</Paragraph></TableCell>" + Environment.NewLine +
                           "        </TableRow>" + Environment.NewLine +
                           "        <TableRow>" + Environment.NewLine +
                           "            <TableCell><Paragraph>Absolute longitudinal position</Paragraph></TableCell>" + Environment.NewLine +
                           "            <TableCell><Paragraph TextAlignment=\"Right\">" + MetaInfoViewItemContent.AbsoluteXPosition.ToDefaultFormattedTag() + "</Paragraph></TableCell>" + Environment.NewLine +
                           "        </TableRow>" + Environment.NewLine +
                           "        <TableRow>" + Environment.NewLine +
                           "            <TableCell><Paragraph>Longitudinal position</Paragraph></TableCell>" + Environment.NewLine +
                           "            <TableCell><Paragraph TextAlignment=\"Right\">" + MetaInfoViewItemContent.XPosition.ToDefaultFormattedTag() + "</Paragraph></TableCell>" + Environment.NewLine +
                           "        </TableRow>" + Environment.NewLine +
                           "        <TableRow>" + Environment.NewLine +
                           "            <TableCell><Paragraph>Lateral position</Paragraph></TableCell>" + Environment.NewLine +
                           "            <TableCell><Paragraph TextAlignment=\"Right\">" + MetaInfoViewItemContent.YPosition.ToDefaultFormattedTag() + "</Paragraph></TableCell>" + Environment.NewLine +
                           "        </TableRow>" + Environment.NewLine +
                           "    </TableRowGroup>" + Environment.NewLine +
                           "</Table>" + Environment.NewLine;
                default:
                    // Any kind not listed above ends here, so adding an enum member requires a new
                    // case before its template can be requested.
                    throw new NotSupportedException($"No default formatted tag defined for '{m}'");
            }
        }
    }

    /// <summary>
    /// Represents the settings of view item for meta information.
    /// </summary>
    [DataContract]
    public class MetaInfoViewItemSettings : ViewItemSettingBase, ICloneable<MetaInfoViewItemSettings>
    {
        /// <summary>Creates a new instance of the <see cref="MetaInfoViewItemSettings"/> class.</summary>
        public MetaInfoViewItemSettings()
        {
        }

        /// <summary>Gets or sets the content.</summary>
        [ViewItemOption]
        [DataMember(Name = "Content")]
        [XmlElement("Content")]
        public MetaInfoViewItemContent Content { get; set; }

        /// <summary>Gets or sets the document.</summary>
        [ViewItemOption(EditorType = EditorType.OpenMacroEditor)]
        [DataMember(Name = "Document")]
        [XmlElement("Document")]
        public string Document { get; set; } = MetaInfoViewItemContent.Custom.ToDefaultFormattedTag();

        /// <summary>Gets or sets the vertical alignment.</summary>
        [ViewItemOption]
        [DataMember(Name = "VerticalAlignment")]
        [XmlElement("VerticalAlignment")]
        public VerticalContentAlignment VerticalAlignment { get; set; } = VerticalContentAlignment.Center;

        /// <summary>Gets or sets the filter.</summary>
        [ViewItemOption(IsGarmerioOnly = true, IsLiveOnly = true, OnChange = ViewItemOptionOnChange.RecreateChildren)]
        [DataMember(Name = "Filter")]
        [XmlElement("Filter")]
        public TrendFilter Filter { get; set; } = new TrendFilter();

        /// <summary>The theme overrides.</summary>
        [ThemeEntryDefinition(0, "FontSize")]
        [ThemeEntryDefinition(100, "Color", "Style")]
        [ThemeEntryDefinition(101, "BackgroundColor", "Style")]
        [ThemeEntryDefinition(200, "BorderThickness", "BordersAndMargins")]
        [ThemeEntryDefinition(201, "BorderColor", "BordersAndMargins")]
        [ThemeEntryDefinition(202, "ViewItemMargin", "BordersAndMargins")]
        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public string ThemeOverrides { get; set; }

        #region ICloneable<MetaInfoViewItemSettings> Members

        /// <summary>Creates a deep copy of this <see cref="MetaInfoViewItemSettings"/>.</summary>
        /// <returns>Returns a deep copy of this <see cref="MetaInfoViewItemSettings"/>.</returns>
        public override ViewItemSettingBase Clone()
        {
            // Content and VerticalAlignment copy by value, and Document and ThemeOverrides share
            // the same immutable strings. Filter is cloned so that edits to the copy's filter
            // leave the original alone, and a null Filter stays null. The new instance first runs
            // its property initializers, which build the Custom markup and a TrendFilter; the
            // copied values then replace both.
            return new MetaInfoViewItemSettings
            {
                Content = this.Content,
                Document = this.Document,
                VerticalAlignment = this.VerticalAlignment,
                Filter = this.Filter?.Clone(),
                ThemeOverrides = this.ThemeOverrides
            };
        }

        MetaInfoViewItemSettings ICloneable<MetaInfoViewItemSettings>.Clone()
        {
            // The cast cannot fail because the override always constructs a
            // MetaInfoViewItemSettings; this gives ICloneable<MetaInfoViewItemSettings> callers a
            // typed copy.
            return (MetaInfoViewItemSettings)this.Clone();
        }
        #endregion
    }
}
