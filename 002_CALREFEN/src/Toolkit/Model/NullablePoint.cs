namespace CALREFEN.Toolkit.Model
{
    /// <summary>
    /// A Point where X and Y can be null.
    /// </summary>
    public class NullablePoint
    {
        /// <summary>
        /// Creates a nullable point.
        /// </summary>
        public NullablePoint(double? x, double? y)
        {
            X = x;
            // Either coordinate may be null on its own. Nothing here requires both or neither to
            // be set.
            Y = y;
        }

        /// <summary>
        /// Gets or sets the X value of the point.
        /// </summary>
        public double? X { get; set; }

        /// <summary>
        /// Gets or sets the Y value of the point.
        /// </summary>
        public double? Y { get; set; }
    }
}
