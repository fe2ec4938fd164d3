/*
 * Lists the possible alignment calibration outcomes, each tagged with a localized description key;
 * None is the zero default.
 */
using CALREFEN.Babel;

namespace CALREFEN.Data
{
    // $$constant
    public enum AlignmentCalibrationState
    {
        [LocalizedDescription("AlignmentCalibrationState_None")]
        None = 0,

        [LocalizedDescription("AlignmentCalibrationState_Ok")]
        Ok = 1,

        [LocalizedDescription("AlignmentCalibrationState_Update")]
        Update = 2,
    }
}
