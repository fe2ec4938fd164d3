/*
 * Places each child so that an anchor point on the child sits at a fractional position within the
 * panel. The attached Position holds fractions of the panel's size, and changing it re-arranges
 * the parent. At arrange time the fractions are scaled by the final size, and part of the child's
 * desired size, chosen by its alignment, is subtracted.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Defines a custom <see cref="Panel"/> that allows its children to be arranged at normalized relative positions.
    /// </summary>
    public class NormalizedPositioningPanel : Panel
    {
        /// <summary>
        /// Identifies the 'Position' attached dependency property.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.RegisterAttached(
            "Position",
            typeof(Point),
            typeof(NormalizedPositioningPanel),
            new FrameworkPropertyMetadata(
                new Point(),
                FrameworkPropertyMetadataOptions.AffectsParentArrange));

        /// <summary>
        /// Gets the 'Position' attached dependency property of a specified 'UIElement'.
        /// </summary>
        public static Point GetPosition(UIElement uiElement)
        {
            return (Point)uiElement.GetValue(PositionProperty);
        }

        /// <summary>
        /// Sets the 'Position' attached dependency property of a specified 'UIElement'.
        /// </summary>
        public static void SetPosition(UIElement uiElement, Point position)
        {
            uiElement.SetValue(PositionProperty, position);
        }

        /// <inheritdoc/>
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
            }

            // An unbounded dimension reports the current actual size, which is 0 before the first
            // layout, so children never set the panel's size.
            return new Size(double.IsInfinity(availableSize.Width) ? ActualWidth : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? ActualHeight : availableSize.Height);
        }

        /// <inheritdoc/>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                Point position = GetPosition(child);

                // Alignment picks the anchor. Left/Top gives 0 and Right/Bottom gives 1. Center,
                // Stretch and non-FrameworkElement children give 0.5.
                double horzAlignValue =
                    (child is FrameworkElement de) ?
                    (de.HorizontalAlignment == HorizontalAlignment.Left) ? 0.0 :
                    (de.HorizontalAlignment == HorizontalAlignment.Right) ? 1.0 : 0.5 : 0.5;

                double vertAlignValue =
                    (child is FrameworkElement fe) ?
                    (fe.VerticalAlignment == VerticalAlignment.Top) ? 0.0 :
                    (fe.VerticalAlignment == VerticalAlignment.Bottom) ? 1.0 : 0.5 : 0.5;

                // Example: Position.X 0.25, width 400, a centered child 40 wide gives 100 - 20 =
                // 80.
                position.X = (position.X * finalSize.Width) - (child.DesiredSize.Width * horzAlignValue);
                position.Y = (position.Y * finalSize.Height) - (child.DesiredSize.Height * vertAlignValue);
                // Children keep their desired size. Positions outside 0..1 are not clamped, so
                // children can extend past the panel.
                child.Arrange(new Rect(position, child.DesiredSize));
            }

            return finalSize;
        }
    }
}
