/*
 * Holds a Pattern, accepted through SetPattern's bool result, and runs it with Execute or
 * ExecuteAsync.
 */
using CALREFEN.Driver.Data.PositioningSystem;

namespace CALREFEN.Driver
{
    public interface IAutomaticPositioningOperation
    {
        Pattern Pattern { get; }
        bool SetPattern(Pattern pattern);
        void Execute();
        void ExecuteAsync();
    }

}
