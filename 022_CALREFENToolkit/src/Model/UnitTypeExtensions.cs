/*
 * Wafer, sample, microtiter and pattern-plate unit types support coordinate mapping; every other
 * UnitType value returns false.
 */
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Model
{
    public static class UnitTypeExtensions
    {
        public static bool SupportsCoordinateMapping(this UnitType m)
        {
            switch (m)
            {
                case UnitType.Wafer:
                case UnitType.Sample:
                case UnitType.Microtiter:
                case UnitType.PatternPlate:
                    return true;
                default:
                    return false;
            }
        }
    }
}
