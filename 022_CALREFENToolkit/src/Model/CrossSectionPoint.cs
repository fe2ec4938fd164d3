/*
 * Mutable point with a required X coordinate and a Y that may be null.
 */
namespace CALREFEN.Toolkit.Model
{
    public class CrossSectionPoint
    {
        public CrossSectionPoint(double x, double? y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double? Y { get; set; }
    }
}
