/*
 * Transmission measurement unit for the A10 transmission role. After the inherited pre-init it
 * runs the shared A10 transmission checks, which also decide whether transmission values are
 * square-rooted.
 */
using CALREFEN.Composables;

namespace CALREFEN.Driver.MeasurementUnits
{
    [ComposableType(ComposableKind.MeasurementUnit, "Garmerio OFR A10 T",
        "PelbeVel OFR A10 Transmission Unit",
        CompatibleNames = new[] {"Garmerio OFR A10 T", "PelbeVel OFR A10 T"})]
    public class GarmerioOfrA10TMeasurementUnit : GarmerioTransmissionMeasurementUnit, IOfrA10Transmission, IOfrA10
    {
        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();
            this.UnitT_PreSubcomponentInit();
        }
    }
}
