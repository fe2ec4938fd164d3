/*
 * Sigma band display choice: None is 0 and Band1X to Band6X are 1 to 4. The number in a name is
 * not its value, so Band6X is 4. Each alias below shares its band's value.
 */
using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    public enum SimplifiedSigmaDisplayMode
    {
        [Description("SimplifiedSigmaDisplayMode_None")]
        None,
        [Description("SimplifiedSigmaDisplayMode_Band1X")]
        Band1X,
        [Description("SimplifiedSigmaDisplayMode_Band2X")]
        Band2X,
        [Description("SimplifiedSigmaDisplayMode_Band3X")]
        Band3X,
        [Description("SimplifiedSigmaDisplayMode_Band6X")]
        Band6X,

        // Names the settings reflector uses for the members above.
        OneSigma = Band1X,
        TwoSigma = Band2X,
        ThreeSigma = Band3X,
        SixSigma = Band6X,
    }
}
