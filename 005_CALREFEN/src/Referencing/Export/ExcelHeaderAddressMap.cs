/*
 * Indexes the non-empty string cells of a worksheet's first row and first column by their
 * displayed text. Export code can then find a labelled cell and step right or down to the value
 * cell beside it. Looking up an unknown label throws.
 */
using System;
using System.Collections.Generic;
using OfficeOpenXml;

namespace CALREFEN.Referencing.Export
{
    public class ExcelHeaderAddressMap
    {
        public ExcelHeaderAddressMap(ExcelWorksheet worksheet)
        {
            this._worksheetName = worksheet.Name;

            foreach (var cell in worksheet.Cells)
            {
                if ((cell.Start.Row == 1 || cell.Start.Column == 1)
                    && (cell.Value is string)
                    && (!string.IsNullOrEmpty(cell.Text)))
                {
                    // Dictionary.Add throws if the same text appears twice among these header
                    // cells, so every label in row 1 and column 1 must be unique.
                    this._map.Add(cell.Text, cell.Start);
                }
            }
        }

        public ExcelCellAddress GetAddressOf(string header)
        {
            ExcelCellAddress re;

            if (!this._map.TryGetValue(header, out re))
                throw new Exception("Could not find cell with content '" + header + "' in sheet '" + this._worksheetName);

            return re;
        }

        public ExcelCellAddress GetCellRightOf(string header, int numColumns = 1)
        {
            return GetAddressOf(header).AdvanceRight(numColumns);
        }

        public ExcelCellAddress GetCellBelow(string header)
        {
            return GetAddressOf(header).AdvanceDown();
        }

        private readonly string _worksheetName;

        private readonly Dictionary<string, ExcelCellAddress> _map = new Dictionary<string, ExcelCellAddress>();
    }
}
