/*
 * Maps header text to cell positions in a worksheet and offers offset helpers that return new
 * addresses to the right of or below a given one, leaving the original untouched. Exporters use
 * them to place values next to labels in a template rather than at fixed cells.
 */
using OfficeOpenXml;

namespace CALREFEN.Toolkit.Process.Referencing.Export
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


    public class ExcelHeaderAddressMap
    {
        private readonly string _worksheetName;

        private readonly System.Collections.Generic.Dictionary<string, ExcelCellAddress> _map = new System.Collections.Generic.Dictionary<string, ExcelCellAddress>();

        /// <summary>
        /// Only string cells with text in row 1 or column 1 are indexed; two such cells with the
        /// same text make Dictionary.Add throw.
        /// </summary>
        public ExcelHeaderAddressMap(ExcelWorksheet worksheet)
        {
            _worksheetName = worksheet.Name;

            foreach (var cell in worksheet.Cells)
            {
                if (cell.Start.Row == 1 || cell.Start.Column == 1)
                {
                    if (cell.Value is string && !string.IsNullOrEmpty(cell.Text))
                    {
                        _map.Add(cell.Text, cell.Start);
                    }
                }
            }
        }

        public ExcelCellAddress GetAddressOf(string header)
        {
            ExcelCellAddress address;

            if (!_map.TryGetValue(header, out address))
            {
                throw new System.Exception("Could not find cell with content '"+ header+"' in sheet '" + _worksheetName);
            }

            return address;
        }

        /// <summary>
        /// For a label at A5, numColumns 3 gives D5.
        /// </summary>
        public ExcelCellAddress GetCellRightOf(string header, int numColumns = 1)
        {
            return GetAddressOf(header).AdvanceRight(numColumns);
        }

        public ExcelCellAddress GetCellBelow(string header)
        {
            return GetAddressOf(header).AdvanceDown();
        }
    }
}
