/*
 * Mutable point whose X and Y coordinates may each be null independently.
 */
namespace CALREFEN.Toolkit.Model
{
    public class NullablePoint
    {
        public NullablePoint(double? x, double? y)
        {
            X = x;
            Y = y;
        }

        public double? X { get; set; }
        public double? Y { get; set; }
    }
}
