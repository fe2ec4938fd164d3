/*
 * Reflection measurement unit for the A10 reflection role. It keeps the inherited reflection unit
 * behaviour, then runs the shared A10 reflection checks and fixed-distance reset after the base
 * pre-init.
 */
using CALREFEN.Composables;

namespace CALREFEN.Driver.MeasurementUnits
{
    [ComposableType(ComposableKind.MeasurementUnit, "Garmerio OFR A10 R",
        "PelbeVel OFR A10 Reflection Unit",
        CompatibleNames = new[] {"Garmerio OFR A10 R", "PelbeVel OFR A10 R"})]
    public class GarmerioOfrA10RMeasurementUnit : GarmerioReflectionMeasurementUnit, IOfrA10Reflection, IOfrA10
    {
        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();
            this.UnitR_PreSubcomponentInit();
        }
    }
}
