/*
 * Four ways to save web values (all, every Nth, every length or none), numbered 0 to 3 in
 * declaration order.
 */
using System.ComponentModel;

namespace CALREFEN.Driver.Data.PositioningSystem
{
    public enum WebValueSaveMode
    {
        [Description("WebValueSaveMode_All")]
        All,

        [Description("WebValueSaveMode_EveryNth")]
        EveryNth,

        [Description("WebValueSaveMode_EveryLength")]
        EveryLength,

        [Description("WebValueSaveMode_None")]
        None,
    }
}
