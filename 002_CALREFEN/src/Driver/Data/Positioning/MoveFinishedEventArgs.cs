/*
 * Tells handlers which Move ended and whether it succeeded; the private setters mean only the
 * constructor assigns either value.
 */
using System;

using CALREFEN.Driver.Data.PositioningSystem;

namespace CALREFEN.Driver.Data.Positioning
{
    public class MoveFinishedEventArgs : EventArgs
    {
        public MoveFinishedEventArgs(Move move, bool succeeded)
        {
            Move = move;
            Succeeded = succeeded;
        }

        public Move Move { get; private set; }

        public bool Succeeded { get; private set; }
    }
}
