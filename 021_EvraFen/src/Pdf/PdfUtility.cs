using Spire.Pdf;
using System.Drawing;
using System.IO;

namespace EvraFen.Pdf
{
    public static class PdfUtility
    {
        /// <summary>
        /// Creates a PDF from multiple images.
        /// </summary>
        /// <param name="images">Images (one per page).</param>
        /// <param name="output">Resulting stream of the PDF.</param>
        /// <param name="original">Original stream of the TIFF(s).</param>
        public static void ConvertTiffToPdf(Image[] images, Stream output, Stream original)
        {
            SizeF pageSize;
            // The original is opened only to read the size of its first page. Every output page
            // uses that size, whatever the image dimensions.
            using (Image first = Image.FromStream(original))
            {
                // size of first page, at the same scale used to draw the images
                pageSize = new SizeF(first.Width * 0.75f, first.Height * 0.75f);
            }

            // create new document
            using PdfDocument exportDocument = new();
            foreach (Image image in images)
            {
                var exportImage = Spire.Pdf.Graphics.PdfImage.FromImage(image);
                var page = exportDocument.Pages.Add(pageSize, new Spire.Pdf.Graphics.PdfMargins(0));
                // centered images
                float width = exportImage.Width * 0.75f; // added scale
                float height = exportImage.Height * 0.75f; // added scale
                // Images are scaled by 0.75 and centered horizontally only, and are drawn from the
                // top edge. Example: with a client width of 595, an image 400 wide is drawn 300
                // wide at x = 147.5.
                float x = (page.Canvas.ClientSize.Width - width) / 2; // horizontal centering
                // draw image
                page.Canvas.DrawImage(exportImage, x, 0f, width, height);
            }
            exportDocument.SaveToStream(output);
        }

        /// <summary>
        /// Converts a PDF to one image per page.
        /// </summary>
        /// <param name="input">Stream of the PDF.</param>
        public static Image[] ConvertPdfToTiff(Stream input)
        {
            using PdfDocument document = new();
            document.LoadFromStream(input);

            // The document is disposed on return, but the images live on and are the caller's to
            // dispose.
            return ConvertToTiff(document);
        }

        /// <summary>
        /// Converts the PDF document to one image per page.
        /// </summary>
        /// <param name="document">PDF document.</param>
        private static Image[] ConvertToTiff(PdfDocument document)
        {
            // One image per page, in page order. An empty document yields an empty array.
            var tiffArray = new Image[document.Pages.Count];
            for (int i = 0; i < document.Pages.Count; i++)
            {
                var image = document.SaveAsImage(i);
                tiffArray[i] = image;
            }
            return tiffArray;
        }
    }
}
