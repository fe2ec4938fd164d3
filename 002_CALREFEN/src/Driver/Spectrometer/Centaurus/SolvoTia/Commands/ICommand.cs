using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands
{
    /// <summary>
    /// Restraint for all device comamnds
    /// </summary>
    public interface IDeviceCmd : IConfigurableObject
    {
        /// <summary>
        /// Stored in the wrapped protocol object, so it goes straight into the outgoing frame.
        /// </summary>
        byte DestAddr { get; set; }
        byte SrcAddr { get; set; }

        /// <summary>
        /// Switches between the get and the set class whenever IsSetCmd changes.
        /// </summary>
        byte CmdClass { get; }
        byte CmdNr { get; }
        byte CmdSubNr { get; }
        /// <summary>
        /// Gets or sets the device id.
        /// </summary>
        byte DeviceId { get; set; }
        /// <summary>
        /// Only the low byte decides completion and the enum value; the high byte is carried along
        /// unchanged.
        /// </summary>
        ushort Status { get; set; }
        DeviceCmdStatus StatusAsEnum { get; }

        /// <summary>
        /// Sets MaxDataBytes to maxDataBytes minus 16, which leaves room for the header and footer.
        /// </summary>
        void ResetRequest(int maxDataBytes);

        /// <summary>
        /// Builds the full frame with header, data and a 4-byte CRC trailer.
        /// </summary>
        byte[] BuildDeviceComSendFrame();

        /// <summary>
        /// Returns only the payload, with the device ID placed first when the command asks for it.
        /// </summary>
        byte[] BuildSolvoTiaSendData();

        /// <summary>
        /// Gets a value indicating whether the device id is placed first in the data.
        /// </summary>
        bool IsAddDeviceIDToData { get; }

        /// <summary>
        /// Gets a value indicating whether the status is placed in the data.
        /// </summary>
        bool IsAddStatusToData { get; }

        /// <summary>
        /// Get or set the timeout in millisec
        /// </summary>
        int TimeoutMs { get; set; }

        /// <summary>
        /// Must be called before WaitFinished, because it resets the completion signal.
        /// </summary>
        void StartRequest();

        /// <summary>
        /// Is called before the Command is sent to the spectrograph
        /// </summary>
        void PreExecution();

        /// <summary>
        /// Is called after command is finished or a timeout occured. 
        /// If the command was not successful you can set isOk to false.
        /// The command will be retried if isOk is false.
        /// </summary>
        /// <param name="isOK">true if command is ok.false if not command will be executed again</param>
        /// <param name="retryCount">the current execution number of command</param>
        void PostExecution(ref bool isOK, uint retryCount);

        /// <summary>
        /// Waits for the longer of the given timeout and TimeoutMs.
        /// </summary>
        bool WaitFinished(int timeOutMs);

        /// <summary>
        /// true if it has finished.
        /// </summary>
        bool HasFinished { get; }

        /// <summary>
        /// Gets the maximum size of the data (bytes) permitted.
        /// </summary>
        int MaxDataBytes { get; set; }

        /// <summary>
        /// Received a data frame.
        /// </summary>
        /// <param name="frame">retrieved frame</param>
        void FrameReceivedHandler(byte[] frame);

        /// <summary>
        /// Gets or sets a value indicating whether the command has to be repeated until the device has no more messages available.
        /// </summary>
        bool MessageInPipe { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has a get command.
        /// </summary>
        bool GetCmdBehaviourPossible { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has a set command.
        /// </summary>
        bool SetCmdBehaviourPossible { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is set command, i.e.
        /// whether it sets a value.
        /// </summary>
        bool IsSetCmd { get; set; }

        /// <summary>
        /// Set/ gets flag for checking if command needs to ckeck for another answer.
        /// </summary>
        bool CheckForNextAnswer { get; set; }

        /// <summary>
        /// In respect to retries, defines how often this command is iterated.
        /// </summary>
        uint MaxRetryCount { get; set; }
    }

    /// <summary>
    /// Base for all device-communication commands
    /// </summary>
    public abstract class DeviceCmdBase : IDeviceCmd
    {
        #region "Data members"
        /// <summary>
        /// Address 0xFF is reserved to address every device at once.
        /// </summary>
        public const byte BroadcastAddress = 0xFF;                             // broadcast address

        /// <summary>
        /// Status a command reports when the device answered without error.
        /// </summary>
        protected const ushort ReturnValue_NoError = (ushort)DeviceCmdStatus.NoError;

        /// <summary>
        /// Status codes the host sets on a command itself.
        /// </summary>
        public enum Status_Internal : ushort
        {
            /// <summary>
            /// No answer arrived within the timeout.
            /// </summary>
            DeviceStatus_ProtocolTimout = (ushort)DeviceCmdStatus.CmdTimeout,
        }
        /// <summary>
        /// A null value means the answer is derived from whether CmdClassGet is nonzero.
        /// </summary>
        private bool? _getCmdBehaviourPossible;
        private bool? _setCmdBehaviourPossible;
        private bool _isSetCmd;                                                 // whether command defines a setter or getter action
        /// <summary>
        /// This is set only by a completing status or by a subclass when it has extracted its data.
        /// </summary>
        protected ManualResetEvent _dataReceivingFinished = new ManualResetEvent(false); // reset at the beginning, is set when data was received
        /// <summary>
        /// Each command owns one protocol object, and every address, class, number and status
        /// property reads or writes through it.
        /// </summary>
        protected readonly DeviceComProtocol _deviceComProtocol = new DeviceComProtocol();
        #endregion

        #region "Data commands"

        /// <summary>
        /// Get or set the timeout in millisec
        /// </summary>
        [Property("TimeoutMs", "Timeout", "General", "The timeout for the command in milliseconds (ms)", SortOrder = 12)]
        public int TimeoutMs { get; set; }

        /// <summary>
        /// Defaults to 0 in the constructor; nothing in this class reads it.
        /// </summary>
        public virtual int WaitBeforeResponseCheckMs { get; set; }

        #endregion // Data commands

        #region "Command informations according to DeviceComTest"

        /// <summary>
        /// Es gibt für eine Fälle, für die es keinen dedizierten Get-Befehl gibt, d.h., das CmdClass für Setzen == CmdClass für Lesen
        /// Deswegen ist hier das Paar von Funktionalitäten nicht zwingend.
        /// 
        /// Fall verschiedener CmdClass für Lesen und Setzen (z.B. 0x19 und 0x1A).
        /// Funktion muss implementiert werden und ruft dann diese Methode auf.
        /// Beispiel zwischen 19-43-xx-50-00-12 und 1A-43-xx-50-00-12, Integrationszeit lesen bzw. setzen.
        /// 
        /// Fall gleiche CmdClass für Lesen und Setzen (z.B. 0x19).
        /// Es muss keine Funktion implementiert werden
        /// Beispiel zwischen 19-47-xx-23-00 und 19-47-xx-23-04-deviceID-status-0C-00-ZMP1-opxx-cyyyy-ryyy-h…h-Crep-Lw-a0-a1-a2-a3, Gerätebezeichnung.
        /// </summary>
        /// <value>
        /// <c>false</c> if a get command behavior is NOT possible.
        /// </value>
        public bool GetCmdBehaviourPossible
        {
            get
            {
                // Unless explicitly overridden, get behaviour exists exactly when a get class
                // other than 0 was assigned.
                if (_getCmdBehaviourPossible == null)
                {
                    return (CmdClassGet != 0x00);
                }
                return _getCmdBehaviourPossible.Value;
            }
            protected set
            {
                _getCmdBehaviourPossible = value;
            }
        }

        /// <summary>
        /// Es gibt für eine Fälle, für die es keinen dedizierten Get-Befehl gibt, d.h., das CmdClass für Setzen == CmdClass für Lesen
        /// Deswegen ist hier das Paar von Funktionalitäten nicht zwingend.
        /// 
        /// Fall verschiedener CmdClass für Lesen und Setzen (z.B. 0x19 und 0x1A).
        /// Funktion muss implementiert werden und ruft dann diese Methode auf.
        /// Beispiel zwischen 19-43-xx-50-00-12 und 1A-43-xx-50-00-12, Integrationszeit lesen bzw. setzen.
        /// 
        /// Fall gleiche CmdClass für Lesen und Setzen (z.B. 0x19).
        /// Es muss keine Funktion implementiert werden
        /// Beispiel zwischen 19-47-xx-23-00 und 19-47-xx-23-04-deviceID-status-0C-00-ZMP1-opxx-cyyyy-ryyy-h…h-Crep-Lw-a0-a1-a2-a3, Gerätebezeichnung.
        /// 
        /// <value>
        /// <c>false</c> if a set command behavior is NOT possible.
        /// </value>
        /// </summary>
        public bool SetCmdBehaviourPossible
        {
            get
            {
                // Unless explicitly overridden, set behaviour exists exactly when a set class
                // other than 0 was assigned.
                if (_setCmdBehaviourPossible == null)
                {
                    return (CmdClassSet != 0x00);
                }
                return _setCmdBehaviourPossible.Value;
            }
            protected set
            {
                this._setCmdBehaviourPossible = value;
            }
        }

        /// <summary>
        /// Set only as a side effect of assigning CmdClass, using the answer lookup table.
        /// </summary>
        public virtual byte CmdClassAnswer { get; protected set; }

        [Property("CmdClassAnswerFormatedString", "Answer command class", "General", "The command class of the answer",
                SortOrder = 22, IsReadonly = true)]
        public string CmdClassAnswerFormatedString
        {
            get { return $"0x{CmdClassAnswer:X2}"; }
        }

        /// <summary>
        /// When true, BuildSolvoTiaSendData puts DeviceId in front of the payload.
        /// </summary>
        public bool IsAddDeviceIDToData { get; protected set; }

        /// <summary>
        /// When false, an incoming status is treated as 0 and is never seen as a completion code.
        /// </summary>
        public bool IsAddStatusToData { get; protected set; }

        /// <summary>
        /// PostExecution does nothing once retryCount is greater than this value, so the default 0
        /// allows a single retry.
        /// </summary>
        public uint MaxRetryCount { get; set; }

        public bool IsSetCmd
        {
            get
            {
                return _isSetCmd;
            }
            set
            {
                // Check whether we possibly have a set/get command pair
                if (!SetCmdBehaviourPossible && value)
                {
                    throw new System.NotSupportedException("Set command behavior not supported".Localize());
                }
                else if (!GetCmdBehaviourPossible && !value)
                {
                    throw new System.NotSupportedException("Get command behavior not supported".Localize());
                }
                // The order matters: the flag must be stored before CmdClass is derived from it,
                // and the subclass hook runs last.
                _isSetCmd = value;
                // Assigning CmdClass also updates CmdClassAnswer as a side effect.
                CmdClass = _isSetCmd ? CmdClassSet : CmdClassGet;
                IsSetCmdChanged();
            }
        }

        public byte CmdClassGet { get; protected set; }

        /// <summary>
        /// Gets the formated command class get.
        /// </summary>
        /// <value>
        /// The string.
        /// </value>
        [Property("CmdClassGetFormatedString", "Get command class", "General", "The command class for get behavior",
                SortOrder = 20, IsReadonly = true)]
        public string CmdClassGetFormatedString
        {
            get { return $"0x{CmdClassGet:X2}"; }
        }

        public byte CmdClassSet { get; protected set; }

        /// <summary>
        /// Gets the formated command class set.
        /// </summary>
        /// <value>
        /// The string.
        /// </value>
        [Property("CmdClassSetFormatedString", "Set command class", "General", "The command class for set behavior",
                SortOrder = 21, IsReadonly = true)]
        public string CmdClassSetFormatedString
        {
            get { return $"0x{CmdClassSet:X2}"; }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Constructor
        /// </summary>
        protected DeviceCmdBase()
        {
            // Default addressing: source 0x10 and destination 0x00, which subclasses can override.
            SrcAddr = 0x10;
            DestAddr = 0x00;
            CmdClassGet = 0x00;
            CmdClassSet = 0x00;
            // This sets the field directly, skipping the IsSetCmd setter and its checks, because
            // no command class has been assigned yet.
            _isSetCmd = true;
            IsAddDeviceIDToData = false;
            // The shortest wait in WaitFinished is this value unless the caller asks for longer.
            TimeoutMs = 800;
            WaitBeforeResponseCheckMs = 0;
            CheckForNextAnswer = false;
            MaxRetryCount = 0;
        }

        public virtual void ResetRequest(int maxDataBytes)
        {
            // max_data_bytes - deviceID und status - Header - Footer
            MaxDataBytes = maxDataBytes - 4 - 12;
            MessageInPipe = true;
        }

        // creates the frame that should be sent to the device to execute this command
        public byte[] BuildDeviceComSendFrame()
        {
            // The status is cleared so that the status left from a previous answer is not sent
            // again.
            Status = 0x0000;             // clear status
            // The subclass fills the payload, so it must run before the frame or data is read.
            InsertOutgoingDataIntoProtocol();
            return _deviceComProtocol.GetFrame();
        }
        public byte[] BuildSolvoTiaSendData()
        {
            Status = 0x0000;             // clear status
            InsertOutgoingDataIntoProtocol();
            if (!IsAddDeviceIDToData)
                return _deviceComProtocol.Data;
            // Example: a 2-byte payload with device ID 5 becomes [5, b0, b1].
            byte[] send_buffer = new byte[1 + _deviceComProtocol.Data.Length];
            send_buffer[0] = DeviceId;
            System.Array.Copy(_deviceComProtocol.Data, 0, send_buffer, 1, _deviceComProtocol.Data.Length);
            return (send_buffer);
        }

        /// <summary>
        /// Starts the request. This method is an pair with WaitFinished!
        /// </summary>
        public virtual void StartRequest()
        {
            this._dataReceivingFinished.Reset();
        }

        public virtual void PreExecution() { }

        public virtual void PostExecution(ref bool isOk, uint retryCount)
        {
            // A successful execution needs no retry handling.
            if (isOk)
            {
                return;
            }
            // Once the retry budget is used up, the method returns without yielding.
            if (retryCount > MaxRetryCount)
            {
                return;
            }
            // Im CEN-1000 ging es vor allem um die Reihenfolge der Serie, die verletzt wurde,
            // weil die long running Commands retried wurden.
            // Hintergrund ist folgender: Im C802 kann es fertig aussehen, obwohl er hängt.
            // Der Thread.Sleep(0) gibt dem Kernel die Möglichkeit zum Aufwachen
            // und Finden des 1. Fehlers (der scheinbar aus anderem Adressbereich kommt).
            // Dadurch überluagert sich der scheinbare Fehler erst mal nicht mit dem Entstehender Serie.
            // Wenn es ein Retry ohne Sleep(0) gibt, überholt er den echten Fehler,
            // da im Adressbereich immer Ausgaben möglich sind.

            System.Threading.Thread.Sleep(0);
        }

        public virtual bool WaitFinished(int timeOutMs)
        {
            // Example: with TimeoutMs of 800 and an argument of 500, the wait is 800 ms.
            int final_timeout = (TimeoutMs > timeOutMs) ? TimeoutMs : timeOutMs;
            return this._dataReceivingFinished.WaitOne(final_timeout);
        }

        public bool HasFinished
        {
            get
            {
                // A zero timeout tests the signal without blocking.
                return this._dataReceivingFinished.WaitOne(0);
            }
        }

        public virtual void FrameReceivedHandler(byte[] frame)
        {
            // Frames shorter than 16 bytes cannot hold a header and footer, so they are ignored.
            if (frame == null || frame.Length < DeviceComProtocol.FooterLength + DeviceComProtocol.HeaderLength)
            {
                return;
            }
            // Schon mal Daten zum Command?
            if (frame[DeviceComProtocol.OffsetCommandNumber] != CmdNr || frame[DeviceComProtocol.OffsetCommandSubNumber] != CmdSubNr)
            {
                return;
            }
            DeviceComProtocol dcp = DeviceComProtocol.CreateFromFrame(frame);
            if (dcp == null)
            {
                return;
            }
            // When IsAddStatusToData is false the status is forced to 0, so only the data path can
            // complete the command.
            Status = IsAddStatusToData ? dcp.Status : (ushort)0;
            MessageInPipe = false;
            // A low status byte of 0x01 or 0x7F means "not implemented": the wait ends without
            // extracting any data.
            if (((Status & 0xFF) == 0x0001) || ((Status & 0xFF) == 0x7F))
            {
                _dataReceivingFinished.Set();
            }
            else
            {
                // For any other status, the subclass is responsible for calling Set once it has
                // parsed the data.
                ExtractIncomingData(dcp);
            }
        }
        #endregion // public

        #region Protected and virtual methods

        protected abstract void InsertOutgoingDataIntoProtocol();

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The DCP.</param>
        protected abstract void ExtractIncomingData(DeviceComProtocol dcp);

        protected virtual void IsSetCmdChanged()
        {
            //nothing to do
        }

        #endregion

        #region IDeviceCmd Members

        public byte DestAddr
        {
            get { return _deviceComProtocol.Destination; }
            set { _deviceComProtocol.Destination = value; }
        }

        public byte SrcAddr
        {
            get { return _deviceComProtocol.Source; }
            set { _deviceComProtocol.Source = value; }
        }

        public virtual byte CmdClass
        {
            get
            {
                return _deviceComProtocol.CommandClass;
            }
            protected set
            {
                _deviceComProtocol.CommandClass = value;

                // Command classes not in the table get an answer class of 0xFF.
                if (DeviceComProtocol.CommandAnswerLookupTable.ContainsKey(_deviceComProtocol.CommandClass))
                {
                    CmdClassAnswer = DeviceComProtocol.CommandAnswerLookupTable[_deviceComProtocol.CommandClass];
                }
                else
                {
                    CmdClassAnswer = 0xFF;
                }
            }
        }

        public byte CmdNr
        {
            get { return _deviceComProtocol.CommandNumber; }
            protected set { _deviceComProtocol.CommandNumber = value; }
        }

        /// <summary>
        /// Gets the formated command x.
        /// </summary>
        /// <value>
        /// The string.
        /// </value>
        [Property("CmdNrFormatedString", "Command number", "General", "The command number",
                SortOrder = 30, IsReadonly = true)]
        public string CmdNrFormatedString
        {
            get { return $"0x{CmdNr:X2}"; }
        }

        public byte CmdSubNr
        {
            get { return _deviceComProtocol.CommandSubNumber; }
            protected set { _deviceComProtocol.CommandSubNumber = value; }
        }

        /// <summary>
        /// Gets the formated command x.
        /// </summary>
        /// <value>
        /// The string.
        /// </value>
        [Property("CmdSubNrFormatedString", "Command subnumber", "General", "The command subnumber",
                SortOrder = 31, IsReadonly = true)]
        public string CmdSubNrFormatedString
        {
            get { return $"0x{CmdSubNr:X2}"; }
        }

        public byte DeviceId
        {
            get
            {
                return _deviceComProtocol.DeviceID;
            }
            set
            {
                _deviceComProtocol.DeviceID = value;
            }
        }

        public ushort Status
        {
            get
            {
                return _deviceComProtocol.Status;
            }
            set
            {
                _deviceComProtocol.Status = value;
            }
        }

        /// <summary>
        /// Gets the status formated.
        /// </summary>
        /// <value>
        /// The status formated.
        /// </value>
        [Property("StatusFormatedString", "Status", "General",
            "The status of the command execution",
            SortOrder = 10, IsReadonly = true)]
        public string StatusFormatedString
        {
            get
            {
                return $"0x{Status:X4}";
            }
        }

        /// <summary>
        /// Gets the status formated.
        /// </summary>
        /// <value>
        /// The status formated.
        /// </value>
        [Property("StatusAsEnum", "Status (enum)", "General",
            @"The status of the command execution as enum:
            NoError = 0x0000,
            CmdNotImplemented = 0x0001,
            CmdTimeout = 0x2F,
            DescriptorDoesNotExist = 0x38,
            DescriptorEntryDoesNotExist = 0x39,
            Motor_Drive_Retry_Error = 0x7C,
            Motor_Drive_Init_Error = 0x7D,
            Motor_Drive_Error = 0x7E,
            CmdNotImplementedAppl = 0x7F,
            DataCrc = 0x96,
            ParWriteProtected = 0x97,
            DescriptorAlreadyLocked = 0xAD,
            DescriptorNotLocked = 0xAE,
            InvalidDeviceId = 0xD5,
            MeasurementNotStarted = 0xE1,
            InitializingInProgress = 0xE2,
            NoResultAvailable = 0xE3,
            DescriptorNotAvailable = 0xE4,
            UnknownSpecState = 0xE5,
            CanNotAcquireRessource = 0xE6,
            NotInitialized = 0xE7,
            DevicePropertyNotAvailable = 0xE8,
            DevicePropertyExceedsBuffer = 0xE9,
            DevicePropertyCanNotUpdateData = 0xEA,
            DevicePropertyWrongDataType = 0xEB,
            DevicePropertyNotLocked = 0xEC,
            CanNotTransmitData = 0xED,
            NoAccessToFpga = 0xEE,
            DevicePropertyCanNotCreateEntry = 0xEF,
            DevicePropertyServiceNotAvailable = 0xF0,
            DevicePropertyServiceLockConflict = 0xF1,
            NoAccessToModule = 0xF2,
            CalibrationDataServiceNotAvailable = 0xF3,
            DACServiceNotAvailable = 0xF4,
            TemperatureServiceNotAvailable = 0xF5,
            UseDefaultSetting = 0xF6,
            DigitalIOCanNotResetDigitalInputCounter = 0xF7,
            DigitalIOPortNotAvailable = 0xF8,
            DeviceNotSupported = 0xFA,
            MotorDriveError = 0xFA,
            WrongCommandLength = 0xFB,
            BehaviourNotImplemented = 0xFC,
            CalibrationDataNotAvailable = 0xFD,
            TooFewParametersInAnswer = 0xFFFE,
            Unknown = 0xFFFF",
            SortOrder = 11, IsReadonly = true)]
        public DeviceCmdStatus StatusAsEnum
        {
            get
            {
                try
                {
                    // Casting to an enum never throws, so values that are not defined are returned
                    // as they are rather than as Unknown.
                    return (DeviceCmdStatus)(_deviceComProtocol.Status & 0xFF);
                }
                catch (Exception)
                {
                    return DeviceCmdStatus.Unknown;
                }
            }
            protected set
            {
                // Only the low byte is stored into Status. TooFewParametersInAnswer and Unknown
                // lose their high byte in the ushort cast.
                _deviceComProtocol.Status = (ushort)value;
            }
        }

        public int MaxDataBytes
        {
            get;
            set;
        }

        public bool MessageInPipe
        {
            get;
            set;
        }

        public bool CheckForNextAnswer
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            string name = base.ToString();
            int lastIndexOfDot = name.LastIndexOf('.');
            // Returns just the type name without its namespace; with no dot present, LastIndexOf
            // returns -1 and the whole string is kept.
            return name.Substring(lastIndexOfDot + 1);
        }

    }    // end class DeviceCmdBase

    /// <summary>
    /// DataType for a "Device"-Communication Protocol (DeviceCom)
    /// </summary>
    public class DeviceComProtocol
    {
        #region Data


        /// <summary>
        /// DeviceCom layout: bytes 0–4 hold the addresses and command fields, byte 5 is not
        /// written, 6–7 hold the process and device IDs, 8–9 the status, and 10–11 the length (both
        /// little-endian), followed by the data and a 4-byte CRC.
        /// </summary>
        public const int OffsetDestination = 0x00;                                 // offset of destination if data where stored in byte array
        public const int OffsetSource = 0x01;                                      // offset of source      if data where stored in byte array
        public const int OffsetCommandClass = 0x02;                                // offset of commandclass if data where stored in byte array (because of named to 'class' was not possible)
        public const int OffsetCommandNumber = 0x03;                               // offset of command number if data where stored in byte array
        public const int OffsetCommandSubNumber = 0x04;                               // offset of command subnumber    if data where stored in byte array
        public const int OffsetProcessID = 0x06;                               // offset of process number    if data where stored in byte array
        public const int OffsetDeviceID = 0x07;                                // offset of device id    if data where stored in byte array
        public const int OffsetStatusLowByte = 0x08;                               // offset of status low    if data where stored in byte array
        public const int OffsetStatusHighByte = 0x09;                               // offset of status high    if data where stored in byte array
        public const int OffsetLengthLowByte = 0x0A;                               // offset of length low    if data where stored in byte array
        public const int OffsetLengthHighByte = 0x0B; 
        public const int OffsetData = 0x0C;                                       // offset of data if data where stored in byte array
        public const int HeaderLength = 0x0C;  
        public const int FooterLength = 0x04;  

        /// <summary>
        /// Maps a request command class to the command class of its answer.
        /// </summary>
        public static readonly Dictionary<byte, byte> CommandAnswerLookupTable = new Dictionary<byte, byte> 
        {
            {0x15, 0x09},
            {0x18, 0x08},
            {0x19, 0x09},
            {0x1A, 0x09},
            {0x1C, 0x0C}
        };

        #region Properties

        /// <summary>
        /// Gets or sets the source address.
        /// </summary>
        /// <value>
        /// The source address.
        /// </value>
        public byte Source { get; set; }                              // source address

        /// <summary>
        /// Gets or sets the destination address.
        /// </summary>
        /// <value>
        /// The destination address.
        /// </value>
        public byte Destination { get; set; }                              // destination address

        /// <summary>
        /// Gets or sets the command class.
        /// </summary>
        /// <value>
        /// The command class.
        /// </value>
        public byte CommandClass { get; set; }                              // command class (some requests / responses are grouped)

        /// <summary>
        /// Gets or sets the command number.
        /// </summary>
        /// <value>
        /// The command number.
        /// </value>
        public byte CommandNumber { get; set; }                              // command number

        /// <summary>
        /// Gets or sets the command sub number.
        /// </summary>
        /// <value>
        /// The command sub number.
        /// </value>
        public byte CommandSubNumber { get; set; }                              // command sub number

        /// <summary>
        /// Gets or sets the process ID.
        /// </summary>
        /// <value>The process ID.</value>
        public byte ProcessID { get; set; }

        /// <summary>
        /// Gets or sets the device ID.
        /// </summary>
        /// <value>
        /// The device ID.
        /// </value>
        public byte DeviceID { get; set; }                              // in case that more
        // then one device is
        // connected to a
        // device TCP/IP,
        // RSxx or USB

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public ushort Status { get; set; }                              // status

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        public ushort Length { get; set; }                              // data length

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public byte[] Data
        {
            get
            {
                return _data;
            }
            set
            {
                // Length is stored as a ushort, so larger arrays are rejected. A null value throws
                // NullReferenceException here.
                if (value.Length > 0xFFFF)
                {
                    throw new ArgumentException("Array length exceeds maximum data size".Localize());
                }
                _data = value;
                // Length always follows Data when Data is assigned; setting Length directly breaks
                // that link.
                Length = (ushort)_data.Length;
            }
        }

        /// <summary>
        /// Gets or sets the CRC32.
        /// </summary>
        /// <value>
        /// The CRC32.
        /// </value>
        public uint CRC32 { get; set; }                                                           // 32 bit CRC check sum
        #endregion

        private byte[] _data;
        #endregion
        #region Building frames
        /// <summary>
        /// Creates from frame.
        /// </summary>
        /// <param name="frame">The frame.</param>
        public static DeviceComProtocol CreateFromFrame(byte[] frame)
        {
            // This rejects only frames shorter than 16 bytes, and throws on a null frame.
            if (frame.Length < HeaderLength + FooterLength)
            {
                return null;
            }

            DeviceComProtocol dcp = new DeviceComProtocol
            {
                Source = frame[OffsetSource],
                Destination = frame[OffsetDestination],
                CommandClass = frame[OffsetCommandClass],
                CommandNumber = frame[OffsetCommandNumber],
                CommandSubNumber = frame[OffsetCommandSubNumber],
                ProcessID = frame[OffsetProcessID],
                DeviceID = frame[OffsetDeviceID],
                Status = BitConverter.ToUInt16(frame, OffsetStatusLowByte),
                Length = BitConverter.ToUInt16(frame, OffsetLengthLowByte)
            };
            // If the frame is shorter than the declared length, Data stays null while Length still
            // holds the declared value.
            if (frame.Length >= dcp.Length + DeviceComProtocol.HeaderLength)
            {
                dcp.Data = new byte[dcp.Length];
                Array.Copy(frame, DeviceComProtocol.HeaderLength, dcp.Data, 0, dcp.Length);
            }
            // If the frame is truncated, the CRC stays 0.
            if (frame.Length >= DeviceComProtocol.HeaderLength + dcp.Length + DeviceComProtocol.FooterLength)
            {
                // Read little-endian, whereas GetFrame writes the CRC big-endian, so a parsed CRC
                // does not round-trip.
                dcp.CRC32 = BitConverter.ToUInt32(frame, DeviceComProtocol.HeaderLength + dcp.Length);
            }
            return dcp;
        }

        /// <summary>
        /// Creates the frame. 
        /// </summary>
        /// <param name="destination">The destination.</param>
        /// <param name="source">The source.</param>
        /// <param name="cmdCls">The command cls.</param>
        /// <param name="cmdNbr">The command NBR.</param>
        /// <param name="cmdSubNbr"></param>
        /// <param name="processID">The process ID.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="status">The status.</param>
        /// <param name="data">The out data.</param>
        /// <returns></returns>
        public static byte[] CreateFrame(byte destination, byte source, byte cmdCls, byte cmdNbr, byte cmdSubNbr, byte processID, byte deviceID,
                                         ushort status, byte[] data)
        {
            // Example: 3 data bytes give a frame of 12 + 3 + 4 = 19 bytes. Throws if data is null.
            byte[] check = new byte[DeviceComProtocol.HeaderLength + data.Length + DeviceComProtocol.FooterLength];
            check[OffsetDestination] = destination;
            check[OffsetSource] = source;
            check[OffsetCommandClass] = cmdCls;
            check[OffsetCommandNumber] = cmdNbr;
            check[OffsetCommandSubNumber] = cmdSubNbr;
            check[OffsetProcessID] = processID;
            check[OffsetDeviceID] = deviceID;
            check[OffsetStatusLowByte] = (byte)status;
            check[OffsetStatusHighByte] = (byte)(status >> 8);
            check[OffsetLengthLowByte] = (byte)data.Length;
            check[OffsetLengthHighByte] = (byte)(data.Length >> 8);
            Array.Copy(data, 0, check, OffsetData, data.Length);
            // The CRC trailer is always zero here.
            check[check.Length - 4] = 0;
            check[check.Length - 3] = 0;
            check[check.Length - 2] = 0;
            check[check.Length - 1] = 0;

            return (check);
        }


        /// <summary>
        /// Gets the frame. 
        /// </summary>
        /// <returns></returns>
        public byte[] GetFrame()
        {
            // Uses Length rather than Data.Length, so the two must agree. If Data is null the data
            // area is left as zeros.
            byte[] check = new byte[OffsetData + Length + FooterLength];
            check[OffsetDestination] = Destination;
            check[OffsetSource] = Source;
            check[OffsetCommandClass] = CommandClass;
            check[OffsetCommandNumber] = CommandNumber;
            check[OffsetCommandSubNumber] = CommandSubNumber;
            check[OffsetProcessID] = ProcessID;
            check[OffsetDeviceID] = DeviceID;
            check[OffsetStatusLowByte] = (byte)Status;
            check[OffsetStatusHighByte] = (byte)(Status >> 8);
            check[OffsetLengthLowByte] = (byte)Length;
            check[OffsetLengthHighByte] = (byte)(Length >> 8);
            if (Data != null)
            {
                // Throws if Length is greater than Data.Length.
                Array.Copy(Data, 0, check, OffsetData, Length);
            }
            // The CRC is written most significant byte first, unlike the little-endian status and
            // length fields.
            check[check.Length - 4] = (byte)(CRC32 >> 24);
            check[check.Length - 3] = (byte)(CRC32 >> 16);
            check[check.Length - 2] = (byte)(CRC32 >> 8);
            check[check.Length - 1] = (byte)CRC32;
            return (check);
        }
        #endregion

    }   // end class DeviceComProtocol


    /// <summary>
    /// Represents the SOLVOTIA protocol, i.e. a dataset that will be send to or received from a spectrometer.
    /// The protocol was summarized for easier readability and thus I discarded the deviceID and status parts of commands.
    /// </summary>
    public static class SolvoTiaProtocol
    {
        /// <summary>
        /// Offset of destination in SOLVOTIA frame.
        /// </summary>
        internal const int OffsetDestination = 0x00;

        /// <summary>
        /// Offset of source in SOLVOTIA frame
        /// </summary>
        internal const int OffsetSource = 0x01;
        /// <summary>
        /// Offset of frame length.
        /// </summary>
        internal const int OffsetLength = 0x02;

        /// <summary>
        /// Offset of command class in SOLVOTIA frame.
        /// </summary>
        internal const int OffsetCommandClass = 0x03;

        /// <summary>
        /// Offset of command number in SOLVOTIA frame.
        /// </summary>
        internal const int OffsetCommandNumber = 0x04;
        /// <summary>
        /// Offset of process number in SOLVOTIA frame.
        /// </summary>
        internal const int OffsetProcessID = 0x05;
        /// <summary>
        /// Offset of command sub-number in SOLVOTIA frame.
        /// </summary>
        internal const int OffsetCommandSubNumber = 0x06;
        /// <summary>
        /// Offset of data in SOLVOTIA frame.
        /// </summary>
        internal const int OffsetData = 0x07;
        /// <summary>
        /// Length of header part in SOLVOTIA frame (excluding device id & status).
        /// </summary>
        internal const int HeaderLength = 0x07;

        /// <summary>
        /// Offset of device id for command numbers >= 160.
        /// </summary>
        internal const int OffsetDeviceID = 0x07;

        /// <summary>
        /// Offset of data part in device id command numbers only.
        /// </summary>
        internal const int OffsetDeviceIDData = 0x08;

        /// <summary>
        /// Length of header part in SOLVOTIA frame including device id part only.
        /// </summary>
        internal const int DeviceIDHeaderLength = 8;

        /// <summary>
        /// Offset of status part in command numbers >= 160 only.
        /// </summary>
        internal const int OffsetStatus = 0x08;

        /// <summary>
        /// Offset of data in command numbers >= 160 only.
        /// </summary>
        internal const int OffsetDeviceIDStatusData = 0x0A;

        /// <summary>
        /// Length of header part in SOLVOTIA frame including device id and status parts.
        /// </summary>
        internal const int DeviceIDStatusHeaderLength = 10;

        /// <summary>
        /// Indicating that frame has additionally device id and status bytes.
        /// </summary>
        internal const byte DeviceIDStatusCommandNumberThreshold = 0xA0;

        #region Methods

        /// <summary>
        /// Creates from frame.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="remainingFrame">The remaining frame.</param>
        public static DeviceComProtocol CreateFromFrame(byte[] frame, out byte[] remainingFrame)
        {
            // Build header first
            DeviceComProtocol result = new DeviceComProtocol
            {
                Destination = frame[OffsetDestination],
                Source = frame[OffsetSource],
                Length = frame[OffsetLength],
                CommandClass = frame[OffsetCommandClass],
                CommandNumber = frame[OffsetCommandNumber],
                CommandSubNumber = frame[OffsetCommandSubNumber],
                ProcessID = frame[OffsetProcessID]
            };
            // Command numbers of 0xA0 and above carry a device ID byte and two status bytes after
            // the 7-byte header.
            int numberOfHeaders = SolvoTiaProtocol.HeaderLength;
            if (result.CommandNumber >= DeviceIDStatusCommandNumberThreshold)
            {
                result.DeviceID = frame[SolvoTiaProtocol.OffsetDeviceID];
                result.Status = BitConverter.ToUInt16(frame, SolvoTiaProtocol.OffsetStatus);
                // Deducts the device ID and status bytes from the length byte so that it counts
                // the data bytes plus 2.
                result.Length -= 3;
                numberOfHeaders = SolvoTiaProtocol.DeviceIDStatusHeaderLength; // 7 + 1 + 2
            }
            // Copy only expected number of data bytes, ignore the rest.
            result.Data = new byte[result.Length - 2];
            // Throws if the frame is shorter than its declared data.
            System.Array.Copy(frame, numberOfHeaders, result.Data, 0, result.Data.Length);
            // Calculate remaining bytes for further processing.
            if (frame.Length > numberOfHeaders + result.Length)
            {
                remainingFrame = new byte[frame.Length - numberOfHeaders - result.Length];
                System.Array.Copy(frame, numberOfHeaders + result.Length, remainingFrame, 0, remainingFrame.Length);
            }
            else
            {
                remainingFrame = null;
            }

            return result;
        }

        /// <summary>
        /// Creates the frame.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        public static byte[] CreateFrame(DeviceComProtocol protocol)
        {
            // Outgoing frames with a high command number add only the device ID byte, not the
            // status, so they are 8 bytes before the data.
            int numberOfHeaders = SolvoTiaProtocol.HeaderLength;
            if (protocol.CommandNumber >= SolvoTiaProtocol.DeviceIDStatusCommandNumberThreshold)
            {
                numberOfHeaders = SolvoTiaProtocol.DeviceIDHeaderLength;  //  With device id
            }
            byte[] result = new byte[numberOfHeaders + protocol.Data.Length];
            result[SolvoTiaProtocol.OffsetDestination] = protocol.Destination;
            result[SolvoTiaProtocol.OffsetSource] = protocol.Source;
            // The length byte excludes the first 5 header bytes. Example: 2 data bytes with an
            // 8-byte header give 5. Values are truncated to one byte.
            result[SolvoTiaProtocol.OffsetLength] = (byte)(protocol.Data.Length + numberOfHeaders - 5);
            result[SolvoTiaProtocol.OffsetCommandClass] = protocol.CommandClass;
            result[SolvoTiaProtocol.OffsetCommandNumber] = protocol.CommandNumber;
            result[SolvoTiaProtocol.OffsetProcessID] = protocol.ProcessID;
            result[SolvoTiaProtocol.OffsetCommandSubNumber] = protocol.CommandSubNumber;
            if (protocol.CommandNumber >= SolvoTiaProtocol.DeviceIDStatusCommandNumberThreshold)
            {
                result[SolvoTiaProtocol.OffsetDeviceID] = protocol.DeviceID;
            }
            System.Array.Copy(protocol.Data, 0, result, numberOfHeaders, protocol.Data.Length);
            return result;
        }

        #endregion
    }   // ennd class SolvoTiaProtocol
}
