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
        Finished
    }
}
