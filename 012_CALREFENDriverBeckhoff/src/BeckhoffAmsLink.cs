/*
 * Registers the Beckhoff AMS link as a composable component that reports a localized root name and
 * the bus channel type None. Each of its four bus status overrides throws NotSupportedException,
 * so callers must not ask this type for bus status, error messages or availability.
 */
using System;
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
                return BusChannelType.None;
            }
        }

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
