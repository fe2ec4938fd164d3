/*
 * Tells whether a unit type supports coordinate mapping, which is true only for Scan, Pipe, Track
 * and Sample.
 */
namespace CALREFEN.Toolkit.Model
{
    public static class UnitTypeExtensions
    {
        public static bool SupportsCoordinateMapping(this UnitType m) =>
            m == UnitType.Scan || m == UnitType.Pipe || m == UnitType.Track || m == UnitType.Sample;
    }
}
