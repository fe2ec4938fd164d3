/*
 * Classifies calibration methods by enum value: which count as MLR-style, which may be used for
 * prediction, and the highest result level each allows.
 */
using System;
using CALREFEN.Math.Calculation.Prediction.UnscramblerX.PredictionEngine;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core
{
    public static class UnscramblerXCalibrationMethodExtensions
    {
        public static bool IsMLRModel(this UnscramblerXCalibrationMethod method)
        {
            return method == UnscramblerXCalibrationMethod.CALMETHOD_MLR || method == UnscramblerXCalibrationMethod.CALMETHOD_SVMR;
        }

        public static bool IsValidPredictionMethod(this UnscramblerXCalibrationMethod method)
        {
            // Only PCA, CLASSIS and KNN are rejected; every other value, including any not named
            // here, passes.
            return method != UnscramblerXCalibrationMethod.CALMETHOD_PCA &&
                   method != UnscramblerXCalibrationMethod.CALMETHOD_CLASSIS && 
                   method != UnscramblerXCalibrationMethod.CALMETHOD_KNN;
        }

        public static UnscramblerXResultLevel GetMaximumResultLevel(this UnscramblerXCalibrationMethod method)
        {
            // SVMR counts as MLR above, so both are capped at Level0, where only predicted Y
            // values are available.
            return method.IsMLRModel() ? UnscramblerXResultLevel.Level0 : UnscramblerXResultLevel.Level5;
        }
    }
}
