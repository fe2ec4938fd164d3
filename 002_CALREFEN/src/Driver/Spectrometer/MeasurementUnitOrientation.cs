using CALREFEN.Babel;

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// Values are implicit: Upwards is 0 and the default, Downwards is 1.
    /// </summary>
    public enum MeasurementUnitOrientation
    {
        [LocalizedDescription("MeasurementUnitOrientation_Upwards")]
        Upwards,

        [LocalizedDescription("MeasurementUnitOrientation_Downwards")]
        Downwards,
        // Names callers use for the members above.
        Top = Upwards,
    }
}
