/*
 * Reflection measurement unit for the A10 reflection role. After base pre-init it applies the
 * shared A10 reflection checks, so their fixed-distance reset overrides any base values.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MeasurementUnits
{
    [ComposableType(ComposableKind.MeasurementUnit, "OFR A10 R")]
    public class OfrA10RMeasurementUnit : ReflectionMeasurementUnit, IOfrA10Reflection, IOfrA10
    {
        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();
            this.UnitR_PreSubcomponentInit();
        }
    }
}
