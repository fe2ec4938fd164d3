/*
 * Marks XPerVar, XVariance and YPredictedPerVar as component-dependent. None of these appears in
 * GetAvailableResultTypes, so GetLowestResultLevelForTypes maps them to Level5.
 */
namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core
{
    public static class UnscramblerXResultTypeExtensions
    {
        public static bool IsComponentDependant(this UnscramblerXResultType resultType)
        {
            switch (resultType)
            {
                case UnscramblerXResultType.XPerVar:
                case UnscramblerXResultType.XVariance:
                case UnscramblerXResultType.YPredictedPerVar:
                    return true;
                default:
                    return false;
            }
        }
    }
}
