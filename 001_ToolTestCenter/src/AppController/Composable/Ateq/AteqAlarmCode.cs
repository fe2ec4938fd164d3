/*
 * Names the device's alarm codes as 16-bit values, with None as 0; codes 5, 6, 13 and 15 to 42
 * have no member, so casting such a register value yields an unnamed number.
 */
using System;

namespace Tool.TestCenter.AppController.Composable.Ateq;

public enum AteqAlarmCode : UInt16
{
    None = 0,
    PressureSwitchedAlarm = 1,
    PressureSwitch = 2,
    LeakOnTest = 3,
    LeakOnRef = 4,
    SensorOutOfOrder = 7,
    AtrError = 8,
    AtrDrift = 9,
    CalibrationError = 10,
    VolumeTooSmall = 11,
    VolumeTooLarge = 12,
    EqualizationValveSwitchingError = 14,
    PressureTooHigh = 43,
    PressureTooLow = 44,
    PiezoSensorOutOfOrder = 45,
    DumpError = 46,
    CalibrationDriftError = 47,
    CalibrationCheckError = 48,
    CalibrationLeakTooHigh = 49,
    CalibrationLeakTooLow = 50,
    SealedComponentLearningError = 51,
}
