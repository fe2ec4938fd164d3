/*
 * Declares the handler signatures for acquired data, single-unit errors and parallel-acquisition
 * errors.
 */
namespace CALREFEN.Acquisition
{
    public delegate void DataAcquired(object sender, DataAcquiredArgs args);
    public delegate void AcquisitionError(object sender, AcquisitionErrorArgs args);
    public delegate void ParallelAcquisitionError(object sender, ParallelAcquisitionErrorArgs args);
}
