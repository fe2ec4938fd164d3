/*
 * Builds a TableRow by converting each cell in order, one TableCell per cell.
 */
using System.Collections.Generic;

namespace EvraFen.Data
{
    public class DataMatrixRow : List<DataMatrixCell>
    {
        public TableRow GetTableRow()
        {
            var row = new TableRow();
            foreach (var cell in this)
            {
                row.Add(cell.GetTableCell());
            }
            return row;
        }
    }
}
