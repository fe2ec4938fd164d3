/*
 * Keeps the Nagy driver's display texts as constants. StdResistance is a composite format string
 * with one placeholder, so it needs one argument.
 */
using CALREFEN.Babel;

namespace CALREFEN.Driver.Nagy
{
    internal static class Strings
    {
        internal const string StdResistance = "Channel {0} Standard Resistance";
        internal const string SetZero = "Set Zero";
        internal const string UseDistCorr = "Use Distance Compensation";

        internal const string GroupNameMeas = "Measurement";
        internal const string GroupNameCalib = "Calibration";
    }
}
