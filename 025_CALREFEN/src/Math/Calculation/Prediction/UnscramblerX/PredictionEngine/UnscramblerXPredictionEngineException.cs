/*
 * Exception that keeps the native error code in Error, so callers can branch on a specific code
 * instead of on the message text.
 */
using System;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.PredictionEngine
{
    internal class UnscramblerXPredictionEngineException : Exception
    {
        internal UnscramblerXPredictionEngineException(UnscramblerXPredictionEngineErrorCode error, string message) : base(message)
        {
            Error = error;
        }

        internal UnscramblerXPredictionEngineErrorCode Error { get; private set; }
    }
}
