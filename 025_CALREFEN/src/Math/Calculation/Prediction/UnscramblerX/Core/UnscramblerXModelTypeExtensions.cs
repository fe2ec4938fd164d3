/*
 * Maps a model type to the highest result level it can supply.
 */
using System;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core
{
    public static class UnscramblerXModelTypeExtensions
    {
        public static UnscramblerXResultLevel GetMaximumResultLevel(this UnscramblerXModelType modelType)
        {
            // Mini and Micro allow only Level0, Short allows Level1 and FullWithoutInliers allows
            // Level3. Any other type, named or not, is treated as allowing Level5.
            switch (modelType)
            {
                case UnscramblerXModelType.Mini:
                case UnscramblerXModelType.Micro:
                    return UnscramblerXResultLevel.Level0;
                case UnscramblerXModelType.Short:
                    return UnscramblerXResultLevel.Level1;
                case UnscramblerXModelType.FullWithoutInliers:
                    return UnscramblerXResultLevel.Level3;
                default:
                    return UnscramblerXResultLevel.Level5;
            }
        }
    }
}
