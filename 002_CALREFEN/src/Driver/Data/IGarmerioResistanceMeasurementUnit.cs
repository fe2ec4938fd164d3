namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// A Garmerio measurement unit that measures resistance.
    /// </summary>
    public interface IGarmerioResistanceMeasurementUnit : IGarmerioMeasurementUnit, IGarmerioResistanceMeasurementUnitProperties
    {
    }
}
