/*
 * Value placement relative to the limits, which is 0 and the default, or to the value.
 */
using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    public enum ValuesPositionMode
    {
        [Description("ValuesPositionMode_RelativeToLimits")]
        RelativeToLimits,
        [Description("ValuesPositionMode_RelativeToValue")]
        RelativeToValue,
    }
}
