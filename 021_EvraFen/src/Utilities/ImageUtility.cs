using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace EvraFen.Utilities
{
    /// <summary>
    /// Only static members; the class is abstract so it cannot be created.
    /// </summary>
    public abstract class ImageUtility
    {
        /// <summary>
        /// Convert the given bitmap into a PNG base64 string
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static string ConvertBitmapToPngBase64String(Bitmap bitmap)
        {
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                ms.Seek(0, SeekOrigin.Begin);
                using (var binaryReader = new BinaryReader(ms))
                {
                    // Reads the whole stream the bitmap was written to; the (int) cast limits this
                    // to streams under 2 GB.
                    return Convert.ToBase64String(binaryReader.ReadBytes((int)ms.Length));
                }
            }
        }

        /// <summary>
        /// Creates an image image highlighting the difference of two given images.
        /// </summary>
        /// <param name="img1">The first image (before modification).</param>
        /// <param name="img2">The second image (after modification).</param>
        /// <param name="addedColor">The color used to mark inserted/added things.</param>
        /// <param name="removedColor">The color used to mark deleted/removed things.</param>
        /// <param name="addDescription">Determines whether a legend should be added in an overlay for the added and removed color.</param>
        /// <returns>The image with marked differences.</returns>
        public static Image CreateDifferenceImage(Image img1, Image img2, Color addedColor, Color removedColor, bool addDescription)
        {
            // Handle null references
            if (img1 == null && img2 == null)
            {
                // Only both nulls throw; a single null image is replaced by a white one of the
                // other image's size.
                throw new ArgumentNullException(nameof(img1), "One of img1 or img2 must not be null.");
            }

            // Create white comparison color
            var transparentColor = Color.White;
            var transparentArgb = transparentColor.ToArgb();

            // Convert to bitmaps
            var bmImg1 = img1 as Bitmap;
            // 'as' gives null for an Image that is not a Bitmap, so such input is treated like a
            // missing image.
            var bmImg2 = img2 as Bitmap;

            // Use white image with same size as image 2 (if not null) for first image
            if (bmImg1 == null)
            {
                bmImg1 = new Bitmap(bmImg2?.Width ?? 0, bmImg2?.Height ?? 0);
                for (var x = 0; x < bmImg1.Width; x++)
                {
                    for (var y = 0; y < bmImg1.Height; y++)
                    {
                        bmImg1.SetPixel(x, y, transparentColor);
                    }
                }
            }

            // Use white image with same size as image 1 for second image (if not null)
            if (bmImg2 == null)
            {
                bmImg2 = new Bitmap(bmImg1.Width, bmImg1.Height);
                for (var x = 0; x < bmImg2.Width; x++)
                {
                    for (var y = 0; y < bmImg2.Height; y++)
                    {
                        bmImg2.SetPixel(x, y, transparentColor);
                    }
                }
            }

            // Create result image with size of the bigger one
            var maxWidth = Math.Max(bmImg1.Width, bmImg2.Width);
            var maxHeight = Math.Max(bmImg1.Height, bmImg2.Height);
            var result = new Bitmap(maxWidth, maxHeight);
            for (var x = 0; x < maxWidth; x++)
            {
                for (var y = 0; y < maxHeight; y++)
                {
                    // Outside the smaller image a pixel counts as white, so when the sizes differ
                    // the extra area is drawn as added or removed.
                    var pixel1 = bmImg1.Width <= x || bmImg1.Height <= y ? transparentColor : bmImg1.GetPixel(x, y);
                    var pixel2 = bmImg2.Width <= x || bmImg2.Height <= y ? transparentColor : bmImg2.GetPixel(x, y);
                    // Color.Equals also compares name state, so two colours with the same ARGB can
                    // still count as different here; the white test below uses ToArgb for that
                    // reason.
                    if (pixel1.Equals(pixel2))
                    {
                        result.SetPixel(x, y, pixel1);
                    }
                    else if (pixel1.ToArgb() == transparentArgb)
                    {
                        result.SetPixel(x, y, addedColor);
                    }
                    else
                    {
                        result.SetPixel(x, y, removedColor);
                    }
                }
            }

            if (!addDescription)
            {
                return result;
            }

            // Define rectangle for text in marker boxes
            var smallerRect = new RectangleF(110, 70, 200, 70);
            var largerRect = new RectangleF(110, 150, 200, 70);

            // Add description legend
            var graph = Graphics.FromImage(result);
            graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            graph.DrawRectangle(new Pen(addedColor), 50, 60, 50, 50);
            graph.DrawString("Hinzugefügt", new Font("Arial", 18, FontStyle.Regular), new SolidBrush(addedColor), smallerRect);
            graph.DrawRectangle(new Pen(removedColor), 50, 140, 50, 50);
            graph.DrawString("Entfernt", new Font("Arial", 18, FontStyle.Regular), new SolidBrush(removedColor), largerRect);
            graph.Flush();

            return result;
        }
    }
}
