/*
 * Holds the layout settings CsvSpectralFilePersistence uses to read and write spectra. These cover
 * the number format, which series hold wavelengths and which hold data, how many leading rows to
 * keep, and whether spectra run in columns or rows.
 */
using System.Globalization;

namespace CALREFEN.IO.Csv
{
    public class CsvFormatInfo
    {
        public CsvFormatInfo()
        {
            // A clone, so changing the separators leaves the current culture untouched. '.'
            // decimals with no grouping write 1234.5.
            var numberFormatInfo = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            numberFormatInfo.NumberDecimalSeparator = ".";
            numberFormatInfo.NumberGroupSeparator = "";

            ValueFormatInfo = numberFormatInfo;
        }

        public NumberFormatInfo ValueFormatInfo { get; set; }

        public char CommentChar { get; set; } = '#';

        public int WavelengthArrayIndex { get; set; } = 0;
        public int DataIndex { get; set; } = 1;

        /// <summary>
        /// With both increments at 0 and 1, every data series pairs with wavelength series 0.
        /// </summary>
        public int WavelengthArrayIncrement { get; set; } = 0;
        public int DataIncrement { get; set; } = 1;

        public int RowOffset { get; set; } = 0;

        public CsvSpectraAlignment SpectraAlignment { get; set; } = CsvSpectraAlignment.Column;
    }
}
