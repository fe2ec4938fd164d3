namespace Callania.Rendering.Wpf.Base;

using System.Linq;
using System.Windows.Media;
using GdiPen = System.Drawing.Pen;
using DrawingDashStyle = System.Drawing.Drawing2D.DashStyle;

/// <summary>
/// Specifies the style used for dashed lines that are drawn with a Pen.
/// </summary>
public class DashStyle
{
    /// <summary>
    /// Initializes a new instance of the DashStyle class with the specified array of dashes.
    /// </summary>
    /// <param name="dashes">An array of System.Double values that specify the lengths of the dashes and spaces.</param>
    public DashStyle(params double[] dashes)
    {
        Dashes = dashes;
    }

    /// <summary>
    /// Initializes a new instance of the DashStyle class with the specified array of dashes and deviation from the specified line.
    /// </summary>
    /// <param name="dashes">An array of System.Double values that specify the lengths of the dashes and spaces.</param>
    /// <param name="offset">The System.Double value that specifies the deviation from the line at which the dashing begins.</param>
    public DashStyle(double[] dashes, double offset = 0.0)
    {
        Dashes = dashes;
        Offset = offset;
    }

    /// <summary>
    /// Creates a copy of the styling from a WpfDashStyle
    /// </summary>
    public DashStyle(System.Windows.Media.DashStyle wpfDashStyle)
    {
        Dashes = wpfDashStyle.Dashes.ToArray();
        Offset = wpfDashStyle.Offset;
    }
    /// <summary>
    /// Creates a copy of the styling from a GdiPen
    /// </summary>
    public static DashStyle FromGdi(GdiPen gdiPen)
    {
        // Each predefined GDI+ dash style maps to a shared instance in DashStyles. A custom style
        // copies its pattern and offset, and any other style throws.
        switch (gdiPen.DashStyle)
        {
            case DrawingDashStyle.Solid: return DashStyles.Solid;
            case DrawingDashStyle.Dash: return DashStyles.Dash;
            case DrawingDashStyle.Dot: return DashStyles.Dot;
            case DrawingDashStyle.DashDot: return DashStyles.DashDot;
            case DrawingDashStyle.DashDotDot: return DashStyles.DashDotDot;
            case DrawingDashStyle.Custom:
            {
                var dashes = gdiPen.DashPattern.Select(x => (double)x).ToArray();
                return new DashStyle(dashes, gdiPen.DashOffset);
            }
            default:
                throw new System.NotSupportedException($"DashStyle '{gdiPen.DashStyle}' not supported.");
        }
    }
    /// <summary>
    /// Converts this style to the equivalent gdiPen style
    /// </summary>
    public void ToGdi(GdiPen gdiPen)
    {
        // The checks compare references, so only the shared DashStyles instances map to the
        // predefined GDI+ styles. A new DashStyle with no dashes draws solid, and one with the
        // same non-empty dash values takes the Custom branch.
        if (this == DashStyles.Solid)
        {
            gdiPen.DashStyle = DrawingDashStyle.Solid;
        }
        else if (this == DashStyles.Dash)
        {
            gdiPen.DashStyle = DrawingDashStyle.Dash;
        }
        else if (this == DashStyles.DashDot)
        {
            gdiPen.DashStyle = DrawingDashStyle.DashDot;
        }
        else if (this == DashStyles.DashDotDot)
        {
            gdiPen.DashStyle = DrawingDashStyle.DashDotDot;
        }
        else if (this == DashStyles.Dot)
        {
            gdiPen.DashStyle = DrawingDashStyle.Dot;
        }
        else if (Dashes == null || Dashes.Length == 0)
        {
            gdiPen.DashStyle = DrawingDashStyle.Solid;
        }
        else
        {
            gdiPen.DashStyle = DrawingDashStyle.Custom;
            gdiPen.DashOffset = (float)Offset;
            // Dashes holds at least one value here.
            gdiPen.DashPattern = Dashes?.Select(x => (float)x).ToArray() ?? new float[0];
        }
    }
    /// <summary>
    /// Converts this to an equivalent WPF style
    /// </summary>
    public System.Windows.Media.DashStyle ToWpf()
    {
        // The checks are the same reference comparisons as in ToGdi, so each shared instance maps
        // to the matching WPF predefined style.
        if (this == DashStyles.Solid)
        {
            return System.Windows.Media.DashStyles.Solid;
        }

        if (this == DashStyles.Dash)
        {
            return System.Windows.Media.DashStyles.Dash;
        }

        if (this == DashStyles.DashDot)
        {
            return System.Windows.Media.DashStyles.DashDot;
        }

        if (this == DashStyles.DashDotDot)
        {
            return System.Windows.Media.DashStyles.DashDotDot;
        }

        if (this == DashStyles.Dot)
        {
            return System.Windows.Media.DashStyles.Dot;
        }
        
        // If Dashes is null, an empty sequence is passed to WPF instead.
        return new System.Windows.Media.DashStyle(Dashes ?? System.Linq.Enumerable.Empty<double>(), Offset);

    }

    public double[]? Dashes { get; } = null;
    public double Offset { get; } = 0.0;
}
/// <summary>
/// Contains a set of common shape DashStyle definitions
/// </summary>
public static class DashStyles
{
    /// <summary>
    /// <para>Specifies a solid line.</para>
    /// <para>[Dashes] = Zero elements</para>
    /// <para>[Offset] = 0.0</para>
    /// </summary>
    public static readonly DashStyle Solid = new DashStyle();
    /// <summary>
    /// <para>Specifies a line consisting of dashes.</para>
    /// <para>[Dashes] = { 2, 2 }</para>
    /// <para>[Offset] = 0.0</para>
    /// </summary>
    public static readonly DashStyle Dash = new DashStyle(2, 2);
    /// <summary>
    /// <para>Specifies a line consisting of a repeating pattern of dash-dot.</para>
    /// <para>[Dashes] = { 2, 2, 0, 2 }</para>
    /// <para>[Offset] = 0.0</para>
    /// </summary>
    public static readonly DashStyle DashDot = new DashStyle(2, 2, 0, 2);
    /// <summary>
    /// <para>Specifies a line consisting of a repeating pattern of dash-dot-dot.</para>
    /// <para>[Dashes] = { 2, 2, 0, 2, 0, 2 }</para>
    /// <para>[Offset] = 0.0</para>
    /// </summary>
    public static readonly DashStyle DashDotDot = new DashStyle(2, 2, 0, 2, 0, 2);
    /// <summary>
    /// <para>Specifies a line consisting of dots.</para>
    /// <para>[Dashes] = { 0, 2 }</para>
    /// <para>[Offset] = 0.0</para>
    /// </summary>
    public static readonly DashStyle Dot = new DashStyle(0, 2);
}
