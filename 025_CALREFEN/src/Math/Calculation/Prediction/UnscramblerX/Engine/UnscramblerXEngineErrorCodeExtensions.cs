/*
 * Helpers that test an engine error code against OK and turn it into readable text.
 */
using System;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Engine
{
    internal static class UnscramblerXEngineErrorCodeExtensions
    {
        internal static bool IsSuccessful(this UnscramblerXEngineErrorCode error)
        {
            return error == UnscramblerXEngineErrorCode.OK;
        }

        internal static bool IsFailed(this UnscramblerXEngineErrorCode error)
        {
            return error != UnscramblerXEngineErrorCode.OK;
        }

        internal static string GetErrorString(this UnscramblerXEngineErrorCode error)
        {
            // Joins the ToDescription text with the numeric code in parentheses; for example, a
            // code of value 7 becomes its description followed by " (7)".
            return string.Format("{0} ({1})", error.ToDescription(), (int) (error));
        }
    }
}
