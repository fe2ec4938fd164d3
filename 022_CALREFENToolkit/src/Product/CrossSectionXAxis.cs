/*
 * Axis choice with Auto as 0, the default, followed by Longitudinal and Lateral.
 */
using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    public enum CrossSectionXAxis
    {
        [Description("CrossSectionXAxis_Auto")]
        Auto,
        [Description("CrossSectionXAxis_Longitudinal")]
        Longitudinal,
        [Description("CrossSectionXAxis_Lateral")]
        Lateral,
    }
}
