using System;

namespace Tool.TestCenter.AppController.Composable.Ateq;

/// <summary>
/// Modbus register addresses of the ATEQ device; value and unit fields are 32 bits wide and split
/// into a low and a high register.
/// </summary>
public enum AteqWordAddress : UInt16
{
    //AI - These Hold Registers (read-only).
    ReadParameters = 0,
    ReadFifoResults = 0x0010,
    ReadLastResult = 0x0011,
    ReadCurrentStepCode = 0x0020,
    ReadLiveStatus = 0x0030,

    //AO - Holding Registers (write and optional read-back containing the current setting of each parameter).
    WriteParameters = 0x007F,
    ReadWriteGeneralBits = 0x0100,
    ReadWriteNormalBits = 0x0110,
    ReadWriteProgramName = 0x0120,
    ReadFifoResultCount = 0x0130,

    //AO - These Holding Registers (write only).
    WriteProgramSelection = 0x0200,
    WriteSpecialCycleSelection = 0x0201,

    //AO - The following Holding Registers (read only)
    ReadProgramSelection = 0x0202,

    //AO - Allow writing a single parameter
    WriteParameterProgramSelection = 0x2000, //Program 0

    //AO - The following Holding Registers (read only)
    ReadStepCode = 0x2205,

    //AI - Last Result of the Leak Test (Test Mode)
    LastResultProgramNumber = 0x2301,
    LastResultTestType = 0x2302,
    LastResultRelayImage = 0x2303,
    LastResultAlarmCode = 0x2304,
    /// <summary>
    /// The low register is at the lower address and the high register follows directly after it.
    /// </summary>
    LastResultPressureLowPart = 0x2305,
    LastResultPressureHighPart = 0x2306,
    LastResultPressureUnitLowPart = 0x2307,
    LastResultPressureUnitHighPart = 0x2308,
    LastResultLeakLowPart = 0x2309,
    LastResultLeakHighPart = 0x230A,
    LastResultLeakUnitLowPart = 0x230B,
    LastResultLeakUnitHighPart = 0x230C,

    //AI - These Holding Registers (read-only).
    ReadConfiguration = 0x3000,

    //AO - The following Holding Registers (read/write).
    ReadWriteProgramEditSelection = 0x3004
}
