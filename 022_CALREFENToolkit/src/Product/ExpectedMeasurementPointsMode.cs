/*
 * Auto, the 0 default, or Count; only Auto carries a Help string besides its Description.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    public enum ExpectedMeasurementPointsMode
    {
        [Description("ExpectedMeasurementPointsMode_Auto")]
        [Help("ExpectedMeasurementPointsMode_Auto_Help")]
        Auto,
        [Description("ExpectedMeasurementPointsMode_Count")]
        Count,
    }
}
