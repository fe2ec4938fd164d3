/*
 * Converts a CultureInfo into a flat SerializableCultureInfo that holds its name and its date,
 * time, number-group and decimal separators, and rebuilds a CultureInfo from one.
 */
using System.Globalization;

namespace CALREFEN.Toolkit.Extensions
{
    public static class CultureInfoExtensions
    {
        public static SerializableCultureInfo ToSerializableCultureInfo(this CultureInfo cultureInfo) =>
            new SerializableCultureInfo
            {
                Name                   = cultureInfo.Name,
                DateSeparator          = cultureInfo.DateTimeFormat.DateSeparator,
                TimeSeparator          = cultureInfo.DateTimeFormat.TimeSeparator,
                NumberGroupSeparator   = cultureInfo.NumberFormat.NumberGroupSeparator,
                NumberDecimalSeparator = cultureInfo.NumberFormat.NumberDecimalSeparator
            };

        /// <summary>
        /// The rebuilt culture keeps only the named culture's identity. Its DateTimeFormat and
        /// NumberFormat are replaced by new, culture-independent format objects that receive the
        /// stored separators, so all other format settings come from invariant defaults.
        /// </summary>
        public static CultureInfo ToCultureInfo(this SerializableCultureInfo serializable) =>
            new CultureInfo (serializable.Name)
            {
                DateTimeFormat = new DateTimeFormatInfo
                {
                    DateSeparator = serializable.DateSeparator,
                    TimeSeparator = serializable.TimeSeparator
                },
                NumberFormat = new NumberFormatInfo
                {
                    NumberGroupSeparator = serializable.NumberGroupSeparator,
                    NumberDecimalSeparator = serializable.NumberDecimalSeparator
                }
            };
    }
}
