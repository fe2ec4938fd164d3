using Spire.Pdf;
using Spire.Pdf.Graphics;
using Spire.Pdf.Tables;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvraFen.Pdf
{
    /// <summary>
    /// Builds a report from top to bottom. A vertical cursor on the current page advances with each
    /// header and table, and a new page resets it to zero.
    /// </summary>
    public class VeltevikPdfDocument : IDisposable
    {
        private const uint BodyLineHeigth = 10;

        /// <summary>
        /// A header level must appear in both this map and HeaderFonts, because AddHeader rejects
        /// any level missing from either.
        /// </summary>
        private readonly static IDictionary<uint, uint> HeaderLineHeights = new Dictionary<uint, uint>()
        {
            { 1, 20 },
            { 2, 17 },
        };

        /// <summary>
        /// Fonts are loaded once, when the type is first used, from the system fonts folder. All
        /// instances share them, and Dispose does not release them.
        /// </summary>
        private readonly static string Arial = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "Arial.ttf");
        private readonly static string ArialBold = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "Arialbd.ttf");
        private readonly static IDictionary<uint, PdfTrueTypeFont> HeaderFonts = new Dictionary<uint, PdfTrueTypeFont>()
        {
            { 1, new PdfTrueTypeFont(ArialBold, 16) },
            { 2, new PdfTrueTypeFont(ArialBold, 14) },
        };
        private readonly static PdfTrueTypeFont ThFont = new(ArialBold, 10);
        private readonly static PdfTrueTypeFont BodyFont = new(Arial, 10);

        private readonly PdfDocument _document;

        private PdfPageBase _currentPage;
        private float _currentPositionY;

        public VeltevikPdfDocument()
        {
            _document = new PdfDocument();
            // Starting with one page means _currentPage is set before any header or table is
            // added.
            AddPageBreak();
        }

        /// <summary>
        /// Calculates the position that an new line with the given height will start from
        /// and inceases the current position for a new line.
        /// A new page will be added if there is not sufficient space.
        /// </summary>
        /// <param name="lineHeight">The height of the new line.</param>
        private float GetPositionY(uint lineHeight)
        {
            // assume all pages are the same size
            var pageHeight = _currentPage.Canvas.ClientSize.Height;
            // Example: page height 800, cursor at 795, line height 10. A new page is added, 0 is
            // returned and the cursor becomes 10. A line taller than the page is still placed at
            // 0.
            var positionY = _currentPositionY;

            // need to add page break?
            if (_currentPositionY + lineHeight > pageHeight)
            {
                AddPageBreak();
                positionY = _currentPositionY;
            }

            _currentPositionY = positionY + lineHeight;

            return positionY;
        }

        /// <summary>
        /// Adds a new page to the document and flips the position to the top.
        /// </summary>
        public void AddPageBreak()
        {
            _currentPage = _document.Pages.Add();
            _currentPositionY = 0;
        }

        /// <summary>
        /// Adds a new header.
        /// </summary>
        /// <param name="level">The header level.</param>
        /// <param name="value">The text content of the header.</param>
        public void AddHeader(uint level, string value)
        {
            // Only levels 1 and 2 are defined.
            if (!HeaderFonts.ContainsKey(level) || !HeaderLineHeights.ContainsKey(level))
            {
                throw new Exception($"Header level {level} is not defined.");
            }

            var height = HeaderLineHeights[level];

            _currentPage.Canvas.DrawString(value, HeaderFonts[level], PdfBrushes.Black, 0, GetPositionY(height));
        }

        /// <summary>
        /// Adds a new table to the document.
        /// </summary>
        /// <param name="table">Content of the table.</param>
        public void AddTable(VeltevikPdfTable table)
        {
            if (!table.IsConsistent)
            {
                throw new Exception($"The table is inconsistent.");
            }

            var data = new List<string[]>();
            // A null or empty header adds no row. Because HeaderRowCount is 1, the first content
            // row is then styled as the header.
            if (table.Header != null && table.Header.Count > 0)
            {
                data.Add(table.Header.Select(x => x.Content).ToArray());
            }

            // Transform contents
            data.AddRange(table.Select(x => x.Select(y => y.Content).ToArray()));

            var borderPen = new PdfPen(PdfBrushes.Black);

            var th = new PdfCellStyle(ThFont, PdfBrushes.Black, borderPen);
            var td = new PdfCellStyle(BodyFont, PdfBrushes.Black, borderPen);

            var pdfTable = new PdfTable()
            {
                Style =
                {
                    CellPadding = 2,
                    HeaderSource = PdfHeaderSource.Rows,
                    HeaderRowCount = 1,
                    ShowHeader = true,
                    RepeatHeader = false,
                    HeaderStyle = th,
                    DefaultStyle = td,
                    AlternateStyle = td,
                },
                DataSource = data.ToArray(),
            };
            // Tables skip GetPositionY and let the table layout break pages. The cursor moves to
            // the page where the drawn table ends, just below it.
            var result = pdfTable.Draw(_currentPage, 0, _currentPositionY);
            _currentPage = result.Page;
            _currentPositionY = result.Bounds.Bottom;
        }

        /// <summary>
        /// Saves the PDF document to the given stream.
        /// </summary>
        /// <param name="stream">Result stream.</param>
        public void SaveToStream(Stream stream)
        {
            _document.SaveToStream(stream);
        }

        #region IDisposable implementation

        public void Dispose()
        {
            _document.Dispose();
        }

        #endregion IDisposable implementation
    }
}
