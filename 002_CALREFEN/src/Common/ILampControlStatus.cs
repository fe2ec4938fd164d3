/*
 * Declares a lamp's status as a composable that can be initialized. It covers four state enums,
 * lifetime hours, voltage, current and temperature readings, a temperature history and per-channel
 * target voltages. Refresh takes a LampStatusRefreshMode flag set naming which values to re-read,
 * and SupportedRefreshModes gives the flags that apply. The enums carry Description keys for
 * display text.
 */
using System.ComponentModel;
using CALREFEN.Composables;

// ReSharper disable once CheckNamespace
namespace CALREFEN.Common
{
    public interface ILampControlStatus : IComposable, IInitializable
    {
        LampElectricCurrentState ElectricCurrentState { get; }
        LampLifetimeState LifetimeState { get; }
        LampOutputVoltageState OutputVoltageState { get; }
        LampTemperatureState TemperatureState { get; }
        uint MaximumLifeTimeHours { get; }
        uint CurrentLifeTimeHours { get; }
        void Refresh(LampStatusRefreshMode mode);
        LampStatusRefreshMode SupportedRefreshModes { get; }
        uint VoltageMv { get; }
        uint CurrentMa { get; }
        double TemperatureInC { get; }
        string SerialNo { get; }
        void ClearTemperatures();
        void RefreshTemperatures(double? temperature);
        void RefreshTemperatureOfLastInternalRef();
        double[] GetTemperatures();
        double? GetTemperatureOfLastInternalRef();
        uint GetTargetVoltageMv(int channel);
        void SetTargetVoltageMv(int channel, uint voltageMv);
    }

    /// <summary>
    /// The Description keys differ from some member names, for example LampCurrentIsTooLow has a
    /// key ending in ToLow, so renaming a member leaves its key unchanged.
    /// </summary>
    public enum LampElectricCurrentState { [Description("LampElectricCurrentState_LampCurrentIsOK")] LampCurrentIsOK, [Description("LampElectricCurrentState_LampCurrentIsToLow")] LampCurrentIsTooLow, [Description("LampElectricCurrentState_LampCurrentIsToHigh")] LampCurrentIsTooHigh, [Description("LampElectricCurrentState_LampCurrentLampNotActivated")]LampCurrentLampNotActivated }

    /// <summary>
    /// LampOk is a second name for LampLifeTimeIsOK, with the same value 0.
    /// </summary>
    public enum LampLifetimeState { [Description("LampLifetimeState_LampLifeTimeIsOK")] LampLifeTimeIsOK, [Description("LampLifetimeState_LampHasToChange")] LampHasToChange, [Description("LampLifetimeState_LampLifeTimeIsExpired")] LampLifeTimeIsExpired, LampOk = LampLifeTimeIsOK }

    public enum LampOutputVoltageState { [Description("LampOutputVoltageState_LampOutputVoltageIsOK")] LampOutputVoltageIsOK, [Description("LampOutputVoltageState_LampOutputVoltageIsToLow")] LampOutputVoltageIsToLow, [Description("LampOutputVoltageState_LampOutputVoltageIsToHigh")] LampOutputVoltageIsToHigh, [Description("LampOutputVoltageState_LampOutputVoltageLampNotActivated")] LampOutputVoltageLampNotActivated }

    public enum LampTemperatureState { [Description("LampTemperatureState_LampTemperatureIsOK")] LampTemperatureIsOK, [Description("LampTemperatureState_LampTemperatureIsHigh")] LampTemperatureIsHigh, [Description("LampTemperatureState_LampTemperatureIsTooHigh")] LampTemperatureIsTooHigh }

    // Defines how to refresh the parameters.
    [System.Flags]
    public enum LampStatusRefreshMode
    {
        None = 0,

        /// <summary>
        /// Each single flag is its own bit, so modes combine with |; for example
        /// ElectricCurrentState | TemperatureState is 9.
        /// </summary>
        ElectricCurrentState = 1,

        LifeTimeState = 2,

        OutputVoltageState = 4,

        TemperatureState = 8,

        MaximumLifeTimeHours = 16,

        CurrentLifeTimeHours = 32,

        VoltageMv = 64,

        CurrentMa = 128,

        TemperatureInC = 256,

        // Groups callers refresh at once.
        LifeTime = LifeTimeState | MaximumLifeTimeHours | CurrentLifeTimeHours,
        /// <summary>
        /// LifeTime above is 2 + 16 + 32 = 50, and DriverValues is 64 + 128 + 256 = 448.
        /// </summary>
        DriverValues = VoltageMv | CurrentMa | TemperatureInC,
        /// <summary>
        /// This overlaps both groups: 128 + 64 + 32 = 224, which is current, voltage and current
        /// lifetime hours.
        /// </summary>
        CurretVoltAndGsl = CurrentMa | VoltageMv | CurrentLifeTimeHours
    }
}
