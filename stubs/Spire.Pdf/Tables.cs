// Stand-in for Spire.PDF's table types (the real package is not served): only the members that
// EvraFen calls. A table is laid out row by row (one text line plus padding each); it is not rendered.
using System.Collections;
using System.Drawing;
using Spire.Pdf.Graphics;

namespace Spire.Pdf.Tables
{
    public enum PdfHeaderSource
    {
        ColumnCaptions,
        Rows
    }

    public class PdfCellStyle
    {
        public PdfCellStyle(PdfFontBase font, PdfBrush textBrush, PdfPen borderPen)
        {
            Font = font;
            TextBrush = textBrush;
            BorderPen = borderPen;
        }

        public PdfFontBase Font { get; }

        public PdfBrush TextBrush { get; }

        public PdfPen BorderPen { get; }
    }

    public class PdfTableStyle
    {
        public float CellPadding { get; set; }
        public PdfHeaderSource HeaderSource { get; set; }
        public int HeaderRowCount { get; set; }
        public bool ShowHeader { get; set; }
        public bool RepeatHeader { get; set; }
        public PdfCellStyle HeaderStyle { get; set; }
        public PdfCellStyle DefaultStyle { get; set; }
        public PdfCellStyle AlternateStyle { get; set; }
    }

    public class PdfTable
    {
        public PdfTableStyle Style { get; } = new PdfTableStyle();

        /// <summary>The rows, e.g. an array of string arrays.</summary>
        public object DataSource { get; set; }

        /// <summary>Lays the rows out from (x, y) across the page's client width, on that page alone.</summary>
        public PdfLayoutResult Draw(PdfPageBase page, float x, float y)
        {
            float height = 0;
            int row = 0;
            foreach (object unused in (IEnumerable)DataSource ?? new object[0])
            {
                PdfCellStyle style = row < Style.HeaderRowCount && Style.ShowHeader ? Style.HeaderStyle
                    : (row % 2 == 0 ? Style.DefaultStyle : Style.AlternateStyle);
                height += (style?.Font.Size ?? 0) + 2 * Style.CellPadding;
                row++;
            }

            return new PdfLayoutResult(page, new RectangleF(x, y, page.Canvas.ClientSize.Width - x, height));
        }
    }
}
