namespace CALREFEN.Composables
{
    /// <summary>
    /// Kinds of data carried between composables.
    /// </summary>
    public enum MessageType
    {
        PositionData,
        SpectralData,
        DigitalData,
        NumericalData,
        TextualData
    }
}
