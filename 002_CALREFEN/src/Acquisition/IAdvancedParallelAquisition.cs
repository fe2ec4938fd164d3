/*
 * Extends IParallelAquisition so callers can pause, resume or remove chosen measurement units;
 * PauseAcquisition returns an int whose meaning the interface does not state.
 */
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Acquisition
{
    public interface IAdvancedParallelAquisition : IParallelAquisition
    {
        int PauseAcquisition(params IMeasurementUnit[] measurementUnits);
        void RemoveMeasurementUnits(params IMeasurementUnit[] measurementUnits);
        void ResumeAcquisition(params IMeasurementUnit[] measurementUnits);
    }

}
