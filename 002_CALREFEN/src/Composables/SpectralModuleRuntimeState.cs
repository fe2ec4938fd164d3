namespace CALREFEN.Composables
{
    /// <summary>
    /// Undefined is the default value.
    /// </summary>
    public enum SpectralModuleRuntimeState
    {
        Undefined,
        Idle,
        Measuring,
        Finished,
        // A measurement is forced by a software trigger.
        ForceTrigger,
        // Names drivers use for the states above.
        Setup = Undefined,
        NotInitialized = Undefined,
        Initialized = Idle,
        IsInitialized = Idle,
        WasInitialized = Idle,
        NoMeasurement = Idle,
        MeasurementInProgress = Measuring,
        IsMeasuring = Measuring,
        MeasurementRunning = Measuring,
        MeasurementReady = Finished,
        HasMeasured = Finished,
        MeasurementDone = Finished
    }
}
