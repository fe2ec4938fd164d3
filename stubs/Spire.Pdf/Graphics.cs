// Stand-in for Spire.PDF's graphics types (the real package is not served): only the members that
// EvraFen calls. Drawing is not rendered (see PdfDocument.cs).
using System.Drawing;

namespace Spire.Pdf.Graphics
{
    public class PdfCanvas
    {
        public PdfCanvas(SizeF clientSize)
        {
            ClientSize = clientSize;
        }

        public SizeF ClientSize { get; }

        /// <summary>
        /// Spire.PDF draws the image scaled into the rectangle at (x, y) with the given width and
        /// height; this stub drops it.
        /// </summary>
        public void DrawImage(PdfImage image, float x, float y, float width, float height)
        {
        }

        public void DrawString(string text, PdfFontBase font, PdfBrush brush, float x, float y)
        {
        }
    }

    public class PdfImage
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// Only the width and height are kept, while Spire.PDF's PdfImage also keeps the pixels it
        /// draws.
        /// </summary>
        public static PdfImage FromImage(Image image) => new PdfImage { Width = image.Width, Height = image.Height };
    }

    public class PdfMargins
    {
        public PdfMargins(float margin)
        {
            Left = Top = Right = Bottom = margin;
        }

        public float Left { get; }

        public float Top { get; }

        public float Right { get; }

        public float Bottom { get; }
    }

    public abstract class PdfFontBase
    {
        protected PdfFontBase(float size)
        {
            Size = size;
        }

        public float Size { get; }
    }

    public class PdfTrueTypeFont : PdfFontBase
    {
        /// <summary>Keeps the font file's path; the file is not read.</summary>
        public PdfTrueTypeFont(string fileName, float size)
            : base(size)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    public class PdfBrush
    {
        public PdfBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black { get; } = new PdfBrush(Color.Black);
    }

    public class PdfPen
    {
        public PdfPen(PdfBrush brush)
        {
            Brush = brush;
        }

        public PdfBrush Brush { get; }
    }

    public class PdfLayoutResult
    {
        public PdfLayoutResult(PdfPageBase page, RectangleF bounds)
        {
            Page = page;
            Bounds = bounds;
        }

        /// <summary>The page on which the layout ended.</summary>
        public PdfPageBase Page { get; }

        public RectangleF Bounds { get; }
    }
}
