/*
 * Sets a turnstep's speed and polls for a measurement trigger, black or white reference triggers,
 * and whether the speed level has been reached.
 */
namespace CALREFEN.Driver.Turnstep
{
    public interface ITurnstep
    {
        void SetSpeed( TurnstepSpeedLevel speedLevel );

        bool IsMeasurementTriggered();

        bool IsBlackReferenceMeasurementTriggered();

        bool IsWhiteReferenceMeasurementTriggered();

        bool IsSpeedLevelReached();
    }
}
