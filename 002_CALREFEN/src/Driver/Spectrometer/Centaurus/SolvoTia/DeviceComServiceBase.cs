/*
 * Provides the transport-independent half of the device link: subclasses open, close and send,
 * while this class frames commands and routes replies. Each instance takes a process ID from 16 to
 * 255 out of a static weak table and writes it into byte 6 of every outgoing frame. ExecuteCmd
 * registers the command's handler, sends the command's frames one by one and waits for each to
 * finish. Subclasses write received bytes into the 64 KiB ring buffer and call
 * IncomingDataReceived, which cuts complete frames by their length field. DeployFrame then passes
 * each frame to the running command or to handlers registered for the logical address in byte 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor;
using CALREFEN.Common.Logging;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    public abstract class DeviceComServiceBase : IDeviceComService
    {
        #region fields

        /// <summary>
        /// Lower bound for reply waits: ExecuteCmd waits the larger of this and the command's own
        /// timeout.
        /// </summary>
        public static readonly int DefaultTimeoutMs = 1000;

        private IDeviceCmd _deviceCmd;

        private int _maximumTransmissionUnit;
        /// <summary>
        /// Upper limit for MaximumTransmissionUnit; the setter ignores larger values.
        /// </summary>
        protected int _deviceComMaximumTransmissionUnit = 200;

        public string _usbNameIpAddress; // usb name or ip address for viusal feedback
        private int _port; // port number for TCP/IP

        /// <summary>
        /// Ring buffer: a frame may start near the end and continue at index 0, which
        /// IncomingDataReceived handles by copying.
        /// </summary>
        protected readonly byte[] IncomingBuffer = new byte[0x10000]; // 64 kB should be enough buffer space (short frames from data center /w APT/HighSteam/TDI manipulations // /w long frames from sensor about 32kB/frame @ 4 lines FVB/FT)

        protected int IncomingBufferIncomingPointer;
        /// <summary>
        /// Index of the first byte not yet parsed into a frame; IncomingDataReceived advances it by
        /// whole frames and wraps it at the buffer length.
        /// </summary>
        protected int IncomingBufferDataPointer;

        /// <summary>
        /// Guards the handler event, the logical-address map and _deviceCmd, which the receive path
        /// and command callers touch from different threads.
        /// </summary>
        private readonly object _executeCmdLockObject = new object();
        protected readonly object CommunicationLockObject = new object();

        /// <summary>
        /// Static and shared by all instances, so every access must hold a lock on this table. It
        /// holds its instances weakly, so a dropped instance is collected and its ID is free again.
        /// </summary>
        protected static readonly ConditionalWeakTable<DeviceComServiceBase, object> ProcessIDPool = new ConditionalWeakTable<DeviceComServiceBase, object>();
        /// <summary>
        /// Written into byte 6 of outgoing frames and compared with byte 6 of incoming frames; 0
        /// means no ID is held.
        /// </summary>
        private byte _processID = 0x00;

        /// <summary>
        /// Maps a frame handler to the logical address it expects in byte 0 of incoming frames.
        /// </summary>
        protected readonly Dictionary<DeviceComEventHandler, byte> _onFrameReceivedEventMap = new Dictionary<DeviceComEventHandler, byte>();

        protected event DeviceComEventHandler OnFrameReceivedForThisProcess;

        protected volatile bool _isReceiving;

        #endregion

        #region C'tor/D'tor

        /// <summary>
        /// The MTU is set through the property so the cap check applies. AssignProcessId runs last
        /// and throws NotSupportedException when all 240 IDs from 16 to 255 are taken.
        /// </summary>
        protected DeviceComServiceBase()
        {
            TimeoutMs = DefaultTimeoutMs;

            IncomingBufferDataPointer = 0;
            IncomingBufferIncomingPointer = 0;
            MaximumTransmissionUnit = _deviceComMaximumTransmissionUnit;

            AssignProcessId();
        }

        /// <summary>
        /// Returns the process ID to the pool when the instance is finalized.
        /// </summary>
        ~DeviceComServiceBase()
        {
            FreeProcessId();
        }

        #endregion

        #region properties

        public int TimeoutMs { get; set; }

        public int MaximumTransmissionUnit
        {
            get { return _maximumTransmissionUnit;}
            set
            {
                // Values above the cap are dropped silently, leaving the previous MTU in place;
                // there is no lower bound.
                if (value <= _deviceComMaximumTransmissionUnit)
                {
                    _maximumTransmissionUnit = value;
                }
            }
        }

        #endregion

        #region public/protected methods

        /// <summary>
        /// Gives this instance the lowest process ID from 16 to 255 that no live instance holds. If
        /// 16 and 17 are taken, it receives 18. A second call on an instance that already has an ID
        /// changes nothing.
        /// </summary>
        public void AssignProcessId()
        {
            int freeProcessId = -1;

            lock (ProcessIDPool)
            {
                if(ProcessIDPool.TryGetValue(this, out _))
                {
                    return;
                }

                bool[] processIdIsUsed = new bool[256];
                foreach (var entry in ProcessIDPool)
                {
                    processIdIsUsed[(byte)entry.Value] = true;
                }

                for (int processId = 16; processId < processIdIsUsed.Length; processId++) // first 16 addresses are reserved addresses range
                {
                    if(!processIdIsUsed[processId])
                    {
                        freeProcessId = processId;
                        break;
                    }
                }

                if((freeProcessId != -1) && (freeProcessId < 256))
                {
                    _processID = (byte)freeProcessId;
                    ProcessIDPool.Add(this, _processID);
                }
            }

            // Checked after the lock is released, so the exception does not hold the shared pool
            // lock.
            if(-1 == freeProcessId)
            {
	            throw new NotSupportedException("No valid process ID available".Localize());
            }
        }

        /// <summary>
        /// Removes this instance from the pool and resets its ID to 0; calling it when no ID is
        /// held does nothing. Exceptions are logged and not rethrown, because the finalizer calls
        /// this method.
        /// </summary>
        public void FreeProcessId()
        {
            try
            {
                lock (ProcessIDPool)
                {
                    if (ProcessIDPool.TryGetValue(this, out _))
                    {
                        ProcessIDPool.Remove(this);
                        _processID = 0; // 0 is reserved address for any process
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Information(e);
            }
        }

        /// <summary>
        /// Stores the address and port so ExecuteCmd can reopen the same connection after a
        /// transport exception.
        /// </summary>
        public bool Open(string usbNameIpAddress, int port)
        {
            _usbNameIpAddress = usbNameIpAddress;
            _port = port;

            return OpenInternal(_usbNameIpAddress, _port);
        }

        /// <summary>
        /// Returns true only when every frame of the command was sent and each wait succeeded. Any
        /// failure ends the loop, and the command's handler is removed in all cases by the finally
        /// block.
        /// </summary>
        public bool ExecuteCmd(IDeviceCmd cmd)
        {
            RegisterCommandForThisProcess(cmd);
            var commandSucceded = true;

            try
            {
                // Prepares the command to split its request into frames of at most
                // MaximumTransmissionUnit bytes; MessageInPipe stays true while frames remain.
                cmd.ResetRequest(MaximumTransmissionUnit);

                while (cmd.MessageInPipe && commandSucceded)
                {
                    var deviceComSendFrame = cmd.BuildDeviceComSendFrame();
                    // Stamps this instance's process ID so DeployFrame can recognise replies meant
                    // for it.
                    deviceComSendFrame[6] = _processID;

                    cmd.StartRequest();

                    try
                    {
                        CenCommandLogger.LogFrame(CenMessageType.Outgoing, cmd, deviceComSendFrame, _usbNameIpAddress);
                        SendData(deviceComSendFrame);
                    }
                    catch (System.Net.Sockets.SocketException e)
                    {
                        // Socket and communication errors close and reopen the connection so the
                        // next command has a fresh link. This command still fails and is not
                        // resent.
                        Logger.Warning($"{cmd}, {_usbNameIpAddress}: {e}");
                        Close();
                        OpenInternal(_usbNameIpAddress, _port);
                        commandSucceded = false;
                        break;
                    }
                    catch (System.ServiceModel.CommunicationException e)
                    {
                        Logger.Warning($"{cmd}, {_usbNameIpAddress}: {e}");
                        Close();
                        OpenInternal(_usbNameIpAddress, _port);
                        commandSucceded = false;
                        break;
                    }
                    catch (Exception e)
                    {
                        // Other send errors fail the command without reconnecting.
                        Logger.Warning($"{cmd}, {_usbNameIpAddress}: {e}");
                        commandSucceded = false;
                        break;
                    }

                    // Uses the longer timeout: a command with 10000 ms waits 10000 ms, and one
                    // with 0 waits the 1000 ms default.
                    commandSucceded = cmd.WaitFinished(cmd.TimeoutMs > TimeoutMs ? cmd.TimeoutMs : TimeoutMs);
                }
            }
            finally
            {
                UnregisterCommandForThisProcess(cmd);
            }

            return commandSucceded;
        }

        #endregion

        #region IDeviceComService implementation

        public abstract bool IsOpen { get; }

        protected abstract bool OpenInternal(string usbNameIpAddress, int port);
        public abstract bool Close();
        public abstract void SendData(byte[] buffer);

        #endregion

        #region protected IncomingDataReceived method

        /// <summary>
        /// size is the number of unparsed bytes starting at IncomingBufferDataPointer. A frame is a
        /// 12-byte header, a payload whose length is stored little-endian in header bytes 10 and
        /// 11, and a 4-byte trailer. Bytes 0x20 and 0x01 give 288 payload bytes and 304 in total.
        /// Frames are cut while complete ones remain; an incomplete frame stays in place for a
        /// later call.
        /// </summary>
        protected void IncomingDataReceived(int size)
        {
            byte[] frameBuffer;

            do
            {
                // reset
                frameBuffer = null;

                // Fewer than 16 bytes cannot hold even an empty frame, so nothing is read and the
                // loop ends.
                if (16 <= size)
                {
                    // Indices wrap at the buffer end: with the data pointer at 65530, header byte
                    // 10 is read from index 4.
                    var direct = IncomingBuffer[((IncomingBufferDataPointer + 10) < IncomingBuffer.Length) ? (IncomingBufferDataPointer + 10) : ((IncomingBufferDataPointer + 10) - IncomingBuffer.Length)];
                    var shifted = (ushort)(IncomingBuffer[((IncomingBufferDataPointer + 11) < IncomingBuffer.Length) ? (IncomingBufferDataPointer + 11) : ((IncomingBufferDataPointer + 11) - IncomingBuffer.Length)] << 8);

                    var frameSize = (ushort)(shifted + direct); 
                    var frameSizeWithHeadAndCrc = 12 + frameSize + 4;

                    if (frameSizeWithHeadAndCrc <= size)
                    {
                        int startPoint;

                        // A frame lying in one piece is passed in place. One crossing the buffer
                        // end is copied, tail part first and head part second, into a new array
                        // starting at 0.
                        if ((IncomingBufferDataPointer + frameSizeWithHeadAndCrc) <= IncomingBuffer.Length)
                        {
                            frameBuffer = IncomingBuffer;
                            startPoint = IncomingBufferDataPointer;
                        }
                        else
                        {
                            frameBuffer = new byte[frameSizeWithHeadAndCrc];
                            Array.Copy(IncomingBuffer, IncomingBufferDataPointer, frameBuffer, 0, IncomingBuffer.Length - IncomingBufferDataPointer);
                            Array.Copy(IncomingBuffer, 0, frameBuffer, IncomingBuffer.Length - IncomingBufferDataPointer, frameSizeWithHeadAndCrc - (IncomingBuffer.Length - IncomingBufferDataPointer));
                            startPoint = 0;
                        }

                        DeployFrame(frameBuffer, startPoint, frameSizeWithHeadAndCrc);

                        IncomingBufferDataPointer += frameSizeWithHeadAndCrc;
                        if (IncomingBufferDataPointer >= IncomingBuffer.Length)
                        {
                            IncomingBufferDataPointer -= IncomingBuffer.Length;
                        }

                        size -= frameSizeWithHeadAndCrc;
                    }
                }
            } while ((null != frameBuffer) && (size > 0));
        }

        /// <summary>
        /// Frames are dropped only when no logical-address handler is registered and byte 6 does
        /// not match this process ID. With any such handler registered, every frame goes on,
        /// including frames for other processes. Each frame is copied so handlers keep their data
        /// after the ring buffer is overwritten.
        /// </summary>
        protected void DeployFrame(byte[] frameBuffer, int offset, int frameSize)
        {
            lock (_executeCmdLockObject)
            {
                if ((_onFrameReceivedEventMap.Count == 0) && (frameBuffer[offset + 6] != _processID))
                {
                    return;
                }

                if ((null == OnFrameReceivedForThisProcess) && (_onFrameReceivedEventMap.Count == 0))
                {
                    return;
                }

                var receivedFrame = new byte[frameSize];
                Array.Copy(frameBuffer, offset, receivedFrame, 0, frameSize);

                if (null != OnFrameReceivedForThisProcess)
                {
                    CenCommandLogger.LogFrame(CenMessageType.Incoming, _deviceCmd, receivedFrame, _usbNameIpAddress);
                    OnFrameReceivedForThisProcess(receivedFrame);
                }

                foreach (var entry in _onFrameReceivedEventMap)
                {
                    // Only handlers registered for the logical address in byte 0 receive the
                    // frame.
                    if (entry.Value == receivedFrame[0])
                    {
                        entry.Key(receivedFrame);
                    }
                }
            }
        }

        #endregion

        #region Register/Unregister funcions

        /// <summary>
        /// Called by ExecuteCmd for the duration of one command; _deviceCmd is recorded so incoming
        /// frames are logged against that command.
        /// </summary>
        protected void RegisterCommandForThisProcess(IDeviceCmd cmd)
        {
            lock (_executeCmdLockObject)
            {
                OnFrameReceivedForThisProcess += cmd.FrameReceivedHandler;
                _deviceCmd = cmd;
            }
        }

        /// <summary>
        /// Registers a handler for frames carrying this logical address in byte 0, independent of
        /// process ID. Registering the same handler for the same address again does nothing, while
        /// a different address throws ArgumentException.
        /// </summary>
        public void RegisterCommand(IDeviceCmd cmd, byte logicalAddress)
        {
            lock (_executeCmdLockObject)
            {
                _deviceCmd = cmd;

                if(_onFrameReceivedEventMap.ContainsKey(cmd.FrameReceivedHandler))
                {
                    if (_onFrameReceivedEventMap[cmd.FrameReceivedHandler] != logicalAddress)
                    {
                        throw new ArgumentException(string.Format("Command already registered for logical address {0}".Localize(), _onFrameReceivedEventMap[cmd.FrameReceivedHandler]));
                    }
                    return;
                }
                _onFrameReceivedEventMap.Add(cmd.FrameReceivedHandler, logicalAddress);
            }
        }

        protected void UnregisterCommandForThisProcess(IDeviceCmd cmd)
        {
            lock (_executeCmdLockObject)
            {
                OnFrameReceivedForThisProcess -= cmd.FrameReceivedHandler;
                _deviceCmd = null;
            }
        }

        /// <summary>
        /// Removing a handler that is not registered does nothing. In both cases _deviceCmd is
        /// cleared.
        /// </summary>
        public void UnregisterCommand(IDeviceCmd cmd)
        {
            lock (_executeCmdLockObject)
            {
                if (_onFrameReceivedEventMap.ContainsKey(cmd.FrameReceivedHandler))
                {
                    _onFrameReceivedEventMap.Remove(cmd.FrameReceivedHandler);
                }

                _deviceCmd = null;
            }
        }

        #endregion
    }
}
