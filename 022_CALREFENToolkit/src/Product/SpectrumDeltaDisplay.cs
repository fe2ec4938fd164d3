/*
 * Delta reference choice for a spectrum: None 0, Nominal 1, Snapshot 2, Previous 3. The alias
 * Delta is also 3, so it equals Previous in every comparison.
 */
using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    public enum SpectrumDeltaDisplay
    {
        [Description("SpectrumDeltaDisplay_None")]
        None,
        [Description("SpectrumDeltaDisplay_Nominal")]
        Nominal,
        [Description("SpectrumDeltaDisplay_Snapshot")]
        Snapshot,
        [Description("SpectrumDeltaDisplay_Previous")]
        Previous,
        // The result view items name Previous so.
        Delta = Previous,
    }
}
