/*
 * Extension methods that copy CALREFEN framework geometry values into the matching WPF types one
 * field at a time, so framework values can be handed to WPF layout and drawing code;
 * WindowsTypeConversions converts the other way.
 */
using System.Windows;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.TypeConversion;

public static class FrameworkTypeConversions
{
	public static System.Windows.Point CreateWinPoint(this CALREFEN.FrameworkTypes.Point p)
	{
		return new System.Windows.Point(p.X, p.Y);
	}

	public static Rect CreateWinRect(this CALREFEN.FrameworkTypes.Rect r)
	{
		return new Rect(r.X, r.Y, r.Width, r.Height);
	}

	public static Size CreateWinSize(this CALREFEN.FrameworkTypes.Size s)
	{
		return new Size(s.Width, s.Height);
	}

	public static Int32Rect CreateWinInt32Rect(this CALREFEN.FrameworkTypes.Int32Rect r)
	{
		return new Int32Rect(r.X, r.Y, r.Width, r.Height);
	}

	public static Vector CreateWinVector(this CALREFEN.FrameworkTypes.Vector v)
	{
		return new Vector(v.X, v.Y);
	}

	public static System.Windows.Media.Matrix CreateWinMatrix(this CALREFEN.FrameworkTypes.Matrix m)
	{
		// Argument order is M11, M12, M21, M22, OffsetX, OffsetY.
		return new System.Windows.Media.Matrix(m.M11, m.M12, m.M21, m.M22, m.OffsetX, m.OffsetY);
	}
}
