/*
 * Numbers the device's program parameters as 16-bit values. The members after the note on other
 * names are aliases: each reuses the number of a member above. Converting a number back to a name
 * (ToString, Enum.GetName) therefore returns one of the names sharing it, not a chosen one. Two
 * aliases of one number can't both be case labels in a switch. Numbers between the listed ones
 * have no member; casting them still works but yields an unnamed value.
 */
using System;

namespace Tool.TestCenter.AppController.Composable.Ateq;

public enum AteqParameter : UInt16
{
    FillTime = 1,
    StabilizationTime = 2,
    TestTime = 3,
    PreFillTime = 6,
    PreDumpTime = 7,
    CouplingTimeDepr = 8,
    DumpTime = 9,
    CouplingTime1 = 10,
    CouplingTime2 = 11,
    PartVolume = 20,
    TestType = 21,
    BetweenCycleTime = 29,
    MinPressure = 50,
    MaxPressure = 51,
    PressureUnit = 53,
    NaturalRejectLevelTest = 60,
    NaturalRejectLevelTestRecovery = 61,
    NaturalRejectLevelReference = 62,
    NaturalRejectLevelReferenceRecovery = 63,
    FillInstructionValue = 66,
    PreFillInstructionValue = 67,
    ChoiceOfSealedComponent = 68,
    CalibrationDriftsPercent = 72,
    DifferentialAutoResetTime = 80,
    PermanentBlowingType = 102,
    FillType = 103,
    PrefillType = 104,
    EqualizationValveCalibrationCheckCommutationTime = 106,
    AtrAbsorptionTolerance = 107,
    ArtStartValue = 108,
    ExternalDumpType = 110,
    ReferenceVolume = 111,
    SpecialCyclesFunctionAttribute = 112,
    PermanentBlowingPressureInstruction = 117,
    RejectCalculationOriginalUnit = 118,

    /// <summary>min and max pressure only apply if choice of sealed component is on (68=1)</summary>
    MinimumSealedComponentMeasurementPressure = 119,

    /// <summary>min and max pressure only apply if choice of sealed component is on (68=1)</summary>
    MaximumSealedComponentMeasurementPressure = 120,

    InternalVolumeFillTime = 121,
    SealedComponentTransferTime = 122,
    Language = 123,
    RejectInCalibrationCheck = 124,
    PercentageOfCalibrationCheck = 125,
    PrefillMaximumPressure = 126,
    RejectUnit = 127,
    InstructionValueDuringCalibration = 128,
    TemperatureCompensationPercentage = 140,
    TemperatureCompensationTestTime = 141,
    RecoveryTestMaximumPressure = 142,

    /// <summary>
    /// 0: Minimum (0.3636 barg)  1: Medium (0.010909 barg) 2: Maximum (0±0.0005 barg)
    /// </summary>
    RecoveryTestMinimumPressure = 143,

    OutputSetup = 144,
    CopyProgramNumber = 145,
    PasteProgramNumber = 146,
    PrefillMinimum = 147,
    Filtering = 148,
    UnitTypeSiUsa = 149,
    VolumeUnit = 161,
    SequencingProgramNumber = 164,
    AutomaticResetCycleNumber = 165,
    AutomaticResetTime = 166,
    RegulatorCheckDuringLearning1 = 175,
    DumpVolumeValue = 179,
    RegulatorCheckDuringLearning2 = 203,
    QuickZero = 233,
    AtrTransientValue = 340,

    // Other names (English and the device's French menu names) callers use for the members above.
    TypeDeMesure = TestType,
    /// <summary>
    /// Safety shares number 21 with TestType and TypeDeMesure.
    /// </summary>
    Safety = TestType,
    TemporisationDeCouplage = CouplingTime1,
    /// <summary>
    /// CouplingTime means CouplingTime1 (10), not CouplingTime2 (11) or CouplingTimeDepr (8).
    /// </summary>
    CouplingTime = CouplingTime1,
    TempsDeRemplissage = FillTime,
    TempsDeStabilisation = StabilizationTime,
    StabilisationTime = StabilizationTime,
    TempsDeTest = TestTime,
    TempsDeDegorgement = DumpTime,
    /// <summary>
    /// The unit aliases split: these two are the pressure unit 53, while UnitRangeTest below points
    /// at the reject unit, 127.
    /// </summary>
    UniterMesurePression = PressureUnit,
    UnitPressureTest = PressureUnit,
    UniteDeLaFuite = RejectUnit,
    UnitRangeTest = RejectUnit,
    PressionMaxDePesee = MaxPressure,
    PressureTestMaximum = MaxPressure,
    PresionMinDePesee = MinPressure,
    PressureTestMinimum = MinPressure,
    /// <summary>
    /// PressureTest is the fill instruction value (66), not a pressure limit; the limits are
    /// PressureTestMaximum (51) and PressureTestMinimum (50).
    /// </summary>
    PressionDePesee = FillInstructionValue,
    PressureTest = FillInstructionValue,
    SeuilDeRejetTest = NaturalRejectLevelTest,
    RejectLevelTest = NaturalRejectLevelTest
}
