using System.Collections.Generic;
using System.Linq;

namespace EvraFen.Pdf
{
    /// <summary>
    /// An empty table counts as consistent whatever Header or ColumnWiths hold. Otherwise every
    /// row, a non-empty Header and a non-empty ColumnWiths must all match the first row's cell
    /// count. For example, rows of 3 cells with a 2-cell header fail.
    /// </summary>
    public class VeltevikPdfTable : List<VeltevikPdfTableRow>
    {
        /// <summary>
        /// Test if the table is consistent. All rows need to have the same amount of cells.
        /// If there is a header declared it needs to have the same amount of cells than the rows, too.
        /// If there are column widths declared the count of the column widths need to bo the same of the rows.
        /// </summary>
        public bool IsConsistent => Count == 0 || (
            // check the cell counts of the rows
            this.All(x => x.Count == this.First().Count)
            // check the cell count of the header
            && (Header == null || !Header.Any() || Header.Count == this.First().Count)
            // check the count of the predefined column widths
            && (ColumnWiths == null || !ColumnWiths.Any() || ColumnWiths.Count == this.First().Count));

        /// <summary>
        /// Optional table header. Each cell of this row needs to have a column for the currently defined column widths.
        /// </summary>
        public VeltevikPdfTableRow Header { get; set; } = new VeltevikPdfTableRow();

        /// <summary>
        /// Optional column widhts for table data.
        /// </summary>
        public ICollection<float> ColumnWiths { get; set; } = new List<float>();
    }

    public class VeltevikPdfTableCell
    {
        public string Content { get; set; }

        public VeltevikPdfTableCell(string content)
        {
            Content = content;
        }
    }

    /// <summary>
    /// The string overload wraps the text in a new cell, so rows can be filled with plain strings.
    /// </summary>
    public class VeltevikPdfTableRow : List<VeltevikPdfTableCell>
    {
        /// <summary>
        /// Add a new cell containing the given text content.
        /// </summary>
        /// <param name="content">Content of the cell.</param>
        public void Add(string content) => Add(new VeltevikPdfTableCell(content));
    }
}
