/*
 * Relates each result level to the result types it can return, and finds the cheapest level that
 * covers a wanted set of types. The levels are not strictly nested: Level1 adds HotellingT2 while
 * Level2 adds SampleLeverage instead, so a request for both lands on Level3.
 */
using System;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core
{
    public static class UnscramblerXResultLevelExtensions
    {
        public static UnscramblerXResultType[] GetAvailableResultTypes(this UnscramblerXResultLevel resultLevel)
        {
            // Builds a new array on every call, so callers may change it without affecting later
            // calls. Level4 and Level5 return the same six types, and a value outside Level0 to
            // Level5 throws.
            switch (resultLevel)
            {
                case UnscramblerXResultLevel.Level0:
                    return new[]
                    {
                        UnscramblerXResultType.YPredicted
                    };
                case UnscramblerXResultLevel.Level1:
                    return new[]
                    {
                        UnscramblerXResultType.YPredicted,
                        UnscramblerXResultType.HotellingT2
                    };
                case UnscramblerXResultLevel.Level2:
                    return new[]
                    {
                        UnscramblerXResultType.YPredicted,
                        UnscramblerXResultType.SampleLeverage
                    };
                case UnscramblerXResultLevel.Level3:
                    return new[]
                    {
                        UnscramblerXResultType.YPredicted,
                        UnscramblerXResultType.YDeviation,
                        UnscramblerXResultType.XSampleValidationResiduals,
                        UnscramblerXResultType.SampleLeverage,
                        UnscramblerXResultType.HotellingT2
                    };
                case UnscramblerXResultLevel.Level4:
                case UnscramblerXResultLevel.Level5:
                    return new[]
                    {
                        UnscramblerXResultType.YPredicted,
                        UnscramblerXResultType.YDeviation,
                        UnscramblerXResultType.XSampleValidationResiduals,
                        UnscramblerXResultType.SampleLeverage,
                        UnscramblerXResultType.HotellingT2,
                        UnscramblerXResultType.SampleInlierDistance
                    };
                default:
                    throw new Exception("Unknown OLUP Result Level.");
            }
        }

        /// <summary>
        /// The lowest level, from Level0 up, whose available result types hold all the given
        /// types. Types no level offers give Level5.
        /// </summary>
        public static UnscramblerXResultLevel GetLowestResultLevelForTypes(this UnscramblerXResultType[] resultTypes)
        {
            // The loop stops before Level5 because Level5 is the fallback anyway. For example,
            // [YPredicted, SampleInlierDistance] fails Level0 to Level3 and is met at Level4. An
            // empty array satisfies TrueForAll at once and gives Level0; a null array makes
            // TrueForAll throw.
            for (var level = UnscramblerXResultLevel.Level0; level < UnscramblerXResultLevel.Level5; level++)
            {
                if (Array.TrueForAll(resultTypes, x => Array.IndexOf(level.GetAvailableResultTypes(), x) >= 0))
                {
                    return level;
                }
            }

            return UnscramblerXResultLevel.Level5;
        }
    }
}
