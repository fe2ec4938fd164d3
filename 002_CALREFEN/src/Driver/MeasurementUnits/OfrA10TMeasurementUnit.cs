/*
 * Transmission measurement unit for the A10 transmission role. It adds the shared A10 transmission
 * checks and square-root setting after base pre-init.
 */
using CALREFEN.Composables;

namespace CALREFEN.Driver.MeasurementUnits
{
    [ComposableType(ComposableKind.MeasurementUnit, "OFR A10 T")]
    public class OfrA10TMeasurementUnit : TransmissionMeasurementUnit, IOfrA10Transmission, IOfrA10
    {
        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();
            this.UnitT_PreSubcomponentInit();
        }
    }
}
