/*
 * Builds a new cell address offset from a given one, leaving the original unchanged; the header
 * map and the worksheet writers use it to step across cells.
 */
using OfficeOpenXml;
using CALREFEN.Common.Utility;

namespace CALREFEN.Referencing.Export
{
    public static class ExcelCellAddressExtensions
    {
        internal static ExcelCellAddress AdvanceRight(this ExcelCellAddress m, int numColumns = 1)
        {
            return new ExcelCellAddress(m.Row, m.Column + numColumns);
        }

        internal static ExcelCellAddress AdvanceDown(this ExcelCellAddress m, int numRows = 1)
        {
            return new ExcelCellAddress(m.Row + numRows, m.Column);
        }
    }
}
