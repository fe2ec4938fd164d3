namespace CALREFEN.Driver
{
    /// <summary>
    /// Runtime state of a continuous lamp; Switching marks a lamp that is changing state and not
    /// yet stable.
    /// </summary>
    public enum SpectralContinuousLampRuntimeState
    {
        Undefined,
        Stable,
        Switching,
        // The lamp burns at its nominal power.
        AtNominalPowerLevel = Stable,
        Ready = Stable,
        // The lamp is switched off, or kept on standby.
        Off = 3,
        Standby = 4
    }
}
