namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// Plain option bag read when the measurement unit is populated. Every flag defaults to false
    /// except ConnectionType and UseDio, so a device sets only what differs.
    /// </summary>
    public class CentaurusCreationFlags
    {
        /// <summary>
        /// Virtual target reference, calibrating module returns MAX reference for each X (for test purpose mostly) 
        /// </summary>
        public bool InternalMaximumReferenceSupport;
        /// <summary>
        /// Selects TR measurement unit instead of ABS
        /// </summary>
        public bool IsTransmission;

        /// <summary>
        /// Spectrometer has ext. lamp (UV)
        /// </summary>
        public bool SupportsExternLamp;
        /// <summary>
        /// Spectrometer has tilt mirror
        /// </summary>
        public bool TiltMirror;

        /// <summary>
        /// Garmerio SS
        /// </summary>
        public bool IsGarmerioSS;
        /// <summary>
        /// CzCAN opto module is controled by DIO-6 board instead of CAN. Usefull for SB only.
        /// </summary>
        public bool SeparateDioBoard;

        /// <summary>
        /// Spectrometer has VC
        /// </summary>
        public bool HasOssMotor;
        /// <summary>
        /// Sample shield is always ON
        /// </summary>
        public bool IsLampAlwaysOn;
        /// <summary>
        /// Spectrometer has A-10 covers
        /// </summary>
        public bool HasA10;
        /// <summary>
        /// If 5 then there are 5 relays on DIO board instead od default 2 relays. Useful to switch lamps to position different than sample/ref
        /// </summary>
        public uint ForcedDioLength;
        /// <summary>
        /// Useful if slit bus sends only "M" - move command. In this case 32 bit framewrok only moves sens and smears
        /// </summary>
        public bool Mcs732;
        /// <summary>
        /// Combined lamps / mux in one DIO module insetad od two different modules
        /// </summary>
        public bool IsCombinedMuxLamp;
        /// <summary>
        /// VIS/NIR Combined lamps / mux in one DIO, select type of lamp on combined dio BOARD based on the wavelength rather that target module and link state
        /// </summary>
        public bool UseLedOfCombinedMuxLamp;

        /// <summary>
        /// Aura WinExt.
        /// </summary>
        public bool IsAuraHandheld;
        /// <summary>
        /// LCS basically
        /// </summary>
        public bool IsLcs;

        /// <summary>
        /// Defaults to USB; devices copy their own connection type in, so this default applies only
        /// when the flags are built elsewhere.
        /// </summary>
        public DeviceConnectionType ConnectionType = DeviceConnectionType.Usb;
        /// <summary>
        /// Use DIO or let ME to control lamps
        /// </summary>
        public bool UseDio = true;

        /// <summary>
        /// Clock dds written by PC
        /// </summary>
        public bool HasClh711;
    }
}
