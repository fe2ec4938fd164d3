/*
 * Exposes the nonlinearity fields of a module's compensation info as the coefficients and degree
 * of the 3S parameter interface.
 */
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Compensation.Nonlinear3S;

namespace CALREFEN.Driver.Spectrometer.Compensation.Wrapper
{
    public class CompensationInfoNonlinear3SParameter : INonlinear3SParameter
    {
        private readonly ModuleCompensationInfo _moduleInfo;

        public CompensationInfoNonlinear3SParameter(ModuleCompensationInfo moduleInfo)
        {
            _moduleInfo = moduleInfo;
        }

        public double[][] Coefficients
        {
            // The value is read on each access; the cast throws InvalidCastException unless the
            // stored fields are a jagged double array.
            get { return (double[][]) _moduleInfo.InfoNonlinearity.AdaptedCompensationFields; }
        }

        public int Degree
        {
            get { return _moduleInfo.InfoNonlinearity.Grad3S; }
        }
    }
}
