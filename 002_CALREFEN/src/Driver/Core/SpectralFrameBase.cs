/*
 * Abstract base for spectrometer frames with an overridable, empty ResetHardware; its init-error
 * time starts ten hours back, so a three-second gap measured from it has already passed at
 * construction.
 */
using System;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Core
{
    public abstract class SpectralFrameBase : ParameterizableBase
    {
        protected SpectralFrameBase()
        {
        }

        protected DateTime _timeOfLastInitError = CalrefenDateTime.UtcNow - new TimeSpan(10, 0, 0);
        protected TimeSpan _timeBetweenTwoInits = new TimeSpan(0, 0, 0, 3);

        public virtual void ResetHardware()
        {
        }
    }
}
