namespace RalsaRo.CAN.Messages
{
    /// <summary>
    /// Source addresses of the bus members on the RalsaRo link.
    /// </summary>
    public static class CanMessage
    {
        public static class DeviceId
        {
            /// <summary>
            /// The RalsaRo CAN controller, which sends from the default source address of
            /// MessageFactoryConfiguration.
            /// </summary>
            public const byte Controller = 0xAF;
        }
    }
}
