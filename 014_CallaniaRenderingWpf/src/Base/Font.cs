/*
 * Holds a font family name and size, and builds a matching System.Drawing font with the size
 * narrowed to float.
 */
using GdiFont = System.Drawing.Font;

namespace Callania.Rendering.Wpf.Base;

using System.Drawing;
using WpfFont = System.Windows.Media.FontFamily;

public class Font
{
    public string Family { get; }
    public double Size { get; }

    public Font(string family, double size)
    {
        Family = family;
        Size = size;
    }

    public GdiFont ToGdi() => new(Family, (float)Size);
}
