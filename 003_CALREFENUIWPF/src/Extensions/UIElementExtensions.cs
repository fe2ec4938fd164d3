using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CALREFEN.Common.IO;

namespace CALREFEN.UI.WPF.Extensions
{
    using Math = System.Math;

    /// <summary>
    /// Extensions for <see cref="UIElement"/>.
    /// </summary>
    public static class UIElementExtensions
    {
        /// <summary>
        /// Enumerates the direct visual children of <paramref name="head"/>.
        /// </summary>
        /// <param name="head">the root element for the enumeration</param>
        /// <returns>enumeration over all visual UI children of <paramref name="head"/></returns>
        public static IEnumerable<UIElement> EnumerateVisualChildren(this UIElement head)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(head);
            for (int i = 0; i != childCount; i++)
            {
                if (VisualTreeHelper.GetChild(head, i) is UIElement child)
                    yield return child;
            }
        }

        /// <summary>
        /// Enumerates the descendant visual children of <paramref name="head"/> depth-first.
        /// </summary>
        /// <param name="head">the root element of the enumeration</param>
        /// <returns>the whole subtree of visual children of <paramref name="head"/> (depth-first)</returns>
        public static IEnumerable<UIElement> EnumerateVisualDescendantsDepthFirst(this UIElement head)
        {
            foreach (var child in EnumerateVisualChildren(head))
            {
                yield return child;
                foreach (var recursiveChild in EnumerateVisualDescendantsDepthFirst(child))
                    yield return recursiveChild;
            }
        }

        /// <summary>
        /// Enumerates the descendant visual children of <paramref name="head"/> breadth-first.
        /// </summary>
        /// <param name="head">the root element of the enumeration</param>
        /// <returns>the whole subtree of visual children of <paramref name="head"/> (breadth-first)</returns>
        public static IEnumerable<UIElement> EnumerateVisualDescendantsBreadthFirst(this UIElement head)
        {
            // Each level is collected into an array before it is yielded, so the whole level is
            // read before any child's children are visited.
            var currentLevel = EnumerateVisualChildren(head).ToArray();
            while (currentLevel.Any())
            {
                foreach (var child in currentLevel)
                    yield return child;
                currentLevel = currentLevel.SelectMany(EnumerateVisualChildren).ToArray();
            }
        }

        /// <summary>
        /// Renders the <see cref="UIElement"/> off-screen to a new <see cref="RenderTargetBitmap"/>.
        /// </summary>
        public static RenderTargetBitmap RenderToBitmap(this UIElement element)
        {
            // Sizes are rounded up at 96 DPI, so a width of 10.2 becomes 11 pixels. A zero render
            // size, as on an element not yet laid out, gives a zero-size bitmap.
            var pixelWidth = (int)Math.Ceiling(element.RenderSize.Width);
            var pixelHeight = (int)Math.Ceiling(element.RenderSize.Height);
            var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Clear();
            bitmap.Render(element);
            return bitmap;
        }

        /// <summary>
        /// Renders the <see cref="UIElement"/> off-screen to a new <see cref="PngBitmapEncoder"/> and saves it.
        /// </summary>
        public static void SaveSnapshotPng(this UIElement element, string filename)
        {
            var encoder = new PngBitmapEncoder();
            var bitmapFrame = BitmapFrame.Create(element.RenderToBitmap());
            encoder.Frames.Add(bitmapFrame);
            // OpenWrite is called with a filename here; whether an existing longer file is
            // truncated depends on CalrefenFile.
            using var stream = CalrefenFile.OpenWrite(filename);
            encoder.Save(stream);
        }
    }
}
