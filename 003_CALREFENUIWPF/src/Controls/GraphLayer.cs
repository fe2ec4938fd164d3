using System.Windows;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Base of a chart layer: maps points in logical (data) coordinates onto the layer's pixel area,
    /// with the logical Y axis pointing up.
    /// </summary>
    public abstract class GraphLayer : FrameworkElement
    {
        public static readonly DependencyProperty LogicalBoundsProperty =
            DependencyProperty.Register("LogicalBounds", typeof(Rect), typeof(GraphLayer),
                new FrameworkPropertyMetadata(Rect.Empty) { AffectsRender = true });

        /// <summary>
        /// Logical area shown by the layer; empty or zero-sized lets the layer fit its data.
        /// </summary>
        public Rect LogicalBounds
        {
            get => (Rect)GetValue(LogicalBoundsProperty);
            set => SetValue(LogicalBoundsProperty, value);
        }

        /// <summary>
        /// Logical area CreatePoint maps from, set by the layer before drawing.
        /// </summary>
        protected Rect ActualLogicalBounds { get; set; }

        /// <summary>
        /// Maps a logical point to pixel coordinates of this layer.
        /// </summary>
        protected Point CreatePoint(Point logical)
        {
            Rect bounds = ActualLogicalBounds;
            double x = (bounds.Width > 0) ? (logical.X - bounds.Left) / bounds.Width * ActualWidth : 0;
            double y = (bounds.Height > 0) ? (bounds.Bottom - logical.Y) / bounds.Height * ActualHeight : 0;
            return new Point(x, y);
        }

        /// <summary>
        /// NaN and infinite values cannot be drawn.
        /// </summary>
        protected static bool IsNotValid(double value) => double.IsNaN(value) || double.IsInfinity(value);
    }
}
