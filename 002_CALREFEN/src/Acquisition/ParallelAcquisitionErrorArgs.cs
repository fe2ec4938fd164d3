/*
 * Carries the exceptions from one parallel acquisition to error handlers, keyed by the measurement
 * unit that raised each one.
 */
using CALREFEN.Driver;
using System;
using System.Collections.Generic;

namespace CALREFEN.Acquisition
{
    public class ParallelAcquisitionErrorArgs: EventArgs
    {
        public Dictionary<IMeasurementUnit, Exception> ExceptionByUnit { get; }
        public ParallelAcquisitionErrorArgs(Dictionary<IMeasurementUnit, Exception> exceptionByUnit)
        {
            this.ExceptionByUnit = exceptionByUnit;
        }
    }
}
