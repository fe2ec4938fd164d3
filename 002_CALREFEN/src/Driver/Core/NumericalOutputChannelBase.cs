/*
 * Abstract base for numeric output channels on a duplex channel carrying double values; it reports
 * its parameters with the third argument false and the fourth true exactly when the channel cannot
 * read, and leaves a settable measurement type to derived classes.
 */
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Data;

namespace CALREFEN.Driver.Core
{
    public abstract class NumericalOutputChannelBase : DuplexMeasurementChannelBase<double, NumericalChannelData>,
                                                      INumericalOutputChannel
    {
        #region public methods

        public NumericalChannelParameter GetNumericalChannelParameter()
        {
            return new NumericalChannelParameter(
                Name,
                IsInitialized,
                false,
                !CanRead,
                MeasurementType,
                ExtendedChannelType.None);
        }

        public abstract NumericalMeasurementType MeasurementType { get; set; }

        #endregion public methods
    }
}
