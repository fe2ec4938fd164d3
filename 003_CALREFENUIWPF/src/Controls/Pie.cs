using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Defines a custom <see cref="Shape"/> for a sector of a circle.
    /// </summary>
    public class Pie : Shape
    {
        /// <summary>
        /// Identifies the <see cref="Angle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register(
            nameof(Angle), typeof(double), typeof(Pie), new FrameworkPropertyMetadata(
                0.0,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the angle of the circle sector.
        /// </summary>
        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="Rotation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register(
            nameof(Rotation), typeof(double), typeof(Pie), new FrameworkPropertyMetadata(
                0.0,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the rotation of the circle sector.
        /// </summary>
        public double Rotation
        {
            get => (double)GetValue(RotationProperty);
            set => SetValue(RotationProperty, value);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Pie"/> with default values.
        /// </summary>
        public Pie()
        {
        }

        /// <summary>
        /// Gets a <see cref="Geometry">geometric representation</see> of the current <see cref="Shape"/>.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            // Built from ActualWidth and ActualHeight, so the shape only fits after a layout pass.
            get
            {
                var geometry = new StreamGeometry { FillRule = FillRule.EvenOdd };

                using (var context = geometry.Open())
                {
                    DrawGeometry(context);
                }

                // Freezing makes the geometry read-only, letting the renderer use it without
                // change tracking.
                geometry.Freeze();

                return geometry;
            }
        }

        /// <summary>
        /// Computes the cartesian coordinate of the given angle and radius.
        /// </summary>
        /// <param name="angle">The angle of the coordinate to compute.</param>
        /// <param name="radius">The radius of the coordinate to compute.</param>
        /// <returns>The cartesian coordinate of the given parameters.</returns>
        public static Point ComputeCartesianCoordinate(double angle, double radius)
        {
            // Shifts by -90 degrees so angle 0 points up, and with y growing downward, angles rise
            // clockwise; e.g. 90 at radius 10 gives (10, 0).
            double angleRad = ((System.Math.PI / 180) * (angle - 90));

            double x = radius * System.Math.Cos(angleRad);
            double y = radius * System.Math.Sin(angleRad);

            return new Point(x, y);
        }

        private void DrawGeometry(StreamGeometryContext context)
        {
            double halfW = (ActualWidth / 2);
            double halfH = (ActualHeight / 2);
            // The smaller half-size keeps the circle inside a non-square box, e.g. 100x60 gives
            // radius 30.
            double radius = System.Math.Min(halfW, halfH);

            // Center point
            Point center = new Point(halfW, halfH);

            // Angle
            double angle = System.Math.Min(360, System.Math.Max(0, Angle));

            // Start point
            Point point1 = ComputeCartesianCoordinate(Rotation, radius);
            // Moves the point from circle-centred coordinates into element coordinates.
            point1.Offset(halfW, halfH);

            // "Mid" point
            Point point2 = ComputeCartesianCoordinate(Rotation + (angle / 2), radius);
            point2.Offset(halfW, halfH);

            // End point
            Point point3 = ComputeCartesianCoordinate(Rotation + angle, radius);
            point3.Offset(halfW, halfH);

            // Draw
            Size size = new Size(radius, radius);

            context.BeginFigure(center, isFilled: true, isClosed: true);
            context.LineTo(point1, isStroked: true, isSmoothJoin: true);
            // The sweep is split at the midpoint so each arc covers at most 180 degrees, letting
            // isLargeArc stay false even for a full 360.
            context.ArcTo(point2, size, 0, isLargeArc: false, sweepDirection: SweepDirection.Clockwise, isStroked: true, isSmoothJoin: true);
            context.ArcTo(point3, size, 0, isLargeArc: false, sweepDirection: SweepDirection.Clockwise, isStroked: true, isSmoothJoin: true);
        }
    }
}
