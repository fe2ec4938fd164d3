using CALREFEN.Common.Constants;
using CALREFEN.FrameworkTypes;

namespace CALREFEN.Toolkit.Model
{
    /// <summary>
    /// A profile point with tolerance classification
    /// </summary>
    public class CiePoint
    {
        /// <summary>
        /// Creates a profile point.
        /// </summary>
        public CiePoint(Point point)
        {
            // Every constructor chains here, so points start as OK. MeasurementPointIndex is not
            // set by any constructor and stays 0 until assigned.
            Point = point;
            ToleranceLevel = ToleranceLevel.OK;
        }

        /// <summary>
        /// Creates a profile point.
        /// </summary>
        public CiePoint(double x, double y) : this(new Point(x, y))
        {
        }

        /// <summary>
        /// Creates a profile point.
        /// </summary>
        public CiePoint(double x, double y, ToleranceLevel toleranceLevel) : this(new Point(x, y))
        {
            // Runs after the chained constructor, so this replaces the OK default it set.
            ToleranceLevel = toleranceLevel;
        }

        /// <summary>
        /// Gets or sets the coordinate of the point.
        /// </summary>
        public Point Point { get; set; }
        /// <summary>
        /// Gets or sets the tolerance level.
        /// </summary>
        public ToleranceLevel ToleranceLevel { get; set; }

        /// <summary>
        /// Gets or sets the index of the measurement point.
        /// </summary>
        public int MeasurementPointIndex { get; set; }
    }
}
