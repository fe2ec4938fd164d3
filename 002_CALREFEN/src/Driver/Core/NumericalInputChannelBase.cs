/*
 * Abstract base for numeric input channels: it reports the channel as a NumericalChannelParameter
 * and builds its display name from the generic root name, a name root, an optional sort number and
 * the composable name appendix. Derived classes supply the measurement type.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Data;

namespace CALREFEN.Driver.Core
{
    /// <summary>
    /// Base class for measurement channels
    /// </summary>
    public abstract class NumericalInputChannelBase : MeasurementChannelBase<NumericalChannelData>,
                                                      INumericalInputChannel
    {
        public NumericalChannelParameter GetNumericalChannelParameter()
        {
            // Differs from the output channel base only in the third and fourth arguments, fixed
            // here to true and false.
            return new NumericalChannelParameter(
                Name,
                IsInitialized,
                true,
                false,
                MeasurementType,
                ExtendedChannelType.None);
        }

        public abstract NumericalMeasurementType MeasurementType { get; }

        public override string GenerateName(
            IComposable parent,
            string nameRoot,
            int sortNumber)
        {
            string root = GenericRootName;
            // A sort number of zero or less is left out: root "Temp" with nameRoot "Sensor" gives
            // "Temp Sensor" for 0 and "Temp Sensor 2" for 2; parent is not used.
            string name = sortNumber <= 0
                              ? $"{root} {nameRoot}"
                              : $"{root} {nameRoot} {sortNumber}";
            // A null appendix adds nothing to the name.
            string nameAppendix = ((IComposable)this).GenericNameAppendix ?? string.Empty;
            return name + nameAppendix;
        }
    }
}
