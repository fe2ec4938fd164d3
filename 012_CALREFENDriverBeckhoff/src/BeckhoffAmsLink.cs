using CALREFEN.Babel;
using CALREFEN.Composables;


namespace CALREFEN.Driver.Beckhoff
{
    [ComposableType(ComposableKind.Component, "BeckhoffAmsLink", "Beckhoff AMS link")]
    public class BeckhoffAmsLink : BeckhoffBuslinkBase
    {
        public override string GenericRootName
        {
            get { return "Beckhoff AMS link".Localize(); }
        }

        protected override BusChannelType BusChannelType
        {
            get
            {
                // This link reports no bus channel type; only its root name differs from the base
                // link.
                return BusChannelType.None;
            }
        }
    }
}
