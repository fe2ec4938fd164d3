/*
 * Pattern-driven axis operation: SetPattern reports acceptance as bool, Execute runs it, and
 * events signal finished moves and patterns.
 */
using CALREFEN.Driver.Data.PositioningSystem;
using CALREFEN.Driver.Data.Positioning;

namespace CALREFEN.Driver
{
    public interface IAutomaticAxisOperation
    {
        Pattern Pattern { get; }
        bool SetPattern(Pattern pattern);
        void Execute();

        event PatternFinishedEventHandler PatternFinished;
        event MoveFinishedEventHandler MoveFinished;
    }

}
