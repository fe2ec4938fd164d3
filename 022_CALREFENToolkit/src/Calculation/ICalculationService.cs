/*
 * Calculation service with Init and DeInit steps that calculates from a single result or a
 * collection and returns output collections. Reset and NewGroupStarted take a ulong identifier and
 * also return collections. StartCalculate returns nothing; the interface offers the
 * ResultAvailable and CalculationCalculated events for results.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using CALREFEN.Math.Calculation;


    public interface ICalculationService
    {
        void Init();

        void DeInit();

        ResultCollection Calculate(IResult input);

        ResultCollection Calculate(ResultCollection input);

        ResultCollection Reset(ulong identifier);

        ResultCollection NewGroupStarted(GroupInfoBase groupInfo, ulong identifier);

        void StartCalculate(IResult input);

        void StartCalculate(ResultCollection input);

        event ResultAvailableEventHandler ResultAvailable;

        event CalculationCalculatedEventHandler CalculationCalculated;
    }
}
