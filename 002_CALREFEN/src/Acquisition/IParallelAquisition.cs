/*
 * Declares acquisition from several measurement units at once: start with delay, interval and
 * units, stop, and events for data and errors.
 */
using System;
using CALREFEN.Driver;

namespace CALREFEN.Acquisition
{
    public interface IParallelAquisition
    {
        event DataAcquired DataAcquired;
        event ParallelAcquisitionError AcquisitionError;

        void StartAcquisition(TimeSpan initialDelay, TimeSpan interval, params IMeasurementUnit[] measurementUnits);
        void StopAcquisition();
    }
}
