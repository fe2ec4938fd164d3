// Stand-in for Spire.PDF's document and page types (the real package is not served): only the members
// that EvraFen calls. PDFsharp reads the page sizes of a loaded PDF and writes the pages as a real PDF
// file; what is drawn on a canvas is only laid out, not rendered (a renderer is not rebuilt here).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Spire.Pdf.Graphics;

namespace Spire.Pdf
{
    public class PdfDocument : IDisposable
    {
        public PdfDocument()
        {
            Pages = new PdfPageCollection();
        }

        public PdfPageCollection Pages { get; }

        /// <summary>Takes the pages (their sizes) of the PDF in the stream.</summary>
        public void LoadFromStream(Stream stream)
        {
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(stream, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
            {
                foreach (PdfSharp.Pdf.PdfPage page in document.Pages)
                {
                    Pages.Add(new SizeF((float)page.Width.Point, (float)page.Height.Point), new PdfMargins(0));
                }
            }
        }

        /// <summary>Writes the pages, in their sizes, as a PDF file.</summary>
        public void SaveToStream(Stream stream)
        {
            using (var document = new PdfSharp.Pdf.PdfDocument())
            {
                foreach (PdfPageBase page in Pages)
                {
                    PdfSharp.Pdf.PdfPage pdfPage = document.AddPage();
                    pdfPage.Width = PdfSharp.Drawing.XUnit.FromPoint(page.ActualSize.Width);
                    pdfPage.Height = PdfSharp.Drawing.XUnit.FromPoint(page.ActualSize.Height);
                }

                document.Save(stream, false);
            }
        }

        /// <summary>A blank image in the size of the page (pages are not rendered by the stand-in).</summary>
        public Image SaveAsImage(int pageIndex)
        {
            SizeF size = Pages[pageIndex].ActualSize;
            return new Bitmap((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
        }

        public void Dispose()
        {
        }
    }

    public class PdfPageCollection : List<PdfPageBase>
    {
        /// <summary>Size of a new page without a given size: A4 in points.</summary>
        private static readonly SizeF DefaultPageSize = new SizeF(595, 842);

        public PdfPageBase Add() => Add(DefaultPageSize, new PdfMargins(0));

        public PdfPageBase Add(SizeF size, PdfMargins margins)
        {
            var page = new PdfPageBase(size, margins);
            Add(page);
            return page;
        }
    }

    public class PdfPageBase
    {
        public PdfPageBase(SizeF size, PdfMargins margins)
        {
            ActualSize = size;
            Canvas = new PdfCanvas(new SizeF(size.Width - margins.Left - margins.Right, size.Height - margins.Top - margins.Bottom));
        }

        public SizeF ActualSize { get; }

        public PdfCanvas Canvas { get; }
    }
}
