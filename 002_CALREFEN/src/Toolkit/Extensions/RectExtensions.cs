/*
 * Adds edge accessors, area, centre, a swapped size and a unit-to-rect matrix to Rect.
 */
using CALREFEN.FrameworkTypes;

namespace CALREFEN.Toolkit.Extensions
{
	public static class RectExtensions
	{
		public static double MinX(this Rect rect) =>
			rect.Left;

		public static double MaxX(this Rect rect) =>
			rect.Right;

		public static double MinY(this Rect rect) =>
			rect.Top;

		public static double MaxY(this Rect rect) =>
			rect.Bottom;

		public static double Area(this Rect rect) =>
			rect.Width * rect.Height;

		/// <summary>
		/// Width and height trade places, so a 40x10 rect gives a 10x40 size.
		/// </summary>
		public static Size SwappedSize(this Rect rect) =>
			new Size(rect.Height, rect.Width);

		/// <summary>
		/// Returns a normalized transform.
		/// </summary>
		public static Matrix NormalizedTransform(this Rect rect) =>
			new Matrix(rect.Width, 0, 0, rect.Height, rect.MinX(), rect.MinY());

		/// <summary>
		/// This is the midpoint of the edges, so Left 2 and Right 6 give X 4.
		/// </summary>
		public static Point Center(this Rect rect) =>
			new Point((rect.Left + rect.Right) * 0.5, (rect.Top + rect.Bottom) * 0.5);
	}
}
