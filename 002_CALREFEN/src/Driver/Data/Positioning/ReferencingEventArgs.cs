/*
 * Reports the outcome of a referencing run: the reference position, whether it succeeded and the
 * elapsed time, all set by the constructor and changeable only by subclasses.
 */
using System;

namespace CALREFEN.Driver.Data.Positioning
{
    public class ReferencingEventArgs : EventArgs
    {
        public ReferencingEventArgs(double referencePosition, bool succeeded, TimeSpan timeEllapsed)
        {
            ReferencePosition = referencePosition;
            Succeeded = succeeded;
            TimeEllapsed = timeEllapsed;
        }

        public TimeSpan TimeEllapsed { get; protected set; }

        public double ReferencePosition { get; protected set; }

        public bool Succeeded { get; protected set; }
    }
}
