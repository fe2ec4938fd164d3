namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// Properties of a Garmerio resistance measurement unit: its offsets, sizes and trigger bits.
    /// </summary>
    public interface IGarmerioResistanceMeasurementUnitProperties : IBasicGarmerioUnitProperties
    {
    }
}
