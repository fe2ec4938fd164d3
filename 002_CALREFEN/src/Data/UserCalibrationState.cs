/*
 * States of a user calibration: none, ok or update. Each state carries a localized description key
 * instead of showing its raw name.
 */
using CALREFEN.Babel;

namespace CALREFEN.Data
{
    // $$constant
    public enum UserCalibrationState
    {
        [LocalizedDescription("UserCalibrationState_None")]
        None = 0,

        [LocalizedDescription("UserCalibrationState_Ok")]
        Ok = 1,

        [LocalizedDescription("UserCalibrationState_Update")]
        Update = 2,
    }
}
