/*
 * String constants that name the property categories of prediction calculations.
 */
using System;
namespace CALREFEN.Math.Calculation.Prediction.Constants
{
    public static class PredictionPropertyCategories
    {
        public const string CalibrationFile = "CalibrationFile";
        public const string Normalization = "Normalization";
    }
}
