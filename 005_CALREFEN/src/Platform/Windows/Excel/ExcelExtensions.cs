using OfficeOpenXml;

namespace CALREFEN.Platform.Windows.Excel
{
    internal static class ExcelExtensions
    {
        /// <summary>
        /// Get the current cell's value as 'T', deals with 'no value' in the cell ok (GetValue<T>() has trouble with that)
        /// </summary>
        internal static T GetValueOrDefault<T>(this ExcelRangeBase range)
        {
            // A blank cell yields default(T), e.g. 0 for int, without calling GetValue<T>; a cell
            // holding only spaces is not blank.
            if (string.IsNullOrEmpty(range.GetValue<string>())) return default(T);
            return range.GetValue<T>();
        }
        /// <summary>
        /// Get the current cell's value as 'T', deals with 'no value' in the cell ok (GetValue<T>() has trouble with that)
        /// </summary>
        internal static T GetValueOrDefault<T>(this ExcelRangeBase range, out bool isAvailable)
        {
            // isAvailable lets callers tell a blank cell from one that really holds default(T),
            // such as 0.
            isAvailable = !string.IsNullOrEmpty(range.GetValue<string>());
            if (isAvailable) return range.GetValue<T>();
            return default(T);
        }
        /// <summary>
        /// Advance the cell address to the right
        /// </summary>
        internal static ExcelCellAddress AdvanceRight(this ExcelCellAddress m, int numColumns = 1)
        {
            // A negative count moves left here, or up in AdvanceDown.
            return new ExcelCellAddress(m.Row, m.Column + numColumns);
        }
        /// <summary>
        /// Advance the cell address down
        /// </summary>
        internal static ExcelCellAddress AdvanceDown(this ExcelCellAddress m, int numRows = 1)
        {
            return new ExcelCellAddress(m.Row + numRows, m.Column);
        }
    }
}
