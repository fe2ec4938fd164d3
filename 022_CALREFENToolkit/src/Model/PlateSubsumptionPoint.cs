/*
 * Pairs a Point with a ToleranceLevel. The coordinate constructors build the Point and chain to
 * the Point constructor, which sets the level to None before the three-argument form replaces it.
 */
using CALREFEN.Common.Constants;
using CALREFEN.FrameworkTypes;

namespace CALREFEN.Toolkit.Model
{
    public class PlateSubsumptionPoint
    {
        public PlateSubsumptionPoint(Point point)
        {
            Point = point;
            ToleranceLevel = ToleranceLevel.None;
        }

        public PlateSubsumptionPoint(double x, double y)
            : this(new Point(x, y))
        {
        }

        public PlateSubsumptionPoint(double x, double y, ToleranceLevel toleranceLevel)
            : this(new Point(x, y))
        {
            ToleranceLevel = toleranceLevel;
        }

        public Point Point { get; set; }
        public ToleranceLevel ToleranceLevel { get; set; }
    }
}
