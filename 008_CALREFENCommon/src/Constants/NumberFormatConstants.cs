/*
 * Two shared number formats that differ only in the decimal separator. Both have an empty group
 * separator, so numbers formatted with them look the same whatever the current culture is.
 */
using System.Globalization;

namespace CALREFEN.Common.Constants
{
    public static class NumberFormatConstants
    {
        /// <summary>
        /// With this provider, 1234.5 formatted as "N1" gives "1234.5", because the empty group
        /// separator leaves out any thousands mark.
        /// </summary>
        public static readonly NumberFormatInfo NumberDotSeparatorInfo = new NumberFormatInfo()
                                                                     {
                                                                         NumberDecimalSeparator = ".",
                                                                         NumberGroupSeparator = string.Empty
                                                                     };

        /// <summary>
        /// The same layout with a comma, so 1234.5 formatted as "N1" gives "1234,5".
        /// </summary>
        public static readonly NumberFormatInfo NumberCommaSeparatorInfo = new NumberFormatInfo()
                                                                     {
                                                                         NumberDecimalSeparator = ",",
                                                                         NumberGroupSeparator = string.Empty
                                                                     };

    }
}
