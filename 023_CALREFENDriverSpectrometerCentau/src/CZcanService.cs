/*
 * Connects device command objects to a CAN server link. ExecuteCmd binds a command as the current
 * one, then repeatedly asks it for send data, sends that data with a blocking send-and-read call
 * and feeds the reply back through ReceiveEventHandler. ReceiveEventHandler strips an optional
 * leading device ID byte and two-byte status from the reply, rebuilds a full protocol frame, logs
 * it and passes it to the bound command's frame handler. Both methods share _deviceCmd and the
 * OnFrameReceived event under one lock, so a reply that arrives while no command is bound is
 * dropped.
 */
using System;
using System.Linq;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CZCANSRVLib;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Usb.Legacy
{
    public partial class CZcanService : PortClass, System.IDisposable,
                                IDeviceComService
    {
        #region variables

        /// <summary>
        /// Upper bound for MaximumTransmissionUnit; the setter ignores any larger value.
        /// </summary>
        private const ushort UsbMaximumDataBytes = 127;
        private readonly DeviceConnectionType _connectionType;
        private readonly object _executeCmdLockObject;
        private IDeviceCmd _deviceCmd;
        private int _maximumTransmissionUnit;


        #endregion

        #region properties

        public int TimeoutMs { get; set; }

        public int MaximumTransmissionUnit
        {
            get
            {
                return _maximumTransmissionUnit;
            }
            set
            {
                // A value above 127 is silently ignored and the previous unit is kept, so setting
                // 200 leaves it unchanged; zero and negative values pass this check.
                if (value <= UsbMaximumDataBytes)
                    _maximumTransmissionUnit = value;
            }
        }

        public bool IsOpen { get; protected set; }

        protected short ProcessID { get; set; }

        #endregion

        #region events

        private event DeviceComEventHandler OnFrameReceived;
        #endregion

        #region CZCommMsg interface

        /// <summary>
        /// Turns a raw reply into a protocol frame for the bound command; the check is repeated
        /// inside the lock because ExecuteCmd may unbind the command between the first test and
        /// taking the lock.
        /// </summary>
        public virtual void ReceiveEventHandler(CZCom_MessageType msgType, short dest, short source, short cmdCls, short cmdNbr, short cmdSubNbr, short processID, object data)
        {
            // Quick exit if not operation is running.
            if (_deviceCmd == null || OnFrameReceived == null)
                return;

            // Synchronize pipe lock.
            lock (_executeCmdLockObject)
            {
                // Quick exit if no operation is running anymore.
                if (_deviceCmd == null || OnFrameReceived == null)
                    return;

                // These defaults are used when the command expects no device ID or status prefix,
                // or when the reply is too short to hold one.
                byte deviceID = 0;
                ushort status = 0;
                byte[] frameData;

                // Convert data to byte.
                if (data != null && data.GetType() == typeof(byte[]))
                {
                    var ret = (byte[])data;
                    // With both flags set, byte 0 is the device ID, bytes 1-2 are the status and
                    // the rest is payload; for example, a 5-byte reply gives a status from bytes
                    // 1-2 and a 2-byte payload.
                    if (_deviceCmd.IsAddDeviceIDToData || _deviceCmd.IsAddStatusToData)
                    {
                        int offset = 0;

                        // Read DevID.
                        if (_deviceCmd.IsAddDeviceIDToData && ret.Length > offset)
                        {
                            deviceID = ret[0];
                            offset += sizeof(byte);
                        }

                        // Read Status.
                        if (_deviceCmd.IsAddStatusToData && ret.Length >= offset + sizeof(ushort))
                        {
                            // BitConverter reads the two bytes in the host's byte order.
                            status = BitConverter.ToUInt16(ret, offset);
                            offset += sizeof(ushort);
                        }

                        // Read data.
                        if (ret.Length > offset)
                        {
                            // If nothing remains after the prefix, the else branch below passes an
                            // empty payload instead of failing.
                            frameData = new byte[ret.Length - offset];
                            Array.Copy(ret, offset, frameData, 0, frameData.Length);
                        }
                        else
                            frameData = new byte[0];
                    }
                    else
                        frameData = ret;
                }
                else
                    frameData = new byte[0];

                //Create data frame.
                byte[] frame = DeviceComProtocol.CreateFrame((byte)dest, (byte)source, (byte)cmdCls, (byte)cmdNbr,
                    (byte)cmdSubNbr, (byte)processID, deviceID, status, frameData);

                // Log frame.
                CenCommandLogger.LogFrame(CenMessageType.Incoming, _deviceCmd, frame, "");

                // Pipe to command.
                OnFrameReceived(frame);
            }
        }

        #endregion

        #region public

        /// <summary>
        /// Runs one command to completion synchronously and returns false as soon as a
        /// send-and-read or the wait for completion fails; both steps use the larger of the
        /// command's and this service's timeout.
        /// </summary>
        public bool ExecuteCmd(IDeviceCmd cmd)
        {
            // Bind event handlers.
            lock (_executeCmdLockObject)
            {
                _deviceCmd = cmd;
                // Binding before the loop lets ReceiveEventHandler route replies to this command.
                OnFrameReceived += cmd.FrameReceivedHandler;
            }

            // Run loop sending and receiving bytes until cmd is finished or failed.
            bool ret = true;
            // Resets the command's request state for the current transmission unit; the loop then
            // runs while the command reports messages still to send.
            cmd.ResetRequest(MaximumTransmissionUnit);
            object rxData = null;
            while (cmd.MessageInPipe && ret)
            {
                cmd.StartRequest();
                byte[] sendData = cmd.BuildSolvoTiaSendData();
                // Log
                CenCommandLogger.LogFrame(CenMessageType.Outgoing, cmd, ProcessID, sendData);
                // Send data.
                ret = SendReadCan29Msg(
                    cmd.DestAddr,
                    cmd.SrcAddr,
                    cmd.CmdClass,
                    cmd.CmdNr,
                    cmd.CmdSubNr,
                    sendData, ref rxData, ProcessID,
                    System.Math.Max(cmd.TimeoutMs, TimeoutMs));

                if (ret)
                {
                    // The reply is reported under the answer class mapped from the command class
                    // when the lookup table has an entry for it, and otherwise under the command
                    // class itself.
                    byte messageType = DeviceComProtocol.CommandAnswerLookupTable.ContainsKey(cmd.CmdClass)
                        ? DeviceComProtocol.CommandAnswerLookupTable[cmd.CmdClass]
                        : cmd.CmdClass;

                    // Proceed answer.
                    ReceiveEventHandler(CZCom_MessageType.DEVICE_COMMAND_ANS, cmd.DestAddr, cmd.SrcAddr,
                        messageType, cmd.CmdNr, cmd.CmdSubNr, ProcessID, rxData);
                    // Wait for cmd to finish or failed.
                    ret = cmd.WaitFinished(System.Math.Max(cmd.TimeoutMs, TimeoutMs));
                }
            }

            // Unbind event handlers.
            lock (_executeCmdLockObject)
            {
                // Once the command is cleared, later replies exit early in ReceiveEventHandler.
                _deviceCmd = null;
                OnFrameReceived -= cmd.FrameReceivedHandler;
            }

            return ret;
        }

        #endregion

        /// <summary>
        /// Errors delivered to this handler are discarded.
        /// </summary>
        public void ErrorEventHandler(CZCom_Error nErr, short pPid, string pErr)
        {
        }

        #region IDispose Members

        /// <summary>
        /// Standard dispose pattern: the finalizer calls Dispose(false), and explicit disposal
        /// suppresses the finalizer after Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion

        ~CZcanService()
        {
            Dispose(false);
        }
    }
}
