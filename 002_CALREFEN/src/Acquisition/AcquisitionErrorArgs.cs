/*
 * Carries the exception from a failed acquisition tick to AcquisitionError event handlers.
 */
using System;

namespace CALREFEN.Acquisition
{
    public class AcquisitionErrorArgs : EventArgs
    {
        public Exception Exception { get; }

        public AcquisitionErrorArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
