/*
 * Declares a composable's temperature status: its current value, a reading refreshed by
 * ModuleStatusRefreshMode flags, and a temperature history with a separate value for the last
 * internal reference.
 */
using System;
using CALREFEN.Composables;

namespace CALREFEN.Common
{
    public interface IModuleControlStatus : IComposable, IIsInitialized
    {
        bool ProvideTemperatureAsResult { get; }
        double TemperatureInC { get; }
        void Refresh(ModuleStatusRefreshMode mode);
        ModuleStatusRefreshMode SupportedRefreshModes { get; }
        void ClearTemperatures();
        void RefreshTemperatures(double? temperature);
        void RefreshTemperatureOfLastInternalRef();
        double[] GetTemperatures();
        double? GetTemperatureOfLastInternalRef();
    }

    // Defines how to refresh the parameters.
    [System.Flags]
    public enum ModuleStatusRefreshMode
    {
        None = 0,

        Temperature = 1,
    }
}
