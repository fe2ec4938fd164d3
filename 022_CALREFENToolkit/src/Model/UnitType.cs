namespace CALREFEN.Toolkit.Model
{
    /// <summary>
    /// Kind of unit that is measured.
    /// </summary>
    public enum UnitType
    {
        Wafer,
        Sample,
        Microtiter,
        PatternPlate,
    }
}
