/*
 * Holds the fixed tables that turn raw descriptor identifiers into readable names for the SolvoTia
 * driver. A 16-bit descriptor type ID is looked up in DescriptorTypeLookup to get a type name. An
 * 8-bit entry ID is looked up either in DescriptorEntryCommonLookup, which applies to every type,
 * or in the per-type table that DescriptorEntrySpecialLookup returns for that type ID. The name
 * strings live in nested classes of static fields, and the dictionaries take those string
 * references once, when the outer class is initialized, so reassigning a name field later does not
 * change a dictionary value. DescriptorPropertyNames holds ready-made property addresses in the
 * bracketed form that starts with a Prefix letter.
 */
using System;
using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants
{
    /// <summary>
    /// Everything here is static: the nested classes group constants and names, and the three
    /// dictionaries are built by the outer class's static initializer. They keep their contents
    /// unless some caller adds to or changes them.
    /// </summary>
    public class DescriptorDefinitions
    {
        /// <summary>
        /// Values of the lock byte sent with LockDescriptorCmd: the descriptors are writable only while
        /// locked by this client.
        /// </summary>
        public class Lock
        {
            public const byte NotLocked = 0;
            public const byte Locked = 1;
        }

        /// <summary>
        /// First letter of a property address "[X:id:entry]": N for not changeable, P for a changeable
        /// device property, D for a descriptor entry (see DescriptorConverter and DevicePropertyConverter).
        /// </summary>
        public class Prefix
        {
            public const char NotChangeable = 'N';
            public const char DeviceProperty = 'P';
            public const char Descriptor = 'D';
        }

        /// <summary>
        /// Display names for descriptor types, used as the values of DescriptorTypeLookup. Several
        /// contain spaces or a hyphen, so they are labels rather than identifiers, and any
        /// comparison with other text must use the exact spelling, including "Spektrometer".
        /// </summary>
        public class DescriptorTypeNames
        {
            public static string Device = "Device";
            public static string UART = "UART";
            public static string CAN = "CAN";
            public static string USB = "USB";
            public static string EthernetInterface = "Ethernet Interface";
            public static string EthernetPort = "Ethernet Port";
            public static string Firmware = "Firmware";
            public static string SpektrometerController = "Spektrometer Controller";
            public static string SpektrometerModule = "Spektrometer Module";
            public static string DigitalIO = "Digital-IO";
            public static string Motor = "Motor";
            public static string OssMotor = "OSS Motor";
            public static string OperationTimeCounter = "OperationTimeCounter";
            public static string OfrSettings = "Ofr Settings";

            /// <summary>
            /// Lamp is the value for two type IDs, 0x1300 and 0x1750, so a reverse lookup from this
            /// name to an ID is ambiguous. The two IDs also have different entry tables in
            /// DescriptorEntrySpecialLookup.
            /// </summary>
            public static string Lamp = "Lamp";
            /// <summary>
            /// Peltier (0x1400) and LampGarmerio (0x1600) have a type ID but no table in
            /// DescriptorEntrySpecialLookup, so only the common entry names resolve for them.
            /// </summary>
            public static string Peltier = "Peltier Module";
            public static string Garmerio = "Garmerio";
            public static string LampGarmerio = "Lamp Garmerio";

            /// <summary>
            /// Operation Behaviour is type 0x0070. Its entry table reuses the lamp names
            /// LampAddress and LampDeviceId, plus Version.
            /// </summary>
            public static string OperationBehaviour = "Operation Behaviour";
        };

        /// <summary>
        /// Maps a descriptor type ID to its display name. The IDs are not contiguous, so a caller
        /// should use TryGetValue or ContainsKey; the indexer throws KeyNotFoundException for an
        /// absent ID. One such ID is 0x1B00, which has an entry table in
        /// DescriptorEntrySpecialLookup but no name here.
        /// </summary>
        public static Dictionary<ushort, string> DescriptorTypeLookup = new Dictionary<ushort, string>()
        {
            { 0x0001, DescriptorTypeNames.Device},
            { 0x0030, DescriptorTypeNames.UART},
            { 0x0040, DescriptorTypeNames.CAN},
            { 0x0050, DescriptorTypeNames.USB},
            { 0x0060, DescriptorTypeNames.EthernetInterface},
            { 0x0061, DescriptorTypeNames.EthernetPort},
            { 0x0070, DescriptorTypeNames.OperationBehaviour},
            { 0x015F, DescriptorTypeNames.Motor},
            { 0x1000, DescriptorTypeNames.Firmware},
            { 0x1100, DescriptorTypeNames.SpektrometerController},
            { 0x1110, DescriptorTypeNames.SpektrometerModule},
            { 0x1200, DescriptorTypeNames.DigitalIO},
            { 0x1300, DescriptorTypeNames.Lamp},
            { 0x1400, DescriptorTypeNames.Peltier},
            { 0x1500, DescriptorTypeNames.Garmerio},
            { 0x1600, DescriptorTypeNames.LampGarmerio},
            { 0x1750, DescriptorTypeNames.Lamp},
            { 0x1800, DescriptorTypeNames.OssMotor},
            { 0x1900, DescriptorTypeNames.OperationTimeCounter},
            { 0x1A00, DescriptorTypeNames.OfrSettings}
        };

        /// <summary>
        /// Entry names shared across descriptor types. Most are values of
        /// DescriptorEntryCommonLookup, while ProductName and CanAddress appear only in the device
        /// table (type 0x0001). There they take the IDs that Name (0x01) and DeviceId (0x04) have
        /// in the common table.
        /// </summary>
        public class DescriptorEntryCommonNames
        {
            public static string Name = "Name";
            public static string ProductName = "Product name";
            public static string DescriptorId = "Descriptor ID";
            public static string DescriptorTypeId = "Descriptor Type ID";
            public static string CanAddress = "CAN address";
            public static string DeviceId = "Device ID";
            public static string SubDevices = "Sub Devices";
            public static string ParentId = "Parent ID";
            
            /// <summary>
            /// MagicNumber and Checksum sit at entry IDs 0xFD and 0xFE, at the top of the byte
            /// range. That keeps them apart from the low common IDs 0x01 to 0x06 and from most
            /// type-specific IDs, which start at 0x10 or higher.
            /// </summary>
            public static string MagicNumber = "Magic Number";
            public static string Checksum = "Checksum";
        }

        /// <summary>
        /// Names for entries whose meaning depends on the descriptor type. One name can serve
        /// several types at different entry IDs. For example, PortNum is 0x11 for UART, CAN and
        /// USB, while SerialNumber is 0x12 in the device table but 0x14 in the USB table.
        /// </summary>
        public class DescriptorEntrySpecialNames
        {
            /// <summary>
            /// The device table (type 0x0001) uses entries 0x10 to 0x1E for names from this group,
            /// but not in declaration order: DeviceRevision is 0x13 and FirmwareBundleVersion is
            /// 0x14.
            /// </summary>
            public static string ValidAppExists = "ValidAppExists";
            public static string StartApplication = "StartApplication";
            public static string SerialNumber = "SerialNumber";
   
            public static string DeviceType = "DeviceType";  
            public static string DeviceNameA = "DeviceNameA";
            public static string DeviceNameB = "DeviceNameB";
            public static string ProductRevision = "ProductRevision";
            public static string RouterStrategy = "RouterStrategy";
            public static string CRC32Check = "CRC32Check";
            public static string SAPNumber = "SAPNumber";
            public static string HwRevision = "HwRevision";
            /// <summary>
            /// From here some values become phrases with spaces, and the text can differ from the
            /// field name: DeviceRevision displays as "Electronic revision".
            /// </summary>
            public static string FirmwareBundleVersion = "Firmware bundle version";
            public static string FirmwareBundleInfo = "Firmware bundle info";
            public static string DeviceRevision = "Electronic revision";
            public static string BootloaderVersion = "Bootloader version";
            public static string ApplicationVersion = "Application version";

            /// <summary>
            /// Enabled is entry 0x10 in the UART, CAN, USB, Ethernet, firmware, spectrometer,
            /// digital IO and Garmerio tables. In the other tables 0x10 holds Active, LampActive,
            /// LampAddress, ValidAppExists or a literal "Enabled" string, or nothing at all.
            /// </summary>
            public static string Enabled = "Enabled";
          
            /// <summary>
            /// PortNum is 0x11 for UART, CAN and USB. The Ethernet Port table uses the separate
            /// name Port at 0x11.
            /// </summary>
            public static string PortNum = "PortNum";
            public static string Bitrate = "Bitrate";
            
            /// <summary>
            /// DataBits, StopBits and Parity appear only in the UART table, at 0x13 to 0x15.
            /// </summary>
            public static string DataBits = "DataBits";
            public static string StopBits = "StopBits";
            public static string Parity = "Parity";
            /// <summary>
            /// MaxBytesPerFrame is entry 0x16 for UART, 0x15 for USB and 0x12 for Ethernet Port, so
            /// the entry ID alone does not identify it without the type ID.
            /// </summary>
            public static string MaxBytesPerFrame = "MaxBytesPerFrame";
      
            /// <summary>
            /// Used by the USB table at 0x12, 0x13 and 0x16.
            /// </summary>
            public static string VendorID = "VendorID";
            public static string ProductID = "ProductID";
            public static string NameExtension = "NameExtension";

            /// <summary>
            /// Protocol through SecondaryDNSAddress fill entries 0x11 to 0x19 of the Ethernet
            /// Interface table (type 0x0060).
            /// </summary>
            public static string Protocol = "Protocol";
            public static string IPAddress = "IPAddress";
            public static string SubnetMask = "SubnetMask";
            public static string Gateway = "Gateway";
            /// <summary>
            /// The MAC address is split over two entries, 0x15 for the low bytes and 0x16 for the
            /// high bytes, so reading or writing a full address involves both entries.
            /// </summary>
            public static string MACAddressLowBytes = "MACAddressLowBytes";
            public static string MACAddressHighBytes = "MACAddressHighBytes";
            public static string HostName = "HostName";
            public static string PrimaryDNSAddress = "PrimaryDNSAddress";
            public static string SecondaryDNSAddress = "SecondaryDNSAddress";
            public static string Port = "Port";
            /// <summary>
            /// Version is 0x12 in the Operation Behaviour table and 0x11 in the Firmware table.
            /// Date appears only in Firmware, at 0x12.
            /// </summary>
            public static string Version = "Version";
            public static string Date = "Date";

            /// <summary>
            /// These six fill entries 0x11 to 0x16 of the spectrometer module table (type 0x1110).
            /// </summary>
            public static string PixelClockBaseHz = "PixelClockBaseHz";
            public static string IntTimeBaseUs = "IntTimeBaseUs";
            public static string CycleInterval = "CycleInterval";
            public static string CycleCount = "CycleCount";
            public static string CalibrationDataMode = "CalibrationDataMode";
            public static string ResultType = "ResultType";

            /// <summary>
            /// These two and the Lcs names below fill entries 0x11 to 0x16 of the spectrometer
            /// controller table (type 0x1100). LcsResultType's text "Result type" differs from
            /// ResultType's only by a space and letter case, so a match that ignores case and
            /// spaces would confuse them.
            /// </summary>
            public static string ChannelChangeEnabled = "Channel change enabled";
            public static string DistanceSensorAvailable = "Distance sensor available";

            public static string LcsResultType = "Result type";
            public static string LcsInterpolStart = "Interpolation start";
            public static string LcsInterpolEnd = "Interpolation end";
            public static string LcsInterpolStepwidth = "Interpolation step width";

            /// <summary>
            /// LampAddress is used only by the Operation Behaviour table, at 0x10. The other lamp
            /// names fill entries 0x10 to 0x18 of the type 0x1300 table, and LampDeviceId is also
            /// entry 0x11 of the Operation Behaviour table.
            /// </summary>
            public static string LampAddress = "Lamp address";
            /// <summary>
            /// Several of these texts carry a value hint or unit, such as "(0:disabled)" or "in
            /// mV". The hint is part of the name string, so code that matches entry names must
            /// include it.
            /// </summary>
            public static string LampActive = "Active (0:disabled)";
            public static string LampDeviceId = "Default Device ID";
            public static string LampState = "Default lamp state (0:off)";
            public static string LampDefaultSetPoint1 = "Target voltage channel 1 in mV";
            public static string LampDefaultSetPoint2 = "Target voltage channel 2 in mV";
            /// <summary>
            /// In the type 0x1300 table, MaximumLifeTime is 0x15 and OverCurrentProtectionEnable is
            /// 0x16. InactivityTimeoutEnabled (0x17) sits next to its duration InactivityTimeout
            /// (0x18).
            /// </summary>
            public static string MaximumLifeTime = "Maximum life time in hours";
            public static string OverCurrentProtectionEnable = "Over Current Protection Enable";
            public static string InactivityTimeoutEnabled = "Inactivity timeout enabled";
            public static string InactivityTimeout = "Inactivity timeout in seconds";

            /// <summary>
            /// These names occupy the odd entry IDs 0x81, 0x83, 0x85 and 0x87 of the type 0x015F
            /// table. The even IDs between them have no name there.
            /// </summary>
            public static string MotorPos1 = "Position 1 (1432)"; 
            public static string MotorPos2 = "Position 2 (1432)"; 
            public static string MotorPos3 = "Position 3 (1432)"; 
            public static string MotorPos4 = "Position 4 (1432)";

            /// <summary>
            /// The Opto names fill entries 0x11 to 0x1F of the Garmerio table (type 0x1500) in the
            /// order listed here, after Enabled at 0x10. Short texts such as "Mode", "Delay" and
            /// "Step" are meaningful only together with that type ID.
            /// </summary>
            public static string OptoDarkEvery = "Dark every";
            public static string OptoDelay = "Delay";
            public static string OptoFloatingReference = "Floating reference";
            public static string OptoLevelDifference = "Level difference";
            public static string OptoMeasBoxHeight = "Measbox height";
            public static string OptoMeasBoxWidth = "Measbox width";
            public static string OptoMode = "Mode";
            public static string OptoMonitorPixel = "Monitor pixel";
            public static string OptoNumberOfSteps = "Number of steps";
            public static string OptoPixelWidth = "Pixel width";
            public static string OptoSafety = "Safety";
            public static string OptoStep = "Step";
            public static string OptoMasterModule = "Master module";
            public static string OptoDarkSignal = "Dark signal";
            public static string OptoWhiteSignal = "White signal";

            /// <summary>
            /// Entries 0x11 and 0x12 of the digital IO table (type 0x1200).
            /// </summary>
            public static string InputPorts = "Input ports";
            public static string OutputPorts = "Output ports";
        }

        /// <summary>
        /// Entry names valid for every descriptor type. A name is found either here or in the
        /// type's table from DescriptorEntrySpecialLookup. IDs 0x01 and 0x04 occur both here and in
        /// the device table, so for type 0x0001 the name depends on which table a caller checks
        /// first.
        /// </summary>
        public static Dictionary<byte, string> DescriptorEntryCommonLookup = new Dictionary<byte, string>()
        {
            {0x01, DescriptorEntryCommonNames.Name},
            {0x02, DescriptorEntryCommonNames.DescriptorId},
            {0x03, DescriptorEntryCommonNames.DescriptorTypeId },
            { 0x04, DescriptorEntryCommonNames.DeviceId },
            { 0x05, DescriptorEntryCommonNames.SubDevices },
            { 0x06, DescriptorEntryCommonNames.ParentId },
            { 0xFD, DescriptorEntryCommonNames.MagicNumber },
            { 0xFE, DescriptorEntryCommonNames.Checksum }
        };

        /// <summary>
        /// The outer key is a descriptor type ID as in DescriptorTypeLookup, and the inner key is
        /// an entry ID; a lookup can miss at either level, for example type 0x0040 has no entry
        /// 0x13. From 0x1750 on, the names are inline literals, so editing a field of
        /// DescriptorEntrySpecialNames does not change them. In the 0x1800 table, Motor 2 repeats
        /// the Motor 1 layout shifted by 0x17: Auto Init moves from 0x13 to 0x2A, positions 0 to 9
        /// from 0x1B–0x24 to 0x32–0x3B, and increments per rotation from 0x29 to 0x40.
        /// </summary>
        public static Dictionary<ushort, Dictionary<byte, string>> DescriptorEntrySpecialLookup = new Dictionary<ushort, Dictionary<byte, string>>()
        {
            { 0x0001, new Dictionary<byte, string>()
                {
                    { 0x01, DescriptorEntryCommonNames.ProductName},
                    { 0x04, DescriptorEntryCommonNames.CanAddress },
                    { 0x10, DescriptorEntrySpecialNames.ValidAppExists },
                    { 0x11, DescriptorEntrySpecialNames.StartApplication },
                    { 0x12, DescriptorEntrySpecialNames.SerialNumber },
                    { 0x13, DescriptorEntrySpecialNames.DeviceRevision },
                    { 0x14, DescriptorEntrySpecialNames.FirmwareBundleVersion },
                    { 0x15, DescriptorEntrySpecialNames.DeviceNameA },
                    { 0x16, DescriptorEntrySpecialNames.DeviceNameB },
                    { 0x17, DescriptorEntrySpecialNames.ProductRevision },
                    { 0x18, DescriptorEntrySpecialNames.RouterStrategy },
                    { 0x19, DescriptorEntrySpecialNames.CRC32Check },
                    { 0x1A, DescriptorEntrySpecialNames.SAPNumber },
                    { 0x1B, DescriptorEntrySpecialNames.FirmwareBundleInfo },
                    { 0x1C, DescriptorEntrySpecialNames.HwRevision },
                    { 0x1D, DescriptorEntrySpecialNames.BootloaderVersion },
                    { 0x1E, DescriptorEntrySpecialNames.ApplicationVersion },
                }
            },
            { 0x0030, new Dictionary<byte, string>()
                {
                    { 0x10, DescriptorEntrySpecialNames.Enabled },
                    { 0x11, DescriptorEntrySpecialNames.PortNum },
                    { 0x12, DescriptorEntrySpecialNames.Bitrate },
                    { 0x13, DescriptorEntrySpecialNames.DataBits },
                    { 0x14, DescriptorEntrySpecialNames.StopBits },
                    { 0x15, DescriptorEntrySpecialNames.Parity },
                    { 0x16, DescriptorEntrySpecialNames.MaxBytesPerFrame },
                }
            },

            { 0x0040, new Dictionary<byte, string>()
                {
                    { 0x10, DescriptorEntrySpecialNames.Enabled },
                    { 0x11, DescriptorEntrySpecialNames.PortNum },
                    { 0x12, DescriptorEntrySpecialNames.Bitrate },
                }
            },

            { 0x0050, new Dictionary<byte, string>()
                {
                    { 0x10, DescriptorEntrySpecialNames.Enabled },
                    { 0x11, DescriptorEntrySpecialNames.PortNum },
                    { 0x12, DescriptorEntrySpecialNames.VendorID },
                    { 0x13, DescriptorEntrySpecialNames.ProductID },
                    { 0x14, DescriptorEntrySpecialNames.SerialNumber },
                    { 0x15, DescriptorEntrySpecialNames.MaxBytesPerFrame },
                    { 0x16, DescriptorEntrySpecialNames.NameExtension }
                }
            },

            { 0x0060, new Dictionary<byte, string>()
                {
                    { 0x10, DescriptorEntrySpecialNames.Enabled },
                    { 0x11, DescriptorEntrySpecialNames.Protocol },
                    { 0x12, DescriptorEntrySpecialNames.IPAddress },
                    { 0x13, DescriptorEntrySpecialNames.SubnetMask },
                    { 0x14, DescriptorEntrySpecialNames.Gateway },
                    { 0x15, DescriptorEntrySpecialNames.MACAddressLowBytes },
                    { 0x16, DescriptorEntrySpecialNames.MACAddressHighBytes },
                    { 0x17, DescriptorEntrySpecialNames.HostName },
                    { 0x18, DescriptorEntrySpecialNames.PrimaryDNSAddress },
                    { 0x19, DescriptorEntrySpecialNames.SecondaryDNSAddress }
                }
            },

            { 0x0061, new Dictionary<byte, string>()
                {
                    { 0x10, DescriptorEntrySpecialNames.Enabled },
                    { 0x11, DescriptorEntrySpecialNames.Port },
                    { 0x12, DescriptorEntrySpecialNames.MaxBytesPerFrame }
                }
            },
            { 0x0070, new Dictionary<byte, string>()
                {
                    { 0x10, DescriptorEntrySpecialNames.LampAddress },
                    { 0x11, DescriptorEntrySpecialNames.LampDeviceId },
                    { 0x12, DescriptorEntrySpecialNames.Version },
                }
            },

            { 0x015F, new Dictionary<byte, string>()
                {
                    { 0x81, DescriptorEntrySpecialNames.MotorPos1 },
                    { 0x83, DescriptorEntrySpecialNames.MotorPos2 },
                    { 0x85, DescriptorEntrySpecialNames.MotorPos3 },
                    { 0x87, DescriptorEntrySpecialNames.MotorPos4 },
                }
            },

            { 0x1000, new Dictionary<byte, string>()
                {
                    { 0x10, DescriptorEntrySpecialNames.Enabled },
                    { 0x11, DescriptorEntrySpecialNames.Version },
                    { 0x12, DescriptorEntrySpecialNames.Date },
                }
            },
            { 0x1100, new Dictionary<byte, string>()
                {
                    { 0x10, DescriptorEntrySpecialNames.Enabled },
                    { 0x11, DescriptorEntrySpecialNames.ChannelChangeEnabled },
                    { 0x12, DescriptorEntrySpecialNames.DistanceSensorAvailable },
                    { 0x13, DescriptorEntrySpecialNames.LcsResultType },
                    { 0x14, DescriptorEntrySpecialNames.LcsInterpolStart },
                    { 0x15, DescriptorEntrySpecialNames.LcsInterpolEnd },
                    { 0x16, DescriptorEntrySpecialNames.LcsInterpolStepwidth }

                }
            },
            { 0x1110, new Dictionary<byte, string>()
                {
                    { 0x10, DescriptorEntrySpecialNames.Enabled },
                    { 0x11, DescriptorEntrySpecialNames.PixelClockBaseHz },
                    { 0x12, DescriptorEntrySpecialNames.IntTimeBaseUs },
                    { 0x13, DescriptorEntrySpecialNames.CycleInterval },
                    { 0x14, DescriptorEntrySpecialNames.CycleCount },
                    { 0x15, DescriptorEntrySpecialNames.CalibrationDataMode },
                    { 0x16, DescriptorEntrySpecialNames.ResultType }
                }
            },
            { 0x1200, new Dictionary<byte, string>()
                {
                    { 0x10, DescriptorEntrySpecialNames.Enabled },
                    { 0x11, DescriptorEntrySpecialNames.InputPorts },
                    { 0x12, DescriptorEntrySpecialNames.OutputPorts },
                }
            },
            { 0x1300, new Dictionary<byte, string>()
                {
                    { 0x10, DescriptorEntrySpecialNames.LampActive },
                    { 0x11, DescriptorEntrySpecialNames.LampDeviceId },
                    { 0x12, DescriptorEntrySpecialNames.LampState },
                    { 0x13, DescriptorEntrySpecialNames.LampDefaultSetPoint1 },
                    { 0x14, DescriptorEntrySpecialNames.LampDefaultSetPoint2 },
                    { 0x15, DescriptorEntrySpecialNames.MaximumLifeTime },
                    { 0x16, DescriptorEntrySpecialNames.OverCurrentProtectionEnable },
                    { 0x17, DescriptorEntrySpecialNames.InactivityTimeoutEnabled },
                    { 0x18, DescriptorEntrySpecialNames.InactivityTimeout }
                }
            },

            { 0x1500, new Dictionary<byte, string>()
                {
                    { 0x10, DescriptorEntrySpecialNames.Enabled },
                    { 0x11, DescriptorEntrySpecialNames.OptoDarkEvery },
                    { 0x12, DescriptorEntrySpecialNames.OptoDelay },
                    { 0x13, DescriptorEntrySpecialNames.OptoFloatingReference },
                    { 0x14, DescriptorEntrySpecialNames.OptoLevelDifference },
                    { 0x15, DescriptorEntrySpecialNames.OptoMeasBoxHeight },
                    { 0x16, DescriptorEntrySpecialNames.OptoMeasBoxWidth },
                    { 0x17, DescriptorEntrySpecialNames.OptoMode },
                    { 0x18, DescriptorEntrySpecialNames.OptoMonitorPixel },
                    { 0x19, DescriptorEntrySpecialNames.OptoNumberOfSteps },
                    { 0x1A, DescriptorEntrySpecialNames.OptoPixelWidth },
                    { 0x1B, DescriptorEntrySpecialNames.OptoSafety },
                    { 0x1C, DescriptorEntrySpecialNames.OptoStep },
                    { 0x1D, DescriptorEntrySpecialNames.OptoMasterModule },
                    { 0x1E, DescriptorEntrySpecialNames.OptoDarkSignal },
                    { 0x1F, DescriptorEntrySpecialNames.OptoWhiteSignal }
                }
            },



            { 0x1750, new Dictionary<byte, string>()
                {
                    { 0x10, "Enabled" },
                    { 0x11, "LEDCurrentInPercent" },
                    { 0x12, "MinSetPoint" },
                    { 0x13, "MaxSetPoint" },
                }
            },

            { 0x1800, new Dictionary<byte, string>()
                {
                    { 0x13, "Auto Init Motor 1" },
                    { 0x1B, "Position 0 Motor 1" },
                    { 0x1C, "Position 1 Motor 1" },
                    { 0x1D, "Position 2 Motor 1" },
                    { 0x1E, "Position 3 Motor 1" },
                    { 0x1F, "Position 4 Motor 1" },
                    { 0x20, "Position 5 Motor 1 (Factory default 0)" },
                    { 0x21, "Position 6 Motor 1 (Factory default 1)" },
                    { 0x22, "Position 7 Motor 1 (Factory default 2)" },
                    { 0x23, "Position 8 Motor 1 (Factory default 3)" },
                    { 0x24, "Position 9 Motor 1 (Factory default 4)" },
                    { 0x29, "Increments per rotation Motor 1" },

                    { 0x2A, "Auto Init Motor 2" },
                    { 0x32, "Position 0 Motor 2" },
                    { 0x33, "Position 1 Motor 2" },
                    { 0x34, "Position 2 Motor 2" },
                    { 0x35, "Position 3 Motor 2" },
                    { 0x36, "Position 4 Motor 2" },
                    { 0x37, "Position 5 Motor 2 (Factory default 0)" },
                    { 0x38, "Position 6 Motor 2 (Factory default 1)" },
                    { 0x39, "Position 7 Motor 2 (Factory default 2)" },
                    { 0x3A, "Position 8 Motor 2 (Factory default 3)" },
                    { 0x3B, "Position 9 Motor 2 (Factory default 4)" },
                    { 0x40, "Increments per rotation Motor 2" },

                    { 0x41, "ZeroOnTheFly Motor 1" },
                    { 0x42, "ZeroOnTheFly Motor 2" }
                }
            },

             { 0x1900, new Dictionary<byte, string>()
                 {
                     { 0x10, "Active" },
                     { 0x11, "Operation hours" },
                     { 0x12, "Minutes of current hour" },
                     { 0x13, "Spare1" },
                     { 0x14, "Spare2" },
                     { 0x15, "Spare3" },
                 }
             },

             { 0x1A00, new Dictionary<byte, string>()
                 {
                     { 0x10, "Active" },
                     { 0x11, "Temperature Sensing Enabled" },
                     { 0x12, "Warn Temperature Level" },
                     { 0x13, "Error Temperature Level" },
                     { 0x14, "CAN Address On DigIn Enabled" },
                 }
             },

            { 0x1B00, new Dictionary<byte, string>()
                {
                    { 0x10, "Active" },
                    { 0x11, "FlashDevice" },
                    { 0x12, "LED1 Current Min" },
                    { 0x13, "LED1 Current Max" },
                    { 0x14, "LED1 Current Default" },
                    { 0x15, "LED1 Wavelength" },
                    { 0x16, "LED1 State" },
                    { 0x17, "LED1 Lifetime" },
                    { 0x18, "LED1 Maximum Lifetime" },
                    { 0x19, "LED2 Current Min" },
                    { 0x1A, "LED2 Current Max" },
                    { 0x1B, "LED2 Current Default" },
                    { 0x1C, "LED2 Wavelength" },
                    { 0x1D, "LED2 State" },
                    { 0x1E, "LED2 Lifetime" },
                    { 0x1F, "LED2 Maximum Lifetime" },
                    { 0x20, "LED3 Current Min" },
                    { 0x21, "LED3 Current Max" },
                    { 0x22, "LED3 Current Default" },
                    { 0x23, "LED3 Wavelength" },
                    { 0x24, "LED3 State" },
                    { 0x25, "LED3 Lifetime" },
                    { 0x26, "LED3 Maximum Lifetime" },
                    { 0x27, "LED4 Current Min" },
                    { 0x28, "LED4 Current Max" },
                    { 0x29, "LED4 Current Default" },
                    { 0x2A, "LED4 Wavelength" },
                    { 0x2B, "LED4 State" },
                    { 0x2C, "LED4 Lifetime" },
                    { 0x2D, "LED4 Maximum Lifetime" },
                    { 0x2E, "Temp Warn Level" },
                    { 0x2F, "Temp Error Level" },
                    { 0x30, "Max Lifetime Lamp" },
                    { 0x31, "Max Lifetime LED" },
                    { 0x32, "Enable External Components" },
                }
            }

        };

        /// <summary>
        /// Prebuilt addresses of the form [D:id:entry] using the Descriptor prefix. Both numbers
        /// are written in decimal, unlike the hex keys of the lookups above.
        /// </summary>
        public class DescriptorPropertyNames
        {
            /// <summary>
            /// Entry 16 is 0x10, the slot that holds Enabled in the USB and Ethernet tables.
            /// </summary>
            public static string USBActive = "[D:5120:16]";
            public static string EthernetActive = "[D:5376:16]";
            /// <summary>
            /// Entries 18 to 22 are 0x12 to 0x16. In the Ethernet Interface table (0x0060) these
            /// IDs name the IP address, subnet mask, gateway and the low and high MAC bytes,
            /// matching the property names here.
            /// </summary>
            public static string EthernetIPAddress = "[D:5376:18]";
            public static string EthernetSubnetMask = "[D:5376:19]";
            public static string EthernetGateway = "[D:5376:20]";
            public static string EthernetMACAddressLowBytes = "[D:5376:21]";
            public static string EthernetMACAddressHighBytes = "[D:5376:22]";
            /// <summary>
            /// Entry 18 is 0x12, which in the lamp table (0x1300) names the default lamp state.
            /// </summary>
            public static string LampDefaultLampState = "[D:8960:18]";  
        }
    }

}
