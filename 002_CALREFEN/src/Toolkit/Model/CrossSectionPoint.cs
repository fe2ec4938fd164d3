namespace CALREFEN.Toolkit.Model
{
    /// <summary>
    /// A profile point 
    /// <para>Wrapper for X and Y values used to generate a Cross Section Profile</para>
    /// </summary>
    public class CrossSectionPoint
    {
        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="x">X Value</param>
        /// <param name="y">Y Value</param>
        public CrossSectionPoint(double x, double? y)
        {
            X = x;
            // X is always set, but Y may be null. Consumers must handle a point that has a
            // position but no value.
            Y = y;
        }

        /// <summary>
        /// Gets the X coordinate of the point.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets the Y coordinate of the point.
        /// </summary>
        public double? Y { get; set; }
    }
   
}
