/*
 * Exception raised for a failed engine call, keeping the error code next to the formatted message.
 */
using System;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Engine
{
    internal class UnscramblerXEngineException : Exception
    {
        internal UnscramblerXEngineException(UnscramblerXEngineErrorCode error, string message)
            :base (message)
        {
            Error = error;
        }

        internal UnscramblerXEngineErrorCode Error { get; private set; }
    }
}
