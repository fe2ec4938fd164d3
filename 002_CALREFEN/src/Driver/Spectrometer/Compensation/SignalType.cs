namespace CALREFEN.Driver.Spectrometer.Compensation
{
    /// <summary>
    /// Member order matches SignalTypeData, so casts between them map by value.
    /// </summary>
    public enum SignalType
    {
        Bright,
        Dark,
        // The measured signal, as opposed to its dark.
        Signal = Bright,
    }
}
