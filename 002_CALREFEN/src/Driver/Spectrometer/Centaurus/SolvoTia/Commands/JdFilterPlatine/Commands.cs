/*
 * Defines request and reply commands for a device protocol. Each command class sets its command
 * number, sub number and class codes in its constructor. InsertOutgoingDataIntoProtocol packs the
 * class's properties into _deviceComProtocol.Data, and ExtractIncomingData unpacks a reply's
 * dcp.Data back into those same properties before calling Set on _dataReceivingFinished. All ten
 * JdFilterPlatine commands share number 179 with classes 24/25 and differ only by sub number and
 * payload; BatteryStateCmd only reads; the two flash sector commands send byte-reversed addresses
 * and keep the address length between sending and receiving. DataBlock holds bytes at an address
 * and computes an 8-bit additive checksum; multibyte fields use BitConverter, so they follow host
 * byte order unless reversed.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using System.Collections.Generic;
using System.Data;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    /// <summary>
    /// Sends Mode as one byte under sub number 23 and reads the reply's first byte back into Mode.
    /// Unlike the flag and level commands, it sends the byte whatever IsSetCmd holds.
    /// </summary>
    [Command("JdfSetCANDeinitCmd", "JdfSetCANDeinitCmd", "JdFilterPlatine", "Deinit CAN in the given mode.")]
    public class JdfSetCANDeinitCmd : DeviceCmdBase
    {
        #region Public Property

        [Property("Mode", "Mode", "Parameter", "Deinit of CAN. Mode == 1 -> Anhalten der CAN-Schnittstelle und stoppen der CAN-Bridge.")]
        public byte Mode
        {
            get;
            set;
        }
        #endregion


        #region Constructor

        public JdfSetCANDeinitCmd()
            : base()
        {
            // Among the JdFilterPlatine commands only CmdSubNr differs; 179 with get class 24 and
            // set class 25 is common to all of them.
            CmdNr = 179;
            CmdSubNr = 23;
            CmdClassGet = 24;
            CmdClassSet = 25;
            // A new instance is a set; a caller must clear IsSetCmd to issue a get.
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }
        #endregion


        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Every byte value from 0 to 255 is sent unchecked.
            _deviceComProtocol.Data = new byte[1] { Mode };
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Bytes after the first are ignored; an empty reply throws before Mode is changed or
            // Set is called.
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            Mode = dcp.Data[0];
            // Set runs after the property is assigned, so anything released by it sees the new
            // Mode.
            _dataReceivingFinished.Set();
        }
        #endregion
    }


    /// <summary>
    /// Same layout as JdfSetCANDeinitCmd, with sub number 22.
    /// </summary>
    [Command("JdfSetCANInitCmd", "JdfSetCANInitCmd", "JdFilterPlatine", "Init CAN in the given mode.")]
    public class JdfSetCANInitCmd : DeviceCmdBase
    {
        #region Public Property

        [Property("Mode", "Mode", "Parameter", "Init of CAN. Mode == 1 -> Initialisieren der CAN-Schnittstelle und starten der CAN-Bridge.")]
        public byte Mode
        {
            get;
            set;
        }
        #endregion


        #region Constructor

        public JdfSetCANInitCmd()
            : base()
        {
            CmdNr = 179;
            CmdSubNr = 22;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }
        #endregion


        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = new byte[1] { Mode };
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            Mode = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
        #endregion
    }


    /// <summary>
    /// A set sends three bytes, State at offset 0 and ModuleTemperature at offsets 1 to 2; a get
    /// sends an empty payload.
    /// </summary>
    [Command("JdfShutdownStateCmd", "JdfShutdownStateCmd", "JdFilterPlatine", "Handle shutdown state.")]
    public class JdfShutdownStateCmd : DeviceCmdBase
    {
        #region Public Property

        [Property("State", "State", "Parameter", "Gets or sets the shutdown state.")]
        public byte State
        {
            get;
            set;
        }

        [Property("ModuleTemperature", "ModuleTemperature", "Parameter", "Gets or sets the module temperature.")]
        public short ModuleTemperature
        {
            get;
            set;
        }
        #endregion


        #region Constructor

        public JdfShutdownStateCmd()
            : base()
        {
            CmdNr = 179;
            CmdSubNr = 29;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }
        #endregion


        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            if (IsSetCmd)
            {
                _deviceComProtocol.Data = new byte[3];
                _deviceComProtocol.Data[0] = State;
                // BitConverter emits host order; on a little-endian host ModuleTemperature 300
                // (0x012C) puts 0x2C at offset 1 and 0x01 at offset 2.
                Buffer.BlockCopy(BitConverter.GetBytes(ModuleTemperature), 0, _deviceComProtocol.Data, 1, 2);
            }
            else _deviceComProtocol.Data = new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            // Only State is read from the reply; ModuleTemperature keeps the value it had before.
            State = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
        #endregion
    }

    /// <summary>
    /// The flag goes out as one byte, 1 for true and 0 for false, under sub number 18; a get sends
    /// nothing.
    /// </summary>
    [Command("JdfTempShutDownEnableHighCmd", "JdfTempShutDownEnableHighCmd", "JdFilterPlatine", "Handle shutdown flag.")]
    public class JdfTempShutDownEnableHighCmd : DeviceCmdBase
    {
        #region Public Property

        [Property("ShutDownEnableHigh", "ShutDownEnableHigh", "Parameter", "Gets or sets the flag.")]
        public bool ShutDownEnableHigh
        {
            get;
            set;
        }
        #endregion


        #region Constructor

        public JdfTempShutDownEnableHighCmd()
            : base()
        {
            CmdNr = 179;
            CmdSubNr = 18;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }
        #endregion


        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The byte is built even for a get, and the selection below then discards it.
            byte[] data = new byte[1] { (byte)(ShutDownEnableHigh ? 1 : 0) };
            _deviceComProtocol.Data = IsSetCmd ? data : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            // Any nonzero byte counts as true, so 0x02 from the device becomes true and would go
            // back out as 0x01.
            ShutDownEnableHigh = dcp.Data[0] != 0;
            _dataReceivingFinished.Set();
        }
        #endregion
    }

    /// <summary>
    /// Same as JdfTempShutDownEnableHighCmd, with sub number 17.
    /// </summary>
    [Command("JdfTempShutDownEnableLowCmd", "JdfTempShutDownEnableLowCmd", "JdFilterPlatine", "Handle shutdown flag.")]
    public class JdfTempShutDownEnableLowCmd : DeviceCmdBase
    {
        #region Public Property

        [Property("ShutDownEnableLow", "ShutDownEnableLow", "Parameter", "Gets or sets the flag.")]
        public bool ShutDownEnableLow
        {
            get;
            set;
        }
        #endregion


        #region Constructor

        public JdfTempShutDownEnableLowCmd()
            : base()
        {
            CmdNr = 179;
            CmdSubNr = 17;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }
        #endregion


        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            byte[] data = new byte[1] { (byte)(ShutDownEnableLow ? 1 : 0) };
            _deviceComProtocol.Data = IsSetCmd ? data : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            ShutDownEnableLow = dcp.Data[0] != 0;
            _dataReceivingFinished.Set();
        }
        #endregion
    }

    /// <summary>
    /// A set sends ShutDownTempHigh as a two-byte short in host order under sub number 4; a get
    /// sends nothing. The reply must carry at least two bytes.
    /// </summary>
    [Command("JdfTempShutDownLevelHighCmd", "JdfTempShutDownLevelHighCmd", "JdFilterPlatine", "Handle shutdown level.")]
    public class JdfTempShutDownLevelHighCmd : DeviceCmdBase
    {
        #region Public Property

        [Property("ShutDownTempHigh", "ShutDownTempHigh", "Parameter", "Gets or sets the level.")]
        public short ShutDownTempHigh
        {
            get;
            set;
        }
        #endregion


        #region Constructor

        public JdfTempShutDownLevelHighCmd()
            : base()
        {
            CmdNr = 179;
            CmdSubNr = 4;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }
        #endregion


        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(ShutDownTempHigh) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            // Offsets 0 to 1 are read in host order; on little-endian {0xF4, 0x01} gives 500 and
            // {0x38, 0xFF} gives -200.
            ShutDownTempHigh = BitConverter.ToInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
        #endregion
    }

    /// <summary>
    /// Same two-byte layout as JdfTempShutDownLevelHighCmd, with sub number 5.
    /// </summary>
    [Command("JdfTempShutDownLevelLowCmd", "JdfTempShutDownLevelLowCmd", "JdFilterPlatine", "Handle shutdown level.")]
    public class JdfTempShutDownLevelLowCmd : DeviceCmdBase
    {
        #region Public Property

        [Property("ShutDownTempLow", "ShutDownTempLow", "Parameter", "Gets or sets the level.")]
        public short ShutDownTempLow
        {
            get;
            set;
        }
        #endregion

        #region Constructor

        public JdfTempShutDownLevelLowCmd()
            : base()
        {
            CmdNr = 179;
            CmdSubNr = 5;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }
        #endregion


        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(ShutDownTempLow) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            ShutDownTempLow = BitConverter.ToInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
        #endregion
    }

    /// <summary>
    /// Same two-byte layout as the shutdown level commands, with sub number 2.
    /// </summary>
    [Command("JdfTempWarnLevelHighCmd", "JdfTempWarnLevelHighCmd", "JdFilterPlatine", "Handle shutdown warn level.")]
    public class JdfTempWarnLevelHighCmd : DeviceCmdBase
    {
        #region Public Property

        [Property("WarnTempHigh", "WarnTempHigh", "Parameter", "Gets or sets the level.")]
        public short WarnTempHigh
        {
            get;
            set;
        }
        #endregion


        #region Constructor

        public JdfTempWarnLevelHighCmd()
            : base()
        {
            CmdNr = 179;
            CmdSubNr = 2;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }
        #endregion


        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(WarnTempHigh) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            WarnTempHigh = BitConverter.ToInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
        #endregion
    }


    /// <summary>
    /// Same two-byte layout as JdfTempWarnLevelHighCmd, with sub number 3.
    /// </summary>
    [Command("JdfTempWarnLevelLowCmd", "JdfTempWarnLevelLowCmd", "JdFilterPlatine", "Handle shutdown warn level.")]
    public class JdfTempWarnLevelLowCmd : DeviceCmdBase
    {
        #region Public Property

        [Property("WarnTempLow", "WarnTempLow", "Parameter", "Gets or sets the level.")]
        public short WarnTempLow
        {
            get;
            set;
        }
        #endregion


        #region Constructor

        public JdfTempWarnLevelLowCmd()
            : base()
        {
            CmdNr = 179;
            CmdSubNr = 3;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }
        #endregion


        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(WarnTempLow) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            WarnTempLow = BitConverter.ToInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
        #endregion
    }


    /// <summary>
    /// Sends Enable as one byte under sub number 39 for both get and set, and accepts only a
    /// one-byte reply.
    /// </summary>
    [Command("JdfWatchDogEnableCmd", "JdfWatchDogEnableCmd", "JdFilterPlatine", "Get/set watchdog state.")]
    public class JdfWatchDogEnableCmd : DeviceCmdBase
    {
        #region Constructor

        public JdfWatchDogEnableCmd()
        {
            CmdNr = 179;
            CmdSubNr = 39;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }
        #endregion 


        #region Public Properties

        [Property("Enable", "Enable", "Parameter", "Gets or sets the enable state of the watchdog on the CAN bridge.")]
        public bool Enable
        {
            get;
            set;
        }
        #endregion


        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Convert.ToByte maps true to 1 and false to 0.
            _deviceComProtocol.Data = new byte[1] { Convert.ToByte(Enable) };
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The test is for exactly one byte, so a two-byte reply is rejected just like an empty
            // one.
            if (dcp.Data.Length != 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }
            // BitConverter.ToBoolean reads any nonzero byte as true.
            Enable = BitConverter.ToBoolean(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
        #endregion
    }
}

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Handheld
{

    /// <summary>
    /// Reads battery values with an empty request and parses a seven-byte reply. IsSetCmd and
    /// SetCmdBehaviourPossible are both false, and the set class is 0.
    /// </summary>
    [Command("BatteryStateCmd", "BatteryStateCmd", "Handheld", "Get the state of the battery.")]
    public class BatteryStateCmd : DeviceCmdBase
    {
        #region Public Property

        /// <summary>
        /// All five properties have private setters, so only ExtractIncomingData assigns them.
        /// </summary>
        [Property("Voltage", "Voltage", "Parameter", "Gets the voltage in mV.", IsReadonly = true)]
        public UInt16 Voltage
        {
            get;
            private set;
        }

        [Property("Current", "Current", "Parameter", "Gets the current in mA.", IsReadonly = true)]
        public Int16 Current
        {
            get;
            private set;
        }

        [Property("InUse", "In use", "Parameter", "Gets the use state of the battery.", IsReadonly = true)]
        public bool InUse
        {
            get;
            private set;
        }

        [Property("ChargeState", "Charge state", "Parameter", "Gets the charge state of the battery.", IsReadonly = true)]
        public byte ChargeState
        {
            get;
            private set;
        }

        [Property("FaultState", "Fault state", "Parameter", "Gets the fault state of the battery.", IsReadonly = true)]
        public byte FaultState
        {
            get;
            private set;
        }
        #endregion

        #region Constructor

        public BatteryStateCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x6F;
            CmdClassGet = 24;
            CmdClassSet = 0x00;
            IsSetCmd = false;
            SetCmdBehaviourPossible = false;
            // DeviceId is fixed to 1 here; the JdFilterPlatine constructors do not assign it.
            DeviceId = 1;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }
        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Layout: unsigned voltage at 0 to 1, signed current at 2 to 3, then one byte each for
            // in use, charge state and fault state. Bytes past the seventh are ignored.
            if (dcp.Data.Length < 7)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }
            // On a little-endian host {0x10, 0x0E, 0x9C, 0xFF, 0x01, 0x02, 0x00} gives Voltage
            // 3600, Current -100, InUse true, ChargeState 2 and FaultState 0.
            Voltage = BitConverter.ToUInt16(dcp.Data, 0);
            Current = BitConverter.ToInt16(dcp.Data, 2);
            // Any nonzero byte makes InUse true.
            InUse = dcp.Data[4] > 0;
            ChargeState = dcp.Data[5];
            FaultState = dcp.Data[6];
            _dataReceivingFinished.Set();
        }
        #endregion
    }
}

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{

    /// <summary>
    /// Sends a four-byte sector address followed by a four-byte checksum, each reversed. The reply
    /// echoes the address and may carry Status after it. The timeout is raised to 1500 here.
    /// </summary>
    [Command("CheckFlashSectorCmd", "CheckFlashSectorCmd", "Download", "Check flash sector.")]
    public class CheckFlashSectorCmd : DeviceCmdBase
    {
        /// <summary>
        /// InsertOutgoingDataIntoProtocol sets this to the address byte count, 4.
        /// ExtractIncomingData uses it as both the Status offset and the address length, so the
        /// send must happen before the receive on the same instance.
        /// </summary>
        int _sectoraddressLength;

        #region Public Property

        [Property("SectorAddress", "SectorAddress", "Parameter", "Gets or sets the sector address.")]
        public UInt32 SectorAddress
        {
            get;
            set;
        }

        /// <summary>
        /// CheckSum must hold exactly four bytes when the command is sent.
        /// </summary>
        [Property("CheckSum", "CheckSum", "Parameter", "Gets or sets the checksum.")]
        public byte[] CheckSum
        {
            get;
            set;
        }
        #endregion


        #region Constructor

        public CheckFlashSectorCmd()
            : base()
        {
            CmdNr = 0x0E;
            CmdSubNr = 0x22;
            CmdClassSet = 0x19;
            IsSetCmd = true;
            _sectoraddressLength = 0;
            TimeoutMs = 1500;
        }
        #endregion


        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // A null CheckSum fails on this length test with a NullReferenceException.
            if (CheckSum.Length != 4)
            {
                throw new System.ArgumentException("CheckSum length does not equal 4.".Localize());
            }
            byte[] sectorAddress = BitConverter.GetBytes(SectorAddress);
            // On a little-endian host the reversal puts the most significant byte first, so
            // 0x00012000 goes out as {0x00, 0x01, 0x20, 0x00}.
            Array.Reverse(sectorAddress);
            // Reversing a clone leaves the caller's CheckSum array in its original order.
            byte[] tmpCheckSum = CheckSum.Clone() as byte[];
            // {0xA1, 0xB2, 0xC3, 0xD4} is sent as {0xD4, 0xC3, 0xB2, 0xA1}.
            Array.Reverse(tmpCheckSum);

            List<byte> tmpData = new List<byte>();
            tmpData.AddRange(sectorAddress);
            tmpData.AddRange(tmpCheckSum);

            // The payload is eight bytes: address at 0 to 3 and checksum at 4 to 7.
            _deviceComProtocol.Data = tmpData.ToArray();
            _sectoraddressLength = sectorAddress.Length;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply shorter than four bytes sets Status to 0xFFFE and leaves SectorAddress
            // alone. No exception is thrown here, and Set is still called.
            if (dcp.Data.Length >= 4)
            {
                if (dcp.Data.Length >= 6)
                {
                    // Status is read in host order, unreversed, from the two bytes after the
                    // address; with trailing bytes {0x34, 0x12} it becomes 0x1234 on
                    // little-endian. Four- or five-byte replies leave Status unchanged.
                    Status = BitConverter.ToUInt16(dcp.Data, _sectoraddressLength);
                }
                byte[] buffer = dcp.Data;
                // Resize copies the first four bytes into a new array. If the reply is exactly
                // four bytes long, the same array is kept, so the reverse reorders dcp.Data
                // itself. If _sectoraddressLength is still 0, the buffer is empty and ToUInt32
                // throws.
                Array.Resize(ref buffer, _sectoraddressLength);
                Array.Reverse(buffer);

                // An echoed {0x00, 0x01, 0x20, 0x00} becomes 0x00012000 on little-endian.
                SectorAddress = BitConverter.ToUInt32(buffer, 0);
            }
            else Status = 0xFFFE;
            _dataReceivingFinished.Set();
        }
        #endregion
    }


    /// <summary>
    /// Sends only the reversed four-byte sector address and allows no get. Replies are parsed by
    /// the same rules as in CheckFlashSectorCmd.
    /// </summary>
    [Command("ClearFlashSectorCmd", "ClearFlashSectorCmd", "Download", "Clear flash sector.")]
    public class ClearFlashSectorCmd : DeviceCmdBase
    {
        /// <summary>
        /// Plays the same role as in CheckFlashSectorCmd and stays 0 until the first send.
        /// </summary>
        int _sectoraddressLength;

        #region Public Property

        [Property("SectorAddress", "SectorAddress", "Parameter", "Gets or sets the sector address.")]
        public UInt32 SectorAddress
        {
            get;
            set;
        }
        #endregion


        #region Constructor

        public ClearFlashSectorCmd()
            : base()
        {
            CmdNr = 0x0E;
            CmdSubNr = 0x21;
            CmdClassSet = 0x19;
            IsSetCmd = true;
            GetCmdBehaviourPossible = false;
            _sectoraddressLength = 0;
            TimeoutMs = 1500;
        }
        #endregion


        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = BitConverter.GetBytes(SectorAddress);
            // Reverses the four address bytes so that the most significant byte comes first on a
            // little-endian host.
            Array.Reverse(_deviceComProtocol.Data);
            // Records 4 for use as the Status offset and address length when the reply is parsed.
            _sectoraddressLength = _deviceComProtocol.Data.Length;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The length rules match CheckFlashSectorCmd: under four bytes gives Status 0xFFFE,
            // and six or more also yields Status.
            if (dcp.Data.Length >= 4)
            {
                if (dcp.Data.Length >= 6)
                {
                    Status = BitConverter.ToUInt16(dcp.Data, _sectoraddressLength);
                }
                byte[] buffer = dcp.Data;
                Array.Resize(ref buffer, _sectoraddressLength);
                Array.Reverse(buffer);

                SectorAddress = BitConverter.ToUInt32(buffer, 0);
            }
            else Status = 0xFFFE;
            _dataReceivingFinished.Set();
        }
        #endregion
    }


    /// <summary>
    /// Holds a byte run with its start address and computes an additive checksum over the address,
    /// the length and the contents.
    /// </summary>
    public class DataBlock
    {
        public UInt32 BlockAddress { get; set; }
        public byte NumBytes
        {
            get
            {
                // The cast wraps lengths above 255, so 256 bytes give 0 and 300 give 44; a null
                // Data throws here.
                return (byte)Data.Length;
            }
        }
        public byte[] Data { get; set; }

        /// <summary>
        /// Builds an empty array by default; otherwise every byte is filled with init, 0xFF unless
        /// given. A negative size throws OverflowException.
        /// </summary>
        public DataBlock(int size = 0, byte init = 0xFF)
        {                       
            Data = new byte[size];
            for (int i = 0; i < Data.Length; i++) Data[i] = init;
        }

        public byte CheckSum
        {
            get
            {
                byte s = 0x00;
                // X8 formats the address as eight hex digits, most significant first. Parsing them
                // back in pairs yields the four address bytes, so the sum equals adding those
                // bytes directly.
                string sAddr = String.Format("{0:X8}", BlockAddress);
                for (int i = 0; i < sAddr.Length; i+=2) s += Convert.ToByte(sAddr.Substring(i, 2), 16);
                // Byte additions wrap modulo 256, so the result is the low byte of the full sum.
                s += NumBytes;                
                foreach (byte b in Data) s += b;
                // For address 0x00012000 with Data {0x01, 0x02}: 0x00 + 0x01 + 0x20 + 0x00 = 0x21,
                // plus NumBytes 2 gives 0x23, plus 0x01 and 0x02 gives 0x26.
                return s;
            }
        }
    }

}
