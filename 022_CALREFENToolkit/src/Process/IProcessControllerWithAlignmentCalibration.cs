using CALREFEN.Data;

namespace CALREFEN.Toolkit.Process
{
    /// <summary>
    /// A process controller whose measurement units can be alignment calibrated; the control provider
    /// hands these calls on to it.
    /// </summary>
    public interface IProcessControllerWithAlignmentCalibration : IProcessController
    {
        AlignmentCalibrationInfo GetAlignmentCalibrationInfo(string measurementUnitName);

        void ExecuteAlignmentCalibration();
    }
}
