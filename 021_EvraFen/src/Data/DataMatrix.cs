/*
 * Turns a list of rows of cell values into a Table, either with every row as a body row or with
 * the first row promoted to the header.
 */
using System.Collections.Generic;

namespace EvraFen.Data
{
    public class DataMatrix : List<DataMatrixRow>
    {
        public Table GetTable()
        {
            var table = new Table();
            table.Header = null;

            foreach (var row in this)
            {
                table.Add(row.GetTableRow());
            }

            return table;
        }

        /// <summary>
        /// Uses the first row as the header and every later row as a body row, so an empty matrix
        /// yields an empty table with a null header.
        /// </summary>
        public Table GetTableWithHeader()
        {
            var table = new Table();

            if (Count == 0)
            {
                table.Header = null;
                return table;
            }
            else
            {
                table.Header = this[0].GetTableRow();
            }

            for (int i = 1; i < Count; i++)
            {
                table.Add(this[i].GetTableRow());
            }
            return table;
        }
    }
}
