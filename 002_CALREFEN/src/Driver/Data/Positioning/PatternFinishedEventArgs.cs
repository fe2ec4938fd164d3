/*
 * Tells handlers which Pattern finished and whether it succeeded; the private setters mean only
 * the constructor assigns either value.
 */
using System;

using CALREFEN.Driver.Data.PositioningSystem;

namespace CALREFEN.Driver.Data.Positioning
{
    public class PatternFinishedEventArgs : EventArgs
    {
        public PatternFinishedEventArgs(Pattern pattern, bool succeeded)
        {
            Pattern = pattern;
            Succeeded = succeeded;
        }

        public Pattern Pattern { get; private set; }

        public bool Succeeded { get; private set; }
    }
}
