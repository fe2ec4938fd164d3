/*
 * Declares an AMS-channel variant of the Beckhoff bus link that also answers to the older
 * BeckhoffBuslinkInterface type name. It gives the base class only a localized display name and
 * the AMS channel type. Each bus-status member throws NotSupportedException, so any caller that
 * reads or checks bus status through this link fails.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Beckhoff
{
    [ComposableType(ComposableKind.BusInterface, "BeckhoffAmsLink", "Beckhoff AMS link",
        CompatibleNames = new[] {"BeckhoffBuslinkInterface"})]
    public class BeckhoffAmsLink : BeckhoffBuslinkBase
    {
        public override string GenericRootName => "Beckhoff AMS link".Localize();

        protected override BusChannelType BusChannelType => BusChannelType.Ams;

        public override LocalizableText GetBusErrorMessage(int busStatus)
        {
            throw new NotSupportedException();
        }

        public override bool ShouldShowErrorMessage(int busStatus)
        {
            throw new NotSupportedException();
        }

        public override bool CheckBusIsAvailable(int busStatus)
        {
            throw new NotSupportedException();
        }

        protected override void ReadBusStatus(object unused)
        {
            throw new NotSupportedException();
        }
    }
}
