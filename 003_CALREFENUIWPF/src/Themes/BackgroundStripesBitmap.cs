/*
 * A 4x4 bitmap source that draws a repeating diagonal stripe pattern from two colour dependency
 * properties. The pixels live in the ImageSource WriteableBitmap. A change to either colour
 * rewrites all 16 of its pixels. Every BitmapSource member overridden here forwards to that
 * bitmap, so anything reading this source sees the latest pattern. Nothing is written to the
 * bitmap until one colour changes from its default.
 */
using CALREFEN.Common.Reflection;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CALREFEN.UI.WPF.Themes
{
    public class BackgroundStripesBitmap : BitmapSource
    {
        /// <summary>
        /// Both properties default to Transparent and share one change callback, so changing either
        /// colour redraws the tile using the current values of both.
        /// </summary>
        public static DependencyProperty BackgroundColorProperty = DependencyProperty.Register(nameof(BackgroundColor), typeof(Color), typeof(BackgroundStripesBitmap), new PropertyMetadata(Colors.Transparent, OnBackgroundOrStripesColorPropertyChanged));
        public static DependencyProperty StripesColorProperty = DependencyProperty.Register(nameof(StripesColor), typeof(Color), typeof(BackgroundStripesBitmap), new PropertyMetadata(Colors.Transparent, OnBackgroundOrStripesColorPropertyChanged));

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }
        public Color StripesColor
        {
            get => (Color)GetValue(StripesColorProperty);
            set => SetValue(StripesColorProperty, value);
        }
        public WriteableBitmap ImageSource { get; private set; }

        public BackgroundStripesBitmap()
        {
            // Bgra32 stores each pixel as four bytes in B, G, R, A order, so one 4-pixel row is 16
            // bytes; at 96 DPI the 4-pixel size is also 4 device-independent units.
            ImageSource = new WriteableBitmap(4, 4, 96, 96, PixelFormats.Bgra32, null);
        }
        private static void OnBackgroundOrStripesColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BackgroundStripesBitmap bitmap = (BackgroundStripesBitmap)d;
            var bg = bitmap.BackgroundColor;
            var s = bitmap.StripesColor;
            var rect = new Int32Rect(0, 0, 4, 4);
            // Row r puts the stripes colour in column 3 - r (row 0 column 3, row 1 column 2, row 2
            // column 1, row 3 column 0), giving one top-right to bottom-left diagonal that lines
            // up with the next copy when the tile repeats.
            var buffer = new byte[]
            {
                bg.B, bg.G, bg.R, bg.A, bg.B, bg.G, bg.R, bg.A, bg.B, bg.G, bg.R, bg.A, s.B, s.G, s.R, s.A,
                bg.B, bg.G, bg.R, bg.A, bg.B, bg.G, bg.R, bg.A, s.B, s.G, s.R, s.A, bg.B, bg.G, bg.R, bg.A,
                bg.B, bg.G, bg.R, bg.A, s.B, s.G, s.R, s.A, bg.B, bg.G, bg.R, bg.A, bg.B, bg.G, bg.R, bg.A,
                s.B, s.G, s.R, s.A, bg.B, bg.G, bg.R, bg.A, bg.B, bg.G, bg.R, bg.A, bg.B, bg.G, bg.R, bg.A
            };
            WriteableBitmap image = bitmap.ImageSource;
            // The whole 4x4 area is marked dirty and written with stride 16 (4 pixels times 4
            // bytes) from offset 0, and the change is presented when the bitmap is unlocked.
            image.Lock();
            image.AddDirtyRect(rect);
            image.WritePixels(rect, buffer, 16, 0);
            image.Unlock();
        }

        /// <summary>
        /// The CopyPixels overloads forward to ImageSource, so consumers copy the pixels last
        /// written by the colour callback.
        /// </summary>
        public override void CopyPixels(Array pixels, int stride, int offset)
        {
            ImageSource.CopyPixels(pixels, stride, offset);
        }

        public override void CopyPixels(Int32Rect sourceRect, Array pixels, int stride, int offset)
        {
            ImageSource.CopyPixels(sourceRect, pixels, stride, offset);
        }

        public override void CopyPixels(Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride)
        {
            ImageSource.CopyPixels(sourceRect, buffer, bufferSize, stride);
        }

        public override double DpiX => ImageSource.DpiX;

        public override double DpiY => ImageSource.DpiY;

        public override PixelFormat Format => ImageSource.Format;

        public override double Height => ImageSource.Height;

        public override double Width => ImageSource.Width;

        public override bool IsDownloading => ImageSource.IsDownloading;

        public override ImageMetadata Metadata => ImageSource.Metadata;

        public override BitmapPalette Palette => ImageSource.Palette;

        public override int PixelHeight=> ImageSource.PixelHeight;

        public override int PixelWidth => ImageSource.PixelWidth;

        protected override Freezable CreateInstanceCore()
        {
            // Creates a new instance of this class; the colour properties are copied by the
            // base clone step, which redraws the new instance's own bitmap.
            return new BackgroundStripesBitmap();
        }
    }
}
