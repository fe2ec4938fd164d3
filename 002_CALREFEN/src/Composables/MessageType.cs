/*
 * Lists kinds of message data; TriggerMeasurement is another name for RecipeTriggered, value 5.
 */
namespace CALREFEN.Composables
{
    public enum MessageType
    {
        PositionData,
        SpectralData,
        DigitalData,
        NumericalData,
        TextualData,
        // A recipe triggered a measurement.
        RecipeTriggered,
        TriggerMeasurement = RecipeTriggered
    }
}
