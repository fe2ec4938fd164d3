/*
 * Pins each child at a fraction of the panel height given by the attached Position property.
 * Measuring gives every child its size. Arranging places the children from both ends inward in
 * Position order and narrows a free band between a top bound and a bottom bound. It collapses any
 * child that would cross a bound, and any child with zero desired width.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Controls;

public class ValueBoxLimitsPanel : Panel
{
	#region Constructor
	public ValueBoxLimitsPanel()
	{
	}
	#endregion

	#region Properties
	/// <summary>
	/// Position is a fraction of the arranged height, so 0 is the top edge and 1 the bottom.
	/// AffectsParentMeasure makes a change re-measure and re-arrange this panel.
	/// </summary>
	public static readonly DependencyProperty PositionProperty = DependencyProperty.RegisterAttached(
		"Position", typeof(double), typeof(ValueBoxLimitsPanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

	public static double GetPosition(FrameworkElement obj)
	{
		return (double)obj.GetValue(PositionProperty);
	}

	public static void SetPosition(FrameworkElement obj, double value)
	{
		obj.SetValue(PositionProperty, value);
	}
	#endregion

	#region Layout
	protected override Size MeasureOverride(Size availableSize)
	{
		var width = 0.0;
		var height = 0.0;
		// The cast in the loop requires every child to be a FrameworkElement; each child is
		// measured against the full available size.
		foreach (FrameworkElement child in InternalChildren)
		{
			child.Measure(availableSize);
			width = System.Math.Max(width, child.DesiredSize.Width);
			height += child.DesiredSize.Height;
		}

		// Positions are fractions of the height, so the panel asks for all of it (with no bound,
		// the children's total height); width is the widest child.
		return new Size(width, double.IsInfinity(availableSize.Height) ? height : System.Math.Max(0, availableSize.Height));
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		// Children with zero desired width are left out of placement. Ties on Position are broken
		// in alignment enum order: Top, Center, Bottom, Stretch.
		FrameworkElement[] sortedElements = InternalChildren
											.OfType<FrameworkElement>()
											.Where(x => x.DesiredSize.Width > 0)
											.OrderBy(GetPosition)
											.ThenBy(x => x.VerticalAlignment)
											.ToArray();

		foreach (FrameworkElement child
				 in InternalChildren
					.OfType<FrameworkElement>()
					.Where(x => x.DesiredSize.Width <= 0))
		{
			child.Arrange(new Rect(0, 0, 0, 0));
		}

		var top = 0.0;
		var bottom = finalSize.Height;

		// Alternates between the lowest remaining Position (i) and the highest (j). For example,
		// with height 100 and three children 20 high, A at 0 Top, C at 0.5 Center and B at 1
		// Bottom: A takes 0 to 20 and top becomes 20, B takes 80 to 100 and bottom becomes 80,
		// then C takes 40 to 60.
		for (int i = 0, j = sortedElements.Length - 1; i <= j; j--)
		{
			// from top
			FrameworkElement element = sortedElements[i];
			double position = GetPosition(element) * finalSize.Height;

			// calculate element position
			double elementTop = double.PositiveInfinity, elementBottom = double.NegativeInfinity;

			switch (element.VerticalAlignment)
			{
				case VerticalAlignment.Top:
					elementTop = position;
					elementBottom = position + element.DesiredSize.Height;
					break;
				case VerticalAlignment.Bottom:
					elementTop = position - element.DesiredSize.Height;
					elementBottom = position;
					break;
				case VerticalAlignment.Center:
				case VerticalAlignment.Stretch:
					elementTop = position - (element.DesiredSize.Height / 2);
					elementBottom = position + (element.DesiredSize.Height / 2);
					break;
			}

			// check potential overlap
			if (elementTop >= top && elementBottom <= bottom)
			{
				element.Arrange(new Rect(0, elementTop, finalSize.Width, elementBottom - elementTop));
				top = elementBottom;
			}
			else
			{
				element.Arrange(new Rect(0, 0, 0, 0));
			}

			// Stops once the two ends meet, so the middle child is not placed twice.
			if (++i > j)
			{
				break;
			}

			// from bottom
			element = sortedElements[j];
			position = GetPosition(element) * finalSize.Height;

			// calculate element position
			elementTop = double.PositiveInfinity;
			elementBottom = double.NegativeInfinity;

			switch (element.VerticalAlignment)
			{
				case VerticalAlignment.Top:
					elementTop = position;
					elementBottom = position + element.DesiredSize.Height;
					break;
				case VerticalAlignment.Bottom:
					elementTop = position - element.DesiredSize.Height;
					elementBottom = position;
					break;
				case VerticalAlignment.Center:
				case VerticalAlignment.Stretch:
					elementTop = position - (element.DesiredSize.Height / 2);
					elementBottom = position + (element.DesiredSize.Height / 2);
					break;
			}

			// check potential overlap
			if (elementTop >= top && elementBottom <= bottom)
			{
				element.Arrange(new Rect(0, elementTop, finalSize.Width, elementBottom - elementTop));
				bottom = elementTop;
			}
			else
			{
				element.Arrange(new Rect(0, 0, 0, 0));
			}
		}

		return finalSize;
	}
	#endregion
}
