/*
 * Exposes the revision pixel indices of a module's compensation info, read from it on each access.
 */
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Compensation.RevisionPixel;

namespace CALREFEN.Driver.Spectrometer.Compensation.Wrapper
{
    public class CompensationInfoRevisionPixelParameter : IRevisionPixelParameter
    {
        private readonly ModuleCompensationInfo _moduleInfo;

        public CompensationInfoRevisionPixelParameter(ModuleCompensationInfo moduleInfo)
        {
            _moduleInfo = moduleInfo;
        }

        public uint[] Pixels
        {
            get { return _moduleInfo.RevisionPixels; }
        }
    }
}
