/*
 * Two number formats that differ only in the decimal separator and use no group separator, so
 * 1234.5 prints as "1234.5" or "1234,5".
 */
using System.Globalization;

namespace CALREFEN.Common.Constants
{
    public static class NumberFormatConstants
    {
        public static readonly NumberFormatInfo NumberDotSeparatorInfo = new NumberFormatInfo
        {
            NumberDecimalSeparator = ".", NumberGroupSeparator = ""
        };

        public static readonly NumberFormatInfo NumberCommaSeparatorInfo = new NumberFormatInfo
        {
            NumberDecimalSeparator = ",", NumberGroupSeparator = ""
        };
    }
}
