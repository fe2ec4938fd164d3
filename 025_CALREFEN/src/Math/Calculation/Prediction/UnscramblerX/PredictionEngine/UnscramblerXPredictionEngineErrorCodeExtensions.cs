/*
 * Formats an error code as the text ToDescription gives for it, followed by its numeric value in
 * parentheses.
 */
using CALREFEN.Common.Extensions;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.PredictionEngine
{
    public static class UnscramblerXPredictionEngineErrorCodeExtensions
    {
        public static string GetErrorString(this UnscramblerXPredictionEngineErrorCode error)
        {
            return $"{error.ToDescription()} ({(int)error})";
        }
    }
}
