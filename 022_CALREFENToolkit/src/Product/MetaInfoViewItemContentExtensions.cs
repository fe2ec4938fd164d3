/*
 * Turns each MetaInfoViewItemContent value into a placeholder tag and a default display template.
 * ToDefaultFormattedTag wraps the tag name from ToTagName in braces and adds a format suffix and a
 * unit. For Custom it builds a whole table markup whose value cells reuse the templates of the
 * four single values. Values without a case throw NotSupportedException, and Custom has a template
 * but no tag name.
 */
using System;

namespace CALREFEN.Toolkit.Product
{
    public static class MetaInfoViewItemContentExtensions
    {
        /// <summary>
        /// Custom falls into the default branch, so ToTagName(Custom) throws; only LoadId and the
        /// three positions have tag names.
        /// </summary>
        public static string ToTagName(this MetaInfoViewItemContent m)
        {
            switch (m)
            {
                case MetaInfoViewItemContent.LoadId:
                    return "LoadId";
                // In the tag names X maps to longitudinal and Y to lateral, and the absolute X
                // position gets its own tag.
                case MetaInfoViewItemContent.AbsoluteXPosition:
                    return "AbsoluteLongitudinalPosition";
                case MetaInfoViewItemContent.XPosition:
                    return "LongitudinalPosition";
                case MetaInfoViewItemContent.YPosition:
                    return "LateralPosition";
                default:
                    throw new System.NotSupportedException($"No tag name defined for '{m}'");
            }
        }

        public static string ToDefaultFormattedTag(this MetaInfoViewItemContent m)
        {
            switch (m)
            {
                case MetaInfoViewItemContent.LoadId:
                    // Gives "{LoadId}" with no format or unit.
                    return "{" + m.ToTagName() + "}";
                case MetaInfoViewItemContent.AbsoluteXPosition:
                    // Gives "{AbsoluteLongitudinalPosition:N3} m"; N3 follows the .NET numeric
                    // format with three decimals and group separators, and the unit is metres.
                    return "{" + m.ToTagName() + ":N3} m";
                case MetaInfoViewItemContent.XPosition:
                case MetaInfoViewItemContent.YPosition:
                    // Both relative positions share one template, for example
                    // "{LateralPosition:N0} mm", with no decimals and millimetres.
                    return "{" + m.ToTagName() + ":N0} mm";
                case MetaInfoViewItemContent.Custom:
                    // Two-column table markup, a 200-wide label column and an auto-width value
                    // column, with one row per single value and a larger font on the LoadId row.
                    // The value cells call ToDefaultFormattedTag on the other members, so changing
                    // their formats changes this template too. The recursion stops because none of
                    // those cases reaches Custom. Lines end with Environment.NewLine, so the text
                    // differs between platforms.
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
                // Any value without a case above throws here.
                default:
                    throw new System.NotSupportedException($"No default formatted tag defined for '{m}'");
            }
        }
    }
}
