namespace CALREFEN.Driver.Callalia
{
    internal class DriverComposableFactory
    {
        /// <summary>
        /// Every type name below is built from this prefix, so changing it renames all of them. The
        /// trailing space gives "CALLALIA Module" rather than "TEC5Module".
        /// </summary>
        private const string Prefix = "CALLALIA ";

        public const string SpectrometerTec5ModuleType = Prefix + "Module";

        public const string SpectrometerTec5LampType = Prefix + "Lamp";

        public const string SpectrometerTec5FrameTypeUsb = Prefix + "Frame USB";

        public const string SpectrometerTec5FrameTypeUsbLegacy = Prefix + "Frame USB Legacy";

        public const string SpectrometerTec5FrameTypeEthernet = Prefix + "Frame Ethernet";

        public const string SpectrometerTec5FrameTypePci = Prefix + "Frame PCI";

        public const string SpectrometerTec5FrameTypePciLegacy = Prefix + "Frame PCI Legacy";

        public const string SpectrometerTec5DigInType = Prefix + "Digital In";

        public const string SpectrometerTec5DigOutType = Prefix + "Digital Out";

        public const string SpectrometerTec5FlashLampType = Prefix + "Flash Lamp";
    }
}
