namespace CALREFEN.Driver.MeasurementUnits
{
    /// <summary>
    /// Marks a measurement unit with an OFR A10 measurement head.
    /// </summary>
    public interface IOfrA10
    {
    }

    /// <summary>
    /// Marks an OFR A10 unit measuring in reflection; it references white automatically.
    /// </summary>
    public interface IOfrA10Reflection
    {
    }

    /// <summary>
    /// Marks an OFR A10 unit measuring in transmission.
    /// </summary>
    public interface IOfrA10Transmission
    {
    }
}
