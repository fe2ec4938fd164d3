/*
 * Defines the NAGY device variant whose PROFIBUS traffic goes through a Hilscher interface, which
 * CreateChildComponents creates as its hardware child.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver;
using CALREFEN.Driver.Collections;
using CALREFEN.Driver.Hilscher;

namespace CALREFEN.Driver.Nagy
{
    [ComposableType(ComposableKind.Device, "Resistance.NAGYHilscher", "Resistance.NAGY.NAGYHilscher")]
    public class NagyHilscherDevice : NagyProfibusDeviceBase
    {
        public override void CreateChildComponents()
        {
            CreateChildren(new HilscherProfibusInterface());
        }
    }
}
