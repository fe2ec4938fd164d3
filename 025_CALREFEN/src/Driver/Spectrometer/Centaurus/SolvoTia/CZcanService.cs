/*
 * Runs device commands over a COM CAN port class and turns each answer into a raw frame for the
 * command. ExecuteCmd installs the command as the current receiver. For every message in its pipe
 * it sends the request with SendReadCan29Msg, feeds the returned answer into ReceiveEventHandler
 * and waits for the command to finish. ReceiveEventHandler splits the answer data, rebuilds a
 * frame with DeviceComProtocol.CreateFrame and passes it to the command through OnFrameReceived.
 * _deviceCmd and OnFrameReceived are shared between the two and only changed under
 * _executeCmdLockObject.
 */
using System;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    public partial class CZcanService : CZCANSRVLib.PortClass, IDisposable, IDeviceComService
    {

        #region Fields

        private const ushort UsbMaximumDataBytes = 127;

        private readonly DeviceConnectionType _connectionType;

        #endregion

        /// <summary>
        /// Service-wide timeout; each send and each wait uses the larger of this and the command's
        /// own TimeoutMs, so 500 and 2000 give 2000.
        /// </summary>
        public int TimeoutMs { get; set; }

        public int MaximumTransmissionUnit
        {
            get { return _maximumTransmissionUnit; }
            // Values above UsbMaximumDataBytes are ignored without error, so setting 200 keeps the
            // previous value while 100 is stored.
            set
            {
                if (value > CZcanService.UsbMaximumDataBytes)
                {
                    return;
                }

                _maximumTransmissionUnit = value;
            }
        }

        public bool IsOpen { get; protected set; }
        protected short ProcessID { get; set; }

        #region Private fields

        /// <summary>
        /// Guards _deviceCmd and OnFrameReceived together, so a frame is never delivered to a
        /// command after ExecuteCmd has detached it.
        /// </summary>
        private readonly object _executeCmdLockObject;
        private IDeviceCmd _deviceCmd;
        private int _maximumTransmissionUnit;
        #endregion

        private event DeviceComEventHandler OnFrameReceived;

        public virtual void ReceiveEventHandler(CZCANSRVLib.CZCom_MessageType msgType, short dest, short source, short cmdCls, short cmdNbr, short cmdSubNbr, short processID, object data)
        {
            // Cheap exit when no command is running, before taking the lock.
            if (_deviceCmd == null || OnFrameReceived == null)
            {
                return;
            }

            lock (_executeCmdLockObject)
            {
                // Double check because of multi threading
                if (_deviceCmd == null || OnFrameReceived == null)
                {
                    return;
                }

                #region Convert DeviceCommand message to byte stream to be decoded

                // The response stream of USB-CAN16 can not be converted into DeviceCommand
                // forthwith, because the USB-CAN16 driver does not necessarily provide status and deviceid incoming.
                // So polling the assumed missing data from the driver.

                byte remoteDeviceID = 0;
                ushort remoteStatus = 0;
                byte[] commandData;

                // Data other than a byte array, null included, yields empty command data with
                // device ID and status 0.
                if (data != null && data.GetType() == typeof(byte[]))
                {
                    byte[] dataBytes = (byte[])data;
                    if (!_deviceCmd.IsAddDeviceIDToData && !_deviceCmd.IsAddStatusToData)
                    {
                        commandData = dataBytes;
                    }
                    else
                    {
                        // With both flags set, the layout is one device-ID byte, a two-byte status
                        // in machine byte order, then command data: {05, 01, 00, AA} gives ID 5,
                        // status 1 on a little-endian machine and data {AA}. If fewer than two
                        // bytes follow the ID, status stays 0 and those bytes become command data.
                        int currentIndex = 0;
                        if (_deviceCmd.IsAddDeviceIDToData && dataBytes.Length > currentIndex)
                        {
                            remoteDeviceID = dataBytes[0];
                            currentIndex += 1;
                        }

                        if (_deviceCmd.IsAddStatusToData && dataBytes.Length > currentIndex + 1)
                        {
                            remoteStatus = BitConverter.ToUInt16(dataBytes, currentIndex);
                            currentIndex += 2;
                        }

                        if (dataBytes.Length > currentIndex)
                        {
                            commandData = new byte[dataBytes.Length - currentIndex];
                            Array.Copy(dataBytes, currentIndex, commandData, 0, commandData.Length);
                        }
                        else
                        {
                            commandData = new byte[0];
                        }
                    }
                }
                else
                {
                    commandData = new byte[0];
                }

                // The short arguments are cast to byte, keeping only their low eight bits.
                var rawFrame = DeviceComProtocol.CreateFrame((byte)dest,
                                                             (byte)source,
                                                             (byte)cmdCls,
                                                             (byte)cmdNbr,
                                                             (byte)cmdSubNbr,
                                                             (byte)processID,
                                                             remoteDeviceID,
                                                             remoteStatus,
                                                             commandData);
                #endregion

                // Delivery happens inside the lock, so ExecuteCmd cannot detach the handler while
                // the frame is being handled.
                CenCommandLogger.LogFrame(CenMessageType.Receive, _deviceCmd, rawFrame);
                OnFrameReceived(rawFrame);
            }
        }

        /// <summary>
        /// Executes the command and waits until it's done.
        /// </summary>
        /// <returns><c>true</c>, if cmd was executed, <c>false</c> otherwise.</returns>
        /// <param name="cmd">Cmd.</param>
        public bool ExecuteCmd(IDeviceCmd cmd)
        {
            bool ret;
            lock (_executeCmdLockObject)
            {
                // The command is installed before the first send so its answers can be delivered.
                _deviceCmd = cmd;
                OnFrameReceived += cmd.FrameReceivedHandler;
            }

            ret = true;

            // Prepares the command's pipe for the current transmission unit size; MessageInPipe
            // then decides whether another round trip follows.
            cmd.ResetRequest(MaximumTransmissionUnit);

            object answerData = null;
            // Stops when the command has no more messages or when a send or wait fails; a failure
            // leaves ret false as the result.
            while (cmd.MessageInPipe && ret)
            {
                cmd.StartRequest();
                var data = cmd.CZcanSendData;
                CenCommandLogger.LogFrame(CenMessageType.Send, cmd, ProcessID, data);
                ret = SendReadCan29Msg(cmd.DestAddr,
                                                cmd.SrcAddr,
                                                cmd.CmdClass,
                                                cmd.CmdNr,
                                                cmd.CmdSubNr,
                                                data,
                                                ref answerData,
                                                ProcessID,
                                                cmd.TimeoutMs > TimeoutMs ? cmd.TimeoutMs : TimeoutMs);

                if (ret)
                {
                    byte lookUpAnswerClass;
                    // Answers are passed on under the class the lookup table maps the request
                    // class to, or under the request class itself when it has no entry.
                    if (DeviceComProtocol.CommandAnswerLookupTable.ContainsKey(cmd.CmdClass))
                    {
                        lookUpAnswerClass = DeviceComProtocol.CommandAnswerLookupTable[cmd.CmdClass];
                    }
                    else
                    {
                        lookUpAnswerClass = cmd.CmdClass;
                    }

                    // The synchronous answer goes through ReceiveEventHandler like any other
                    // reply, so the command receives it as a frame.
                    ReceiveEventHandler(CZCANSRVLib.CZCom_MessageType.czcMessageCan29, cmd.DestAddr, cmd.SrcAddr, lookUpAnswerClass, cmd.CmdNr, cmd.CmdSubNr, ProcessID, answerData);
                    ret = cmd.WaitFinished(cmd.TimeoutMs > TimeoutMs ? cmd.TimeoutMs : TimeoutMs);
                }
            }

            lock (_executeCmdLockObject)
            {
                // With the command cleared, later incoming data is dropped until the next
                // ExecuteCmd.
                _deviceCmd = null;
                OnFrameReceived -= cmd.FrameReceivedHandler;
            }

            return ret;
        }

        public void ErrorEventHandler(CZCANSRVLib.CZCom_Error nErr, short pPid, string pErr)
        {}

#region IDisposable implementation

        public void Dispose()
        {
            // After Dispose(true) the finalizer is suppressed, so cleanup does not run a second
            // time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~CZcanService()
        {
            Dispose(false);
        }

#endregion
    }
}
