/*
 * Pairs a Point with a ToleranceLevel and an index. The coordinate constructors build the Point
 * and chain to the Point constructor, which sets the level to None unless the three-argument form
 * replaces it.
 */
using CALREFEN.Common.Constants;
using CALREFEN.FrameworkTypes;

namespace CALREFEN.Toolkit.Model
{
    public class CiePoint
    {
        public CiePoint(Point point)
        {
            Point = point;
            ToleranceLevel = ToleranceLevel.None;
        }

        public CiePoint(double x, double y)
            : this(new Point(x, y))
        {
        }

        public CiePoint(double x, double y, ToleranceLevel toleranceLevel)
            : this(new Point(x, y))
        {
            ToleranceLevel = toleranceLevel;
        }

        public Point Point { get; set; }
        public ToleranceLevel ToleranceLevel { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays 0 until assigned.
        /// </summary>
        public int MeasurementPointIndex { get; set; }
    }
}
