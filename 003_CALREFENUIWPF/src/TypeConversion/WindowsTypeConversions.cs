/*
 * Extension methods that copy WPF geometry values into the matching CALREFEN framework types field
 * by field, the reverse of FrameworkTypeConversions, so values from WPF layout and input can enter
 * framework code.
 */
using System.Windows;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.TypeConversion;

public static class WindowsTypeConversions
{
	public static CALREFEN.FrameworkTypes.Point CreateCalrefenPoint(this System.Windows.Point p)
	{
		return new CALREFEN.FrameworkTypes.Point(p.X, p.Y);
	}

	public static CALREFEN.FrameworkTypes.Rect CreateCalrefenRect(this System.Windows.Rect r)
	{
		// Rect.Empty has infinite X, Y, Width and Height, and those values are passed unchanged to
		// the framework Rect constructor.
		return new CALREFEN.FrameworkTypes.Rect(r.X, r.Y, r.Width, r.Height);
	}

	public static CALREFEN.FrameworkTypes.Size CreateCalrefenSize(this System.Windows.Size s)
	{
		return new CALREFEN.FrameworkTypes.Size(s.Width, s.Height);
	}

	public static CALREFEN.FrameworkTypes.Int32Rect CreateCalrefenInt32Rect(this System.Windows.Int32Rect r)
	{
		return new CALREFEN.FrameworkTypes.Int32Rect(r.X, r.Y, r.Width, r.Height);
	}

	public static CALREFEN.FrameworkTypes.Vector CreateCalrefenVector(this System.Windows.Vector v)
	{
		return new CALREFEN.FrameworkTypes.Vector(v.X, v.Y);
	}

	public static CALREFEN.FrameworkTypes.Matrix CreateCalrefenMatrix(this System.Windows.Media.Matrix m)
	{
		return new CALREFEN.FrameworkTypes.Matrix(m.M11, m.M12, m.M21, m.M22, m.OffsetX, m.OffsetY);
	}
}
