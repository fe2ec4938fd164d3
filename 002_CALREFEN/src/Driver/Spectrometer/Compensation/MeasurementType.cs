namespace CALREFEN.Driver.Spectrometer.Compensation
{
    /// <summary>
    /// Sample is 0 and the default. Member order matches MeasurementTypeData.
    /// </summary>
    public enum MeasurementType
    {
        Sample,
        Maximum,
        Minimum,
        // Names for the external references taken without and with light.
        Dark = Minimum,
        Light = Maximum,
    }
}
