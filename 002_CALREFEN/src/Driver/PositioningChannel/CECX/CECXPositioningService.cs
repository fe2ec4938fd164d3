/*
 * Drives a positioning controller over up to three TCP connections: a control socket for request
 * and reply command telegrams, an event socket on which the controller pushes status telegrams,
 * and a watchdog socket whose heartbeat telegrams are echoed back. ConnectToPLC may upload boot
 * files and restart the controller when its firmware is missing or differs from the version
 * encoded in an embedded resource name, then starts the worker threads and sends the
 * configuration. The grab thread decodes each status telegram, updates state and status, and
 * queues event telegrams for the thrower thread, which raises the public events against the last
 * path written. Paths are streamed one telegram per move and per action position between two state
 * switches, and controller timestamps are mapped to wall time through a reference pair taken by
 * SyncTimeStamp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Data.PositioningSystem;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.PositioningChannel.CECX.TelegramMembers;
using CALREFEN.Driver.PositioningChannel.CECX.TelegramTypes;
using PLCConfiguration = CALREFEN.Driver.PositioningChannel.CECX.TelegramMembers.PLCConfiguration;
using PLCStatus = CALREFEN.Driver.PositioningChannel.CECX.TelegramMembers.PLCStatus;

namespace CALREFEN.Driver.PositioningChannel.CECX
{
    /// <summary>
    /// The settings below are read by BuildPlcConfiguration only while ConnectToPLC runs, so a
    /// changed value reaches the controller only on the next connect.
    /// </summary>
    [ComposableType(ComposableKind.TraversingService, "CECX")]
    public class CECXPositioningService : ParameterizableBase, IPositioningService, ITimeStampSynchronize
    {
        #region Public Fields

        /// <summary>
        /// Parsed with System.Net.IPAddress.Parse for all three sockets and passed to the firmware
        /// check, upload and restart helpers; this property shadows the System.Net.IPAddress type
        /// inside the class, which is why the parse call is fully qualified.
        /// </summary>
        [Property("IPAddress", "IP Address", "CECX Settings", "The IP address of the CECX C1 module", "192.168.0.20")]
        public string IPAddress { get; set; }

        [Property("LoopPath", "Auto repeat", "CECX Settings", "Indicates if controller shall restart positioning runs automatically", false, IsVisible = false)]
        public bool LoopPath { get; set; }

        /// <summary>
        /// Cast to ushort when the configuration is built, so values outside 0 to 65535 wrap
        /// instead of failing.
        /// </summary>
        [Property("TriggerHoldTimeMs", "Trigger Hold Time in ms", "CECX Settings", "The time in ms that the trigger will be active", (int)3)]
        public int TriggerHoldTimeMs { get; set; }

        [Property("TriggerRingMask", "GlassPresentBitMask", "CECX Settings", "Bit mask that defines which bits are used for digital glass presence validation", (byte)3, IsVisible = false)]
        public byte TriggerRingMask { get; set; }

        /// <summary>
        /// The two output masks and the two input masks are copied into the configuration
        /// unchanged; this class applies no bit flipping itself.
        /// </summary>
        [Property("OutputBitsFlipMask", "Inverted Output Bits 1", "CECX Settings", "Bit mask that defines which digital out bits shall be logically flipped", (byte)0xF3)]
        public byte OutputBitsFlipMask { get; set; }

        [Property("OutputBitsFlipMask2", "Inverted Output Bits 2", "CECX Settings", "Bit mask that defines which digital out bits shall be logically flipped", (byte)0xFF)]
        public byte OutputBitsFlipMask2 { get; set; }

        [Property("InputBitsFlipMask", "Inverted Input Bits 1", "CECX Settings", "Bit mask that defines which digital in bits shall be logically flipped", (byte)0x00)]
        public byte InputBitsFlipMask { get; set; }

        [Property("InputBitsFlipMask2", "Inverted Input Bits 2", "CECX Settings", "Bit mask that defines which digital in bits shall be logically flipped", (byte)0x00)]
        public byte InputBitsFlipMask2 { get; set; }

        [Property("Accuracy", "Accuracy", "CECX Settings", "The accuracy in distance units to determine hit action position", 0)]
        protected int Accuracy { get; set; }

        /// <summary>
        /// Narrowed to float when copied into the configuration telegram.
        /// </summary>
        [Property("ConveyorFeedConstant", "Conveyor feed constant", "Axis configuration", "Defines the feed constant for the conveyor", (double)0, MinValue = 0)]
        public double ConveyorFeedConstant { get; set; }

        /// <summary>
        /// Each axis type string is turned into a CECXAxisType with a case-sensitive Enum.Parse; a
        /// name that is not a member throws ArgumentException, which fails that connect attempt.
        /// </summary>
        [Property("AxisType1", "Axis Type (1)", "Axis configuration", "Defines the type of the first axis", "CMMS_AS")]
        public string AxisType1 { get; set; }

        [Property("AxisType2", "Axis Type (2)", "Axis configuration", "Defines the type of the second axis", "SIMULATED_ENCODER")]
        public string AxisType2 { get; set; }

        [Property("AxisType3", "Axis Type (3)", "Axis configuration", "Defines the type of the third axis", "DISABLED")]
        public string AxisType3 { get; set; }

        /// <summary>
        /// Built from the last status, or from values ReadCurrentAxisPosition wrote into it, and
        /// filtered by the configured axis types.
        /// </summary>
        public List<int> CurrentPositions
        {
            get
            {
                // Returns an empty list while disconnected, which also keeps the loop below away
                // from a configuration telegram that is only assigned during connect.
                if (!IsInitialized)
                {
                    return new List<int>();
                }
                var retVal = new List<int>();
                // i follows the configuration slot, so each kept position comes from the same slot
                // as its axis type; with a zero-valued type in slot 2, the result holds
                // Positions[0] and Positions[1] only.
                int i = 0;
                foreach (var axisType in _configTelegram.Configuration.AxisTypes)
                {
                    if ((ushort) axisType != 0)
                    {
                        retVal.Add(_plcStatus.Positions[i]);
                    }
                    i++;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Reads the flag from the configuration telegram built locally in ConnectToPLC, not from
        /// the controller's acknowledgement, so it needs a connect to have reached the
        /// configuration step.
        /// </summary>
        public bool HasSecondaryDigitalIOModule => _configTelegram.Configuration.HasSecondaryDigitalIOMOdule == 1;

        /// <summary>
        /// Indicates the status of the PLC.
        /// </summary>
        public PLCStatus Status
        {
            get
            {
                return _plcStatus;
            }

            // Assigned by the grab thread for every status telegram, so PropertyChanged handlers
            // for Status run on that thread once per telegram.
            protected set
            {
                _plcStatus = value;
                if (!_isDisposing)
                {
                    OnPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Indicates the CECX state.
        /// </summary>
        public CECXState CECXState
        {
            get
            {
                return _cecxState;
            }

            protected set
            {
                // The first assignment always notifies, because _stateRefreshedOnce starts false,
                // even if the new state equals the enum default; afterwards only real changes
                // notify.
                if (value != _cecxState || !_stateRefreshedOnce)
                {
                    _stateRefreshedOnce = true;
                    _cecxState = value;
                    if (!_isDisposing)
                    {
                        OnPropertyChanged("CECXState");
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Connect and teardown use separate locks, so ConnectToPLC can call DisconnectFromPLC
        /// while it still holds _connectLock.
        /// </summary>
        private readonly object _disconnectLock = new object();
        private readonly object _connectLock = new object();

        /// <summary>
        /// Makes up to three connect attempts and returns at once if already connected; a
        /// successful attempt leaves all sockets open, the threads running and the configuration
        /// sent.
        /// </summary>
        private void ConnectToPLC()
        {
            lock (_connectLock)
            {
                if (_isConnected)
                {
                    return;
                }
                // tryCount steers the loop: setting it to 3 ends the loop after an unrecoverable
                // error, and setting it to 0 after a firmware upload gives the reconnect a fresh
                // set of attempts.
                var tryCount = 0;
                Exception ex = null;
                // The boot file is looked up among the calling assembly's manifest resources
                // before the retry loop; if none contains the marker and ends in .zip, First
                // throws and the exception leaves this method unwrapped.
                var filename = Assembly.GetCallingAssembly().GetManifestResourceNames().First(x => x.Contains("CMMP-AS-")&& x.EndsWith(".zip"));

                while (!_isConnected && tryCount < 3)
                {
                    tryCount++;
                    try
                    {
                        Logger.Information(Occasion, "ConnectToPLC() at " + IPAddress + "...");
                        // Without firmware on the controller, the boot files are uploaded and the
                        // controller restarted, followed by a 30 s wait; a failure here sets
                        // tryCount to 3, so the outer catch logs, disconnects and the loop ends
                        // with this exception.
                        if (!CecxControllerUtility.HasFirmwareDownloaded(IPAddress))
                        {
                            try
                            {
                                DisconnectFromPLC();
                                CecxControllerUtility.UploadBootProgramFiles(IPAddress, filename);
                                CecxControllerUtility.RestartController(IPAddress);
                                Thread.Sleep(30000);
                            }
                            catch (Exception exception)
                            {
                                tryCount = 3;
                                throw new LocalizableException("PLC_INITIAL_DOWNLOAD_FAILED {0:Error}",
                                    exception.GetLocalizableMessage());
                            }
                        }

                        //
                        // Control
                        //
                        _controlSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        var serverIpAddress = System.Net.IPAddress.Parse(IPAddress);
                        var remoteEndpointControl = new IPEndPoint(serverIpAddress, 30815);
                        _controlSocket.SendBufferSize = 10024;
                        // ConnectWithTimeout gives each connect 1 s; a failure throws into the
                        // retry catch below.
                        _controlSocket.ConnectWithTimeout(remoteEndpointControl, 1000);

                        // In debug runs both timeouts become effectively infinite, so stepping
                        // through code does not break the connection.
                        if (ApplicationSettings.IsDebug())
                        {
                            _controlSocket.ReceiveTimeout = int.MaxValue;
                            _controlSocket.SendTimeout = int.MaxValue;
                        }
                        else
                        {
                            _controlSocket.ReceiveTimeout = 2000;
                            _controlSocket.SendTimeout = 1000;
                        }


                        //
                        // Events
                        //
                        _eventSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        var remoteEndpointEvent = new IPEndPoint(serverIpAddress, 30816);
                        _eventSocket.ConnectWithTimeout(remoteEndpointEvent, 1000);

                        if (ApplicationSettings.IsDebug())
                        {
                            _eventSocket.ReceiveTimeout = int.MaxValue;
                            _eventSocket.SendTimeout = int.MaxValue;
                        }
                        else
                        {
                            _eventSocket.ReceiveTimeout = 2000;
                            _eventSocket.SendTimeout = 1000;
                        }

                        //
                        //determine required firmware version
                        //
                        var firmwareString =
                            filename.Substring(filename.LastIndexOf('-') + 1,
                                filename.LastIndexOf('.') - (filename.LastIndexOf('-') + 1));
                        // The version string is the text between the last '-' and the last '.' of
                        // the resource name; for a name ending in -2.4.1.zip it is 2.4.1.
                        Logger.Trace(Occasion, $"Required firmware version string: '{firmwareString}'");
                        // Each dot-separated part is folded as a*10+x and the result multiplied by
                        // 10: 2.4.1 gives 24, then 241, then 2410, while 2.4 gives 240. A
                        // non-numeric part makes int.Parse throw FormatException, which counts as
                        // a failed attempt.
                        var requiredVersion =
                            firmwareString.Split(new[] { '.' })
                                .Select(int.Parse)
                                .Aggregate((a, x) => (a * 10) + x) * 10;
                        Logger.Trace(Occasion, $"Required firmware version: {requiredVersion}");

                        //
                        // Get FW Version
                        //
                        PLCCommandTelegram firmwareReply;
                        try
                        {
                            // The controller sends this command telegram on its own after the
                            // connect, so it is read without sending a request; its
                            // CommandParameter is the firmware number compared below.
                            firmwareReply =
                                Receive<PLCCommandTelegram>(_controlSocket).SwapByteOrder();
                            _plcFirmwareVersion = firmwareReply.CommandParameter;

                }
                        catch (TimeoutException )
                        {
                            throw new TimeoutException("Unable to get PLC firmware. The PLC you are connecting to is not running the required firmware version (" + firmwareString + ").");
                        }

                        //
                        //WatchDog
                        //
                        if (!ApplicationSettings.IsDebug() && PLCSupportsWatchdog())
                        {
                            Logger.Information(Occasion, "The PLC supports WatchDog functionality! Connecting to watchdog...");
                            // The watchdog socket is opened only outside debug and when the
                            // firmware supports it; StartThreads checks the same condition, so the
                            // watchdog thread runs only when this socket exists.
                            _watchDogSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            var remoteEndpointWatchdog = new IPEndPoint(serverIpAddress, 30817);
                            _watchDogSocket.ConnectWithTimeout(remoteEndpointWatchdog, 1000);

                            _watchDogSocket.ReceiveTimeout = 2000;
                            _watchDogSocket.SendTimeout = 1000;
                        }

                        // Must be set before StartThreads, because every worker loop runs only
                        // while _isConnected is true.
                        _isConnected = true;
                        StartThreads();

                        //
                        //Verify Firmware Version
                        //
                        _statusUpdated.WaitOne(2000);
                        // The grab thread has up to 2 s to deliver a first status so that
                        // _plcStatus.Version can be read; the wait result is not checked. The type
                        // is P for firmware 2300 to 2399, or 2410 and up with a version ending in
                        // CMMP-AS; S for 2100 to 2199, or 2410 and up with CMMS-AS; otherwise
                        // null. Example: 2150 gives S, 2250 gives null.
                        var controllerVersion = (_plcFirmwareVersion >= 2410 && (_plcStatus?.Version.EndsWith("CMMP-AS") ?? false)) || (_plcFirmwareVersion >= 2300 && _plcFirmwareVersion < 2400) ? "P" :
                            (_plcFirmwareVersion >= 2410 && (_plcStatus?.Version.EndsWith("CMMS-AS") ?? false)) ||
                            (_plcFirmwareVersion >= 2100 && _plcFirmwareVersion < 2200) ? "S" : null;

                        Logger.Trace(Occasion, $"Detected CECX type: '{controllerVersion}'");
                        // A mismatch with a known controller type uploads the matching boot file
                        // and restarts the controller; an unknown type cannot be updated and ends
                        // all attempts.
                        if (_plcFirmwareVersion != requiredVersion)
                        {
                            Logger.Information(Occasion, "Firmware version (" + (_plcStatus?.Version) + ") does not match required version (" + firmwareString + ").");

                            if (controllerVersion != null)
                            {
                                if (controllerVersion == "S")
                                {
                                    // Replace changes the local filename, so later attempts in
                                    // this call keep using the S file.
                                    filename = filename.Replace("CMMP-AS-", "CMMS-AS-");
                                }

                                try
                                {
                                    // _isConnected is true here, so this disconnect stops the new
                                    // threads and closes the new sockets before the upload;
                                    // continue then reconnects from the top.
                                    DisconnectFromPLC();
                                    CecxControllerUtility.UploadBootProgramFiles(IPAddress, filename);
                                    CecxControllerUtility.RestartController(IPAddress);
                                    Thread.Sleep(30000);
                                    tryCount = 0;
                                    continue;
                                }
                                catch (Exception exception)
                                {
                                    tryCount = 3;
                                    throw new LocalizableException("PLC_VERSION_MISMATCH_AUTOMATIC_UPDATE_FAILED {0:ActualVersion}{1:RequiredVersion}{2:Error}", _plcStatus.Version, firmwareString, exception.GetLocalizableMessage());
                                }
                            }

                            tryCount = 3;
                            throw new LocalizableException("PLC_VERSION_MISMATCH_AUTOMATIC_UPDATE_NOT_POSSIBLE {0:ActualVersion}{1:RequiredVersion}", _plcStatus.Version, firmwareString);
                        }
                        Logger.Information(Occasion, "PLC Firmware version is " + (_plcStatus != null ? _plcStatus.Version : "?"));

                        //
                        //Configuration
                        //
                        _configTelegram = new PLCConfigurationTelegram(TelegramAccessType.Write, BuildPlcConfiguration());
                        // The configuration goes out in swapped byte order and the acknowledgement
                        // is swapped back but not inspected; any socket or timeout error fails the
                        // attempt.
                        var ack = this.SendAndReceive<PLCConfigurationTelegram>(_controlSocket, _configTelegram.SwapByteOrder(), true).SwapByteOrder();
                        // The 1 s receive timeout on the control socket is set only after the
                        // configuration handshake, so that handshake itself runs under the
                        // socket's 2 s or debug timeout.
                        _controlSocket.ReceiveTimeout = 1000;

                        //
                        //Finished - contratz!
                        //
                        ex = null;
                    }
                    catch (Exception exception)
                    {
                        // Only the exception of the last failed attempt is rethrown; a later
                        // success clears ex at the end of the try block. Disconnecting here
                        // releases whatever the failed attempt opened, and the 1 s pause is
                        // skipped once all attempts are used.
                        ex = exception;
                        Logger.Error(Occasion, "ConnectToPLC() failed on trial (" + tryCount + "): " + exception.GetWellFormatedExceptionTree());
                        DisconnectFromPLC();

                        if (tryCount < 3)
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }
                if (ex != null)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// The same threshold decides both whether a watchdog socket is opened and whether its
        /// thread is started.
        /// </summary>
        private bool PLCSupportsWatchdog()
        {
            return _plcFirmwareVersion >= 2100;
        }

        /// <summary>
        /// All threads are background threads, so they do not keep the process alive; each loops
        /// while _isConnected is true.
        /// </summary>
        private void StartThreads()
        {
            _eventGrabThread = new Thread(EventGrabThreadProc);
            _eventGrabThread.IsBackground = true;
            _eventGrabThread.Name = "CECX Event Collection";
            _eventGrabThread.Start();

            _eventThrower = new Thread(EventThrowerThreadProc)
            {
                Name = "CECX Event Messaging",
                IsBackground = true
            };
            _eventThrower.Start();

            if (!ApplicationSettings.IsDebug() && PLCSupportsWatchdog())
            {
                _watchDogThread = new Thread(WatchDogThreadProc);
                _watchDogThread.Name = "CECX Watchdog";
                _watchDogThread.IsBackground = true;
                _watchDogThread.Start();
            }
        }

        /// <summary>
        /// Echoes every heartbeat with IsAcknowledged set, then sleeps 100 ms. A socket or timeout
        /// error raises Error and disconnects; the loop then ends because _isConnected is false,
        /// and JoinThreads skips this thread since it is the caller.
        /// </summary>
        private void WatchDogThreadProc()
        {
            try
            {
                while (_isConnected)
                {
                    try
                    {
                        var watchDog = Receive<PLCCommandTelegram>(_watchDogSocket).SwapByteOrder();
                        watchDog.IsAcknowledged = true;
                        Send(_watchDogSocket, watchDog.SwapByteOrder());
                        Thread.Sleep(100);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex) when (ex is SocketException || ex is TimeoutException)
                    {
                        Error?.Invoke(this, new ErrorEventArgs(0, new LocalizableText("ERR_TRAVERSE_WATCHDOG_PLC {0}", ex.Message), new AxisPosition()));
                        DisconnectFromPLC();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                return;
            }
            finally
            {
                Logger.Information(Occasion, "Exiting WatchDogThreadProc()... ");
            }
        }

        /// <summary>
        /// Each thread gets 2 s to end after _isConnected is cleared and is aborted otherwise; the
        /// fields are nulled in finally even when joining fails, so a later connect starts fresh
        /// threads.
        /// </summary>
        private void JoinThreads()
        {
            if (_eventThrower != null)
            {
                try
                {
                    if (_eventThrower.IsAlive)
                    {
                        if (!_eventThrower.Join(2000))
                        {
                            _eventThrower.Abort();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(Name, "Exception while joining event thrower thread: " + ex.GetWellFormatedExceptionTree());
                }
                finally
                {
                    _eventThrower = null;
                }
            }

            if (_eventGrabThread != null)
            {
                try
                {
                    // The grab thread is skipped when it is the caller, since it calls
                    // DisconnectFromPLC itself after socket errors and could not join itself.
                    if (_eventGrabThread.IsAlive && _eventGrabThread != Thread.CurrentThread)
                    {
                        if (!_eventGrabThread.Join(2000))
                        {
                            _eventGrabThread.Abort();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(Name, "Exception while joining event grabber thread: " + ex.GetWellFormatedExceptionTree());
                }
                finally
                {
                    _eventGrabThread = null;
                }
            }

            if (_watchDogThread != null)
            {
                try
                {
                    if (_watchDogThread.IsAlive && _watchDogThread != Thread.CurrentThread)
                    {
                        if (!_watchDogThread.Join(2000))
                        {
                            _watchDogThread.Abort();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(Name, "Exception while joining watch dog thread: " + ex.GetWellFormatedExceptionTree());
                }
                finally
                {
                    _watchDogThread = null;
                }
            }
        }

        /// <summary>
        /// Safe to call twice: the second call finds _isConnected false and returns without
        /// touching threads or sockets.
        /// </summary>
        private void DisconnectFromPLC()
        {
            // DisconnectFromPLC is called from the worker threads themselves, on socket errors.
            // JoinThreads skips the calling thread, which leaves its loop once _isConnected is
            // false.
            lock (_disconnectLock)
            {
                if (!_isConnected)
                {
                    return;
                }
                Logger.Information(Occasion, "DisconnectFromPLC()");
                _isConnected = false;

                // The thrower blocks on _eventQueued.WaitOne, so without this signal it would not
                // re-check _isConnected and the join would wait the full 2 s.
                _eventQueued.Set();  //unblock thrower
                JoinThreads();

                // Resetting the count lets the first controller error after a reconnect raise
                // Error even when its count is lower than before.
                _lastErrorCount = 0;

                CloseSocket(_controlSocket);
                CloseSocket(_eventSocket);
                CloseSocket(_watchDogSocket);
            }
        }
        /// <summary>
        /// Accepts null for a socket that was never opened, and swallows exceptions from shutdown
        /// and from close separately, so one broken socket does not stop the others from closing.
        /// </summary>
        private void CloseSocket(Socket socket)
        {
            try
            {
                socket?.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
                socket?.Close();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Sends a request to the PLC to switch the CECX state.
        /// </summary>
        /// <param name="cecxStateRequest"></param>
        private void SetState(CECXStateRequest cecxStateRequest)
        {
            // The acknowledgement only confirms the request was accepted; the resulting state
            // arrives later in status telegrams on the event socket.
            Logger.Information(Occasion, $"Setting state: {cecxStateRequest} ");

            PLCCommandTelegram cmdCommandTelegram = new PLCCommandTelegram(PLCCommandId.StateRequested, (short)cecxStateRequest);
            PLCCommandTelegram reply = SendAndReceive<PLCCommandTelegram>(_controlSocket, cmdCommandTelegram.SwapByteOrder(), true).SwapByteOrder();
            if (!reply.IsAcknowledged)
            {
                throw new PositioningException("SetStateRequest was not acknowledged by PLC.".Localize());
            }
            Logger.Information(Occasion, $"State set to: {cecxStateRequest}");
        }

        /// <summary>
        /// Returns false on timeout instead of throwing; the state it polls is written by the grab
        /// thread, so it cannot succeed while that thread is blocked or stopped.
        /// </summary>
        private bool SetState(CECXStateRequest cecxStateRequest, CECXState cecxState, int timeOutMs)
        {
            SetState(cecxStateRequest);
            return WaitForCECXState(cecxState, timeOutMs);
        }

        /// <summary>
        /// _statusUpdated is reset after the request, so the 1 s wait needs a status telegram that
        /// the grab thread finishes after this reset.
        /// </summary>
        private void InitTraverse()
        {
            SetState(CECXStateRequest.Initialize);
            _statusUpdated.Reset();
            if (!_statusUpdated.WaitOne(1000))
            {
                throw new PositioningException("Did not get status update while waiting for initialization.".Localize());
            }
        }

        /// <summary>
        /// Polls _cecxState about every millisecond; with timeoutMs 500 it returns false on the
        /// first check after more than 500 ms have passed.
        /// </summary>
        private bool WaitForCECXState(CECXState requestedState, int timeoutMs)
        {
            if (_cecxState == requestedState)
            {
                return true;
            }
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            while (_cecxState != requestedState)
            {
                if (stopWatch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// Same polling as WaitForCECXState, but succeeds as soon as the state is any member of
        /// requestedStates.
        /// </summary>
        private bool WaitForCECXStates(CECXState[] requestedStates, int timeoutMs)
        {
            if (requestedStates.Contains(_cecxState))
            {
                return true;
            }
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            while (!requestedStates.Contains(_cecxState))
            {
                if (stopWatch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// Writes three axis slots, so the configuration's AxisTypes array must hold at least three
        /// entries.
        /// </summary>
        private PLCConfiguration BuildPlcConfiguration()
        {
            PLCConfiguration configuration = new PLCConfiguration()
            {
                ConveyorFeed = (float)ConveyorFeedConstant,
                Accuracy = Accuracy,
                TriggerRingMask = TriggerRingMask,
                TriggerHoldTimeMs = (ushort)TriggerHoldTimeMs,
                LoopPath = LoopPath,
                OutputBitsFlipMask = OutputBitsFlipMask,
                InputBitsFlipMask = InputBitsFlipMask,
                OutputBitsFlipMask2 = OutputBitsFlipMask2,
                InputBitsFlipMask2 = InputBitsFlipMask2
            };
            configuration.AxisTypes[0] = (CECXAxisType)Enum.Parse(typeof(CECXAxisType), AxisType1);
            configuration.AxisTypes[1] = (CECXAxisType)Enum.Parse(typeof(CECXAxisType), AxisType2);
            configuration.AxisTypes[2] = (CECXAxisType)Enum.Parse(typeof(CECXAxisType), AxisType3);
            return configuration;
        }

        /// <summary>
        /// _sendAndReceiveLock keeps a request and its reply together, so two callers on the
        /// control socket cannot read each other's replies; with receive false the result is null
        /// and nothing is read.
        /// </summary>
        private R SendAndReceive<R>(Socket socket, object telegram, bool receive = true) where R : class
        {
            lock (_sendAndReceiveLock)
            {
                Send(socket, telegram);
                return receive ? Receive<R>(socket) : (R) null;
            }
        }

        /// <summary>
        /// Peeks until the whole marshalled size of T1 is buffered and only then consumes it with
        /// one read, so a partial telegram stays in the socket for the next pass.
        /// </summary>
        private static T1 Receive<T1>(Socket socket) where T1 : class
        {
            lock (socket)
            {
                var sw = new Stopwatch();

                // We need the length of the CECX TelegramTypes, which shall now be recv as our TELEGRAM
                var telegramLength = Marshal.SizeOf(typeof(T1));
                var bytesToReceive = new byte[telegramLength];

                var messageSize = 0;

                var errorCounter = 0;

                while (messageSize != telegramLength)
                {
                    // Start resumes the same stopwatch on every pass, so the 2 s limit below
                    // counts the total time spent on this telegram.
                    sw.Start();

                    // More than ten telegrams of buffered data only logs a warning; nothing is
                    // discarded.
                    if (socket.Available > 10 * telegramLength)
                    {
                        Logger.Warning(Occasion, "Peek indicates buffer overflow, data available is " + socket.Available +
                                                 ", buffer size is " + socket.ReceiveBufferSize + "bytes");
                    }

                    // This overload reports socket errors, including a receive timeout, through
                    // error instead of throwing.
                    messageSize = socket.Receive(bytesToReceive, 0, telegramLength, SocketFlags.Peek, out var error);
                    if (error != SocketError.Success)
                    {
                        // WouldBlock does not count toward the error limit and retries
                        // immediately.
                        if (error == SocketError.WouldBlock)
                        {
                            Logger.Warning(Occasion, "Socket Error \"SocketError.WouldBlock\" while receiving telegram! Ignoring...");

                            //
                            //Continue in case this happens - This is used to escape from the beginning of an event. The message needs to be handled by the next event!
                            //
                            continue;
                        }

                        // The post-increment makes the fourth non-WouldBlock error throw: counts
                        // 0, 1 and 2 only sleep 5 ms.
                        if (errorCounter++ == 3)
                        {
                            Logger.Error(Occasion, "Error receiving telegram " + typeof(T1) + ": " + error);
                            throw new SocketException((int)error);
                        }

                        Thread.Sleep(5);
                    }

                    // Outside debug, a telegram still incomplete after more than 2 s of waiting
                    // throws TimeoutException; in debug the loop waits indefinitely.
                    if (messageSize != telegramLength && (ApplicationSettings.IsDebug() || sw.ElapsedMilliseconds <= 2000))
                    {
                        Thread.Sleep(0);
                    }
                    else if (!ApplicationSettings.IsDebug() && (sw.ElapsedMilliseconds > 2000) && (messageSize != telegramLength))
                    {
                        var msg = $"Error receiving telegram, did not receive {typeof(T1).Name} within 1000 ms. Bytes available: {messageSize} Bytes expected: {telegramLength}";
                        Logger.Error(Occasion, msg);
                        throw new TimeoutException(msg);
                    }
                }

                //
                // Now receive the actual structure
                //
                telegramLength = socket.Receive(bytesToReceive, 0, telegramLength, SocketFlags.None, out var socketError);
                // telegramLength now holds the bytes actually read; fewer than peeked, or none,
                // returns null, which the grab thread skips.
                if (messageSize != telegramLength || messageSize == 0)
                {
                    Logger.Warning(Occasion, $"Partial message received! Got {messageSize} of {telegramLength} bytes.");
                    return default(T1);
                }

                if (socketError != SocketError.Success)
                {
                    Logger.Error(Occasion, "Error receiving telegram " + typeof(T1) + ": " + socketError);
                    throw new SocketException((int)socketError);
                }

                // The structure is still in the controller's byte order; every caller applies
                // SwapByteOrder to it.
                return InteropUtility.ByteArrayToStructure<T1>(bytesToReceive);
            }
        }

        /// <summary>
        /// Locking on the socket keeps this write from interleaving with a Receive or Send on the
        /// same socket from another thread.
        /// </summary>
        private static void Send(Socket socket, object telegram)
        {
            lock (socket)
            {
                var bytesToSend = InteropUtility.StructureToByteArray(telegram);

                socket.Send(bytesToSend, 0, bytesToSend.Length, SocketFlags.None, out var error);
                if (error != SocketError.Success)
                {
                    Logger.Error(Occasion, "Error sending telegram " + telegram.GetType() + ": " + error);
                    throw new SocketException((int)error);
                }
            }
        }

        /// <summary>
        /// Drains all queued telegrams on each wake, since one AutoResetEvent signal can stand for
        /// several enqueues; events are raised outside _eventQueueLock, so slow handlers do not
        /// block the grab thread.
        /// </summary>
        private void EventThrowerThreadProc()
        {
            try
            {
                var evQueue = new List<PLCStatusTelegram>(20);
                while (_isConnected)
                {
                    //wait for signal
                    _eventQueued.WaitOne();

                    lock (_eventQueueLock)
                    {
                        evQueue.AddRange(_eventQueue);
                        _eventQueue.Clear();
                    }

                    foreach (var newEvent in evQueue)
                    {
                        // Each branch below tests a single EventId, so a telegram raises at most
                        // one public event, and only when that event has subscribers.
                        DateTime timeStamp = GetTimeStamp(newEvent.Status.TimeStamp);

                        //run started
                        if (newEvent.Status.EventId == EventId.RunStarted && RunStarted != null)
                        {
                            Logger.Information(Occasion, "RunStarted...");
                            RunStarted.Invoke(this, new PositioningRunStartedEventArguments(timeStamp, UniqueID));
                        }
                        //run abortd
                        if (newEvent.Status.EventId == EventId.RunAborted && RunAborted != null)
                        {
                            Logger.Information(Occasion, "RunAborted...");
                            RunAborted.Invoke(this, new PositioningRunAbortedEventArguments(timeStamp, UniqueID));
                        }
                        //run finished
                        if (newEvent.Status.EventId == EventId.RunFinished && RunFinished != null)
                        {
                            Logger.Information(Occasion, "RunFinished...");
                            RunFinished.Invoke(this, new PositioningRunFinishedEventArguments(timeStamp, UniqueID));
                        }
                        //action position reached
                        if (newEvent.Status.EventId == EventId.ActionPositionReached && ActionPositionReached != null)
                        {
                            FireActionPositionReached(newEvent);
                        }
                        //axis position reached
                        if (newEvent.Status.EventId == EventId.AxisPositionReached && AxisPositionReached != null)
                        {
                            FireAxisPositionReached(newEvent);
                        }
                    }
                    evQueue.Clear();
                    Thread.Sleep(0);
                }
            }
            catch (ThreadAbortException)
            {
                //n/a
            }
            finally
            {
                Logger.Information(Occasion, "Exiting EventThrowerThreadProc()...");
                _eventQueue.Clear();
            }
        }

        /// <summary>
        /// Reads status telegrams for as long as the connection is up and is the only writer of
        /// _cecxState, _plcStatus and _isTraverseInitialized.
        /// </summary>
        private void EventGrabThreadProc()
        {
            try
            {
                var sw = new Stopwatch();
                sw.Start();
                while (_isConnected)
                {
                    PLCStatusTelegram statusTelegram = null;
                    try
                    {
                        // A null result means a partial read, and the next pass reads again.
                        statusTelegram = Receive<PLCStatusTelegram>(_eventSocket);

                        if (statusTelegram == null)
                        {
                            Logger.Warning(Occasion, "Continuing on null-Telegram...");
                            continue;
                        }

                        statusTelegram = statusTelegram.SwapByteOrder();

                        // Even if all is well in the automatic state, 
                        // the traverse is not initialized {isReadyToMove = false} until the user has been to manual mode.
                        // This is why we return the reading and log it with the state.                            
                        if (CECXState == CECXState.ERROR && statusTelegram.Status.CECXState != CECXState.ERROR)
                        {
                            //Let's reset on any user request.
                            try
                            {
                                // This request runs on the grab thread and waits for the control
                                // reply, so no further status telegram is read until it returns;
                                // only PositioningException is handled here, and socket or timeout
                                // errors fall to the outer catch, which disconnects.
                                SetState(CECXStateRequest.Initialize);
                            }
                            catch (PositioningException ex)
                            {
                                Logger.Warning(Occasion, "Initialize request after error state failed: " + ex.Message);
                            }
                        }
                        _isTraverseInitialized = statusTelegram.Status.IsInitialized;
                        // The state is stored before Status, so a caller polling _cecxState can
                        // see the new state before Status holds the same telegram.
                        CECXState = statusTelegram.Status.CECXState;
                        Status = statusTelegram.Status;

                        // Checking for events or errors
                        if (statusTelegram.Status.ErrorCount > _lastErrorCount &&
                            statusTelegram.Status.CECXState == CECXState.ERROR &&
                            Error != null)
                        {
                            // Error is raised once per rise in the count while in ERROR: with
                            // _lastErrorCount 2 and a telegram count of 3 it fires, and the next
                            // telegram with count 3 does not. statusTelegram is declared inside
                            // the loop, so the closure keeps this telegram.
                            Logger.Error(Occasion, $"Error {statusTelegram.Status.LastErrorCode}: {statusTelegram.Status.LastErrorString} ");

                            //Fire on async thread, since we might get some PLC errors, which shall not interfer with the reader async thread
                            new ThreadStart(() =>
                                Error.Invoke(this,
                                new ErrorEventArgs((int) statusTelegram.Status.LastErrorCode,
                                    statusTelegram.Status.LastErrorString, new AxisPosition()))).BeginInvoke(null,
                                null);
                        }
                        // Updated for every telegram, so a drop in the controller's count becomes
                        // the new base for the next comparison.
                        _lastErrorCount = statusTelegram.Status.ErrorCount;

                        // wait for positioning run to be started
                        if (statusTelegram.Status.EventId == EventId.RunStarted)
                        {
                            // Run resets this event before requesting the start and waits on it;
                            // it stays set until the next Run.
                            _runStarted.Set();
                        }

                        if (StatusTelegramContainsEventNotification(statusTelegram))
                        {
                            lock (_eventQueueLock)
                            {
                                _eventQueue.Enqueue(statusTelegram);
                                _eventQueued.Set();
                            }
                        }

                        // Signalled last, after state and status are stored; as a ManualResetEvent
                        // it stays signalled until InitTraverse resets it.
                        _statusUpdated.Set();

                        //Give free CPU
                        Thread.Sleep(0);
                    }
                    catch (ThreadAbortException)
                    {
                        //n/a
                    }
                    catch (Exception ex) when (ex is SocketException || ex is TimeoutException)
                    {
                        // The thrower is woken so it can see the disconnect, Error is raised on
                        // this thread, and DisconnectFromPLC clears _isConnected, which ends this
                        // loop.
                        _eventQueued.Set();//unblock thrower
                        Error?.Invoke(this, new ErrorEventArgs(0, "Error while communicating with PLC: " + ex.Message, new AxisPosition()));
                        DisconnectFromPLC();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                //n/a
            }
            finally
            {
                Logger.Information(Occasion, "Exiting EventGrabThreadProc()... ");
            }
        }

        /// <summary>
        /// Five event ids are queued for the thrower; telegrams with any other id only update state
        /// and status.
        /// </summary>
        private static bool StatusTelegramContainsEventNotification(PLCStatusTelegram statusTelegram)
        {
            // RunStarted and RunFinished can be contained in a Status telegram
            if (statusTelegram.Status.EventId == EventId.RunStarted)
            {
                return true;
            }
            if (statusTelegram.Status.EventId == EventId.RunFinished)
            {
                return true;
            }
            if (statusTelegram.Status.EventId == EventId.ActionPositionReached)
            {
                return true;
            }
            if (statusTelegram.Status.EventId == EventId.AxisPositionReached)
            {
                return true;
            }
            if (statusTelegram.Status.EventId == EventId.RunAborted)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raises one event per axis of the current _path, copying the planned axis position of the
        /// reported move and replacing its value with the measured start value. A bad move index
        /// raises Error with code 600 and skips the remaining axes.
        /// </summary>
        private void FireAxisPositionReached(PLCStatusTelegram statusTelegram)
        {
            for (int i = 0; i < _path.GetAxisCount(); i++)
            {
                AxisPosition axisPosPlc;
                try
                {
                    // The move index refers to whatever _path holds when the event is handled, so
                    // a path written after the run started is the one looked up.
                    axisPosPlc = (AxisPosition)_path.PositioningTargets[statusTelegram.Position.MoveIndex].AxisPositions[i].Clone();
                }
                catch (Exception ex)
                {
                    var errorMessage = $"Error handling axis position: {ex.Message}";
                    Logger.Error(Occasion, errorMessage);
                    Error?.Invoke(this, new ErrorEventArgs(600, errorMessage, new AxisPosition()));
                    break;
                }

                axisPosPlc.PositionValue = statusTelegram.Position.PositionValuesStart[i];
                axisPosPlc.TimeStamp = GetTimeStamp(statusTelegram.Position.TimeStamp);

                Logger.Information(Occasion, $"AxisPositionReached: {axisPosPlc}");

                var eventArgs = new AxisPositionReachedEventArguments(axisPosPlc, GetTimeStamp(statusTelegram.Position.TimeStamp));
                AxisPositionReached?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Copies the planned action position named by the telegram's move and action indices and
        /// adds the measured begin, half-time and end values; a bad index raises Error with code
        /// 600 and no ActionPositionReached event.
        /// </summary>
        private void FireActionPositionReached(PLCStatusTelegram statusTelegram)
        {
            ActionPosition actionPos = null;
            Exception exceptionException = null;
            try
            {
                actionPos = (ActionPosition)_path.PositioningTargets[statusTelegram.Position.MoveIndex].ActionPositions[statusTelegram.Position.ActionPositionIndex].Clone();
            }
            catch (Exception exception)
            {
                exceptionException = exception;
            }

            if (exceptionException != null)
            {
                var errorMessage = "Error handling action position: " + exceptionException.Message;
                Logger.Error(errorMessage);
                Error?.Invoke(this, new ErrorEventArgs(600, errorMessage, new AxisPosition()));
                return;
            }

            // Digital input snapshots are attached only to hardware-triggered positions and are
            // null otherwise.
            actionPos.DigInT1 = actionPos.IsHardwareTriggered ? (uint?)statusTelegram.Position.DigInBegin : null;
            actionPos.DigInT2 = actionPos.IsHardwareTriggered ? (uint?)statusTelegram.Position.DigInEnd : null;

            actionPos.TimeStamp = GetTimeStamp(statusTelegram.Position.TimeStamp);
            // The three arrays take the length of the planned values, so the telegram's value
            // arrays must be at least that long.
            actionPos.PositionValuesActual = new double[actionPos.PositionValues.Length];
            actionPos.BeginPositionValuesActual = new double[actionPos.PositionValues.Length];
            actionPos.EndPositionValuesActual = new double[actionPos.PositionValues.Length];
            
            for (int i = 0; i < actionPos.PositionValues.Length; i++)
            {
                actionPos.PositionValuesActual[i] = statusTelegram.Position.PositionValuesHalfTime[i];
                actionPos.BeginPositionValuesActual[i] = statusTelegram.Position.PositionValuesStart[i];
                actionPos.EndPositionValuesActual[i] = statusTelegram.Position.PositionValuesEnd[i];
            }

            var eventArgs = new ActionPositionReachedEventArguments(actionPos, GetTimeStamp(statusTelegram.Position.TimeStamp))
            {
                IsHandled = statusTelegram.Position.IsHandled
            };
            // Index 0 is read without a bounds check; index 1 is logged only when a second
            // position value exists.
            Logger.Information($"Action position {actionPos.MeasPointIndex}; X: NOM={actionPos.PositionValues[0]} /ACT={actionPos.PositionValuesActual[0]} /DELT={actionPos.PositionValues[0] - actionPos.PositionValuesActual[0]}" + (actionPos.PositionValues.Length > 1 ? $"; Y=NOM={actionPos.PositionValues[1]} /ACT={actionPos.PositionValuesActual[1]} /DELT={actionPos.PositionValues[1] - actionPos.PositionValuesActual[1]}" : string.Empty));
            ActionPositionReached?.Invoke(this, eventArgs);
        }

        private void SetPath(Path path, uint retries = 10)
        {
            // Retry.Action repeats SetPathInternal on failure with the given retries; the callback
            // logs each failed attempt with its exception message.
            Retry.Action(() => SetPathInternal(path), retries, (ex, i) => Logger.Error($"Error while setting path on trial {i} of {retries + 1} trials: {ex.Message}"));
        }

        private void SetPathInternal(Path path)
        {
            // _threadSafetyLock keeps path writes apart from Run and Abort; _setPathLock keeps the
            // I/O read and write methods from slipping requests into the telegram sequence.
            lock (_threadSafetyLock)
            {
                lock (_setPathLock)
                {
                    Logger.Information(Occasion, "SetPath()");

                    if (!IsInitialized)
                    {
                        throw new NotInitializedException("Unable to set path. PLC is not initialized.".Localize());
                    }

                    if ((CECXState == CECXState.AUTOMATIC_MODE || CECXState == CECXState.MANUAL_MODE))
                    {
                        // A path can be written only from an idle state; while moving, the write
                        // waits up to 5 s for INITIALIZED, POSITIONPROGRAMMING or STOPPED and
                        // fails with code 997.
                        if (!WaitForCECXStates(new[] { CECXState.INITIALIZED, CECXState.POSITIONPROGRAMMING, CECXState.STOPPED }, 5000))
                            throw new PositioningException("Cannot set path while moving!".Localize(), 997);
                    }

                    // A non-null validator result means the path is rejected, with its error text
                    // as message.
                    PathValidatorResult result = PathValidator.ValidatePath(path);
                    if (result != null)
                        throw new PositioningException(result.ErrorText);

                    // The controller must report POSITIONPROGRAMMING within 500 ms before any
                    // position telegram is sent.
                    if (!SetState(CECXStateRequest.UPDATE_POSITIONSET, CECXState.POSITIONPROGRAMMING, 500))
                    {
                        Logger.Error(Occasion, $"Unable to set path. Timeout waiting for state POSITIONPROGRAMMING. Current state is {_cecxState}. Event socket buffer size: {_eventSocket.Available}");
                        throw new PositioningException($"Unable to set path. Timeout waiting for state POSITIONPROGRAMMING. Current state is {_cecxState}. Event socket buffer size: {_eventSocket.Available}".Localize());
                    }

                    // The first target's axis count is used for every telegram, which needs at
                    // least one target; noOfPos is the total telegram count sent in each position
                    // telegram.
                    int noOfAxis = path.PositioningTargets[0].AxisPositions.Length;
                    int noOfPos = GetPositionCount(path);
                    int curPLCPos = 0;

                    //----------------------------------------
                    // SET MOVES
                    //----------------------------------------
                    PLCCommandTelegram pl = new PLCCommandTelegram(PLCCommandId.SetPosition, 0);
                    // The SetPosition command with parameter 0 must be acknowledged before the
                    // position telegrams, which are sent without reading a reply.
                    PLCCommandTelegram ct = SendAndReceive<PLCCommandTelegram>(_controlSocket, pl.SwapByteOrder()).SwapByteOrder();
                    if (!ct.IsAcknowledged)
                        throw new PositioningException("WritePosition was not acknowledged.".Localize());

                    // Trace for two moves with two and one action positions: the axis telegrams
                    // get Index 0 and 1 from i, while the action telegrams get 2 and 3 for move 0
                    // and 5 for move 1 from the running counter.
                    for (int i = 0; i < path.PositioningTargets.Length; i++)
                    {
                        curPLCPos++;
                        var pos = path.PositioningTargets[i];
                        SendAxisPosition(i, noOfPos, noOfAxis, pos, pl);
                        curPLCPos = SendActionPositions(i, curPLCPos, noOfPos, noOfAxis, pos, ref pl);

                    }

                    // _path is replaced only after all move telegrams are out, so a failure
                    // earlier keeps the previous path for event lookups.
                    _path = path;

                    PLCPositionTelegram cptel = new PLCPositionTelegram();
                    // A position telegram with Index -1 ends the sequence; its reply is not read.
                    cptel.Index = -1;
                    SendAndReceive<PLCPositionTelegram>(_controlSocket, cptel.SwapByteOrder(), false);

                    PLCCommandTelegram cpcSetRepeat = new PLCCommandTelegram(PLCCommandId.SetPatternRepeatCount, path.RepeatCount);
                    PLCCommandTelegram ctSetRepeat = SendAndReceive<PLCCommandTelegram>(_controlSocket, cpcSetRepeat.SwapByteOrder()).SwapByteOrder();
                    if (!ctSetRepeat.IsAcknowledged)
                        throw new PositioningException("SetPatternRepeatCount was not acknowledged.".Localize());

                    // The cast binds before the multiplication, so the offset is truncated to
                    // whole millimetres first: 12.7 becomes 12 and is sent as 1200.
                    PLCCommandTelegram cpcConveyorOffset = new PLCCommandTelegram(PLCCommandId.SetConveyorOffset, (int)path.ConveyorOffsetMm * 100);
                    PLCCommandTelegram ctCecxOffset = SendAndReceive<PLCCommandTelegram>(_controlSocket, cpcConveyorOffset.SwapByteOrder()).SwapByteOrder();
                    if (!ctCecxOffset.IsAcknowledged)
                        throw new PositioningException("SetConveyorOffset was not acknowledged.".Localize());

                    // WriteLineSpeed takes _setPathLock again, which this thread already holds;
                    // Monitor locks are re-entrant, so this does not block.
                    WriteLineSpeed(_path.LineSpeed);

                    // Leaving programming mode is requested up to twice, each with 2 s to reach
                    // INITIALIZED, before the write fails.
                    if (!SetState(CECXStateRequest.UPDATE_POSITIONSET_DONE, CECXState.INITIALIZED, 2000))
                    {
                        if (!SetState(CECXStateRequest.UPDATE_POSITIONSET_DONE, CECXState.INITIALIZED, 2000))
                        {
                            throw new PositioningException("Error while setting path. Timeout waiting for state INITIALIZED. Current state: ".Localize() + _cecxState);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends one telegram per action position with the begin, middle and end values rounded to
        /// integers, zero ramps and velocity, and returns the last index used so the caller can
        /// continue counting.
        /// </summary>
        private int SendActionPositions(int moveIndex, int curPosIndex, int noOfPos, int noOfAxis, Move move, ref PLCCommandTelegram ct)
        {
            for (int j = 0; j < move.ActionPositions.Length; j++)
            {
                curPosIndex++;
                ActionPosition actionPos = move.ActionPositions[j];

                PLCPositionTelegram pt = new PLCPositionTelegram();
                pt.Count = (short)noOfPos;
                pt.Index = (short)curPosIndex;

                for (int i = 0; i < noOfAxis; i++)
                {
                    pt.Value[i].PositionValue = (int)Math.Round(actionPos.PositionValues[i]);
                    pt.Value[i].Acceleration = 0.0f;
                    pt.Value[i].Deceleration = 0.0f;
                    pt.Value[i].Velocity = 0.0f;
                    pt.Value[i].ActionID = actionPos.ActionId;
                    pt.Value[i].MoveIndex = (short)moveIndex;
                    pt.Value[i].AxisPositionIndex = (short)i;
                    pt.Value[i].ActionPositionIndex = (short)j;
                    // DurationMs is cast to short, so values above 32767 wrap.
                    pt.Value[i].DurationMs = (short)actionPos.DurationMs;
                    pt.Value[i].BeginPositionValue = (int)Math.Round(actionPos.BeginPositionValues[i]);
                    pt.Value[i].EndPositionValue = (int)Math.Round(actionPos.EndPositionValues[i]);
                    // The parameter is turned into a uint and its bits are reinterpreted as a
                    // float, so the float field carries the integer's bit pattern, not its numeric
                    // value. Convert.ToUInt32 rounds a double to the nearest integer, ties to
                    // even, and throws OverflowException for negative values.
                    if (actionPos.ActionParameter is double)
                    {
                        var val = Convert.ToUInt32(actionPos.ActionParameter);
                        pt.Value[i].ActionParameter = BitConverter.ToSingle(BitConverter.GetBytes(val), 0);
                    }
                    if (actionPos.ActionParameter is uint)
                    {
                        var val = Convert.ToUInt32(actionPos.ActionParameter);
                        pt.Value[i].ActionParameter = BitConverter.ToSingle(BitConverter.GetBytes(val), 0);
                    }
                    // A blank string is sent as 0; any other string must parse as a uint or
                    // Convert throws FormatException. Parameters of other types leave the field
                    // unassigned.
                    if (actionPos.ActionParameter is string)
                    {
                        uint val = 0;
                        if (actionPos.ActionParameter.ToString().Trim().Length > 0)
                        {
                            val = Convert.ToUInt32(actionPos.ActionParameter);
                        }
                        pt.Value[i].ActionParameter = BitConverter.ToSingle(BitConverter.GetBytes(val), 0);
                    }
                }

                ct.CommandParameter = curPosIndex;
                ct.IsAcknowledged = false;

                SendAndReceive<PLCPositionTelegram>(_controlSocket, pt.SwapByteOrder(), false);
            }
            return curPosIndex;
        }

        /// <summary>
        /// Sends the telegram for one move with rounded target values and ramps and velocity
        /// narrowed to float; ActionID and ActionPositionIndex are -1 here, where action telegrams
        /// carry real values.
        /// </summary>
        private void SendAxisPosition(int i, int noOfPos, int noOfAxis, Move move, PLCCommandTelegram ct)
        {
            PLCPositionTelegram pt = new PLCPositionTelegram();
            pt.Count = (short)noOfPos;
            pt.Index = (short)i;

            for (int j = 0; j < noOfAxis; j++)
            {
                pt.Value[j].PositionValue = (int)Math.Round(move.AxisPositions[j].PositionValue);
                pt.Value[j].Acceleration = (float)move.AxisPositions[j].AccRamp;
                pt.Value[j].Deceleration = (float)move.AxisPositions[j].DecRamp;
                pt.Value[j].Velocity = (float)move.AxisPositions[j].Velocity;
                pt.Value[j].ActionID = -1;
                pt.Value[j].ActionParameter = 0.0f;
                pt.Value[j].MoveIndex = (short)i;
                pt.Value[j].AxisPositionIndex = (short)j;
                pt.Value[j].ActionPositionIndex = -1;
            }

            ct.CommandParameter = i;
            ct.IsAcknowledged = false;

            SendAndReceive<PLCPositionTelegram>(_controlSocket, pt.SwapByteOrder(), false);
        }

        /// <summary>
        /// Counts one entry per move plus one per action position: two moves with three and zero
        /// actions give 5.
        /// </summary>
        private static int GetPositionCount(Path path)
        {
            int noOfPos = 0;

            foreach (var pattern in path.PositioningTargets)
            {
                noOfPos++; // Axis pos always shall be at least one!

                foreach (var action in pattern.ActionPositions)
                {
                    noOfPos++;
                }
            }
            return noOfPos;
        }

        /// <summary>
        /// The local UTC time is taken just before the request and the controller's counter comes
        /// from the reply, so the reference pair is offset by up to the round trip logged below.
        /// Every failure, the missing acknowledgement included, is rethrown as a
        /// PositioningException.
        /// </summary>
        private void SyncTimeStamp()
        {
            if (!_isConnected)
            {
                throw new PositioningException("Unable to sync timestamp, PLC is not connected.".Localize());
            }

            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                var plc = new PLCCommandTelegram(PLCCommandId.SyncTime, 0);
                _refTimeStamp = CalrefenDateTime.UtcNow;
                var reply = SendAndReceive<PLCCommandTelegram>(_controlSocket, plc.SwapByteOrder()).SwapByteOrder();
                if (!reply.IsAcknowledged)
                {
                    throw new PositioningException("Unable to sync timestamp, telegram was not acknowledge.".Localize());
                }
                // A non-zero value here switches GetTimeStamp from the current time to
                // reference-based conversion.
                _refPlcTimeStamp = (uint)reply.CommandParameter;

                sw.Stop();
                Logger.Information(Occasion, $"SyncTimestamp() needed {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                throw new PositioningException("Failed to sync timestamp: ".Localize() + ex.Message);
            }
        }

        /// <summary>
        /// The reply is scaled down by 100, so 1250 becomes 12.5; the timestamp is that of the last
        /// status telegram, not of this reply.
        /// </summary>
        public NumericalChannelData ReadLinespeed()
        {
            if (!IsInitialized)
            {
                throw new PositioningException("The service is not initialized. Call Init() before making a call to ReadDigitalIns().".Localize());
            }
            lock (_setPathLock)
            {
                PLCCommandTelegram pl = new PLCCommandTelegram(PLCCommandId.GetLineSpeed, int.MaxValue);
                PLCCommandTelegram ct = SendAndReceive<PLCCommandTelegram>(_controlSocket, pl.SwapByteOrder(), true).SwapByteOrder();
                var data = ct.CommandParameter;
                return new NumericalChannelData(UniqueID, Name, NumericalMeasurementType.Linespeed, GetTimeStamp(_plcStatus.TimeStamp), data / 100.0);
            }
        }

        /// <summary>
        /// Scaled by 100 and truncated, so 12.345 is sent as 1234; the reply is read but not
        /// checked.
        /// </summary>
        public void WriteLineSpeed(double decimalChannelScan)
        {
            if (!IsInitialized)
            {
                throw new PositioningException("The service is not initialized. Call Init() before making a call to ReadDigitalIns().".Localize());
            }
            lock (_setPathLock)
            {
                var cecxOffsetLinescan = (int)(decimalChannelScan * 100);
                PLCCommandTelegram pl = new PLCCommandTelegram(PLCCommandId.SetConveyorDecimalChannelScan, cecxOffsetLinescan);
                PLCCommandTelegram ct = SendAndReceive<PLCCommandTelegram>(_controlSocket, pl.SwapByteOrder(), true).SwapByteOrder();
            }
        }

        /// <summary>
        /// Only the 16 low bits of the reply are returned; BitArray puts the least significant bit
        /// at index 0, so 0x0005 sets bits[0] and bits[2].
        /// </summary>
        public DigitalChannelData ReadDigitalIns(int deviceIndex)
        {
            if (!IsInitialized)
            {
                throw new PositioningException("The service is not initialized. Call Init() before making a call to ReadDigitalIns().".Localize());
            }
            lock (_setPathLock)
            {
                PLCCommandTelegram pl = new PLCCommandTelegram(PLCCommandId.GetDigitalInputs, deviceIndex);
                PLCCommandTelegram ct = SendAndReceive<PLCCommandTelegram>(_controlSocket, pl.SwapByteOrder(), true).SwapByteOrder();
                var data = ct.CommandParameter;
                var stamp = GetTimeStamp(_plcStatus.TimeStamp);

                BitArray dataBits = new BitArray(new[] { data });
                bool[] bits = new bool[16];
                for (int i = 0; i < bits.Length; i++)
                {
                    bits[i] = dataBits[i];
                }

                return new DigitalChannelData(UniqueID, Name, stamp, new DigitalArgument(bits));
            }
        }

        /// <summary>
        /// A non-acknowledged reply raises NotSupportedException; a value read here is also written
        /// into the current status, so CurrentPositions shows it until the grab thread stores the
        /// next status.
        /// </summary>
        public double ReadCurrentAxisPosition(int axisIndex)
        {
            if (!IsInitialized)
            {
                throw new PositioningException("The service is not initialized. Call Init() before making a call to ReadDigitalIns().".Localize());
            }
            lock (_setPathLock)
            {
                var cmd = new PLCCommandTelegram(PLCCommandId.GetCurrentPosition, axisIndex);
                var reply = SendAndReceive<PLCCommandTelegram>(_controlSocket, cmd.SwapByteOrder(), true).SwapByteOrder();

                if (!reply.IsAcknowledged)
                {
                    throw new NotSupportedException("ReadCurrentAxisPosition is not supported by the PLC!");
                }

                var val = reply.CommandParameter;
                if (_plcStatus != null) _plcStatus.Positions[axisIndex] = val;
                return val;
            }
        }

        /// <summary>
        /// Packs the values into the upper 16 bits and the mask into the lower 16, so value 0x0001
        /// with mask 0x0003 is sent as 0x00010003; a mask wider than 16 bits overlaps the value
        /// bits.
        /// </summary>
        public void WriteDigitalOut(int deviceIndex, DigitalArgument data)
        {
            if (!IsInitialized)
            {
                throw new PositioningException("The service is not initialized. Call Init() before making a call to ReadDigitalIns().".Localize());
            }
            lock (_setPathLock)
            {
                var mask = DigitalArgument.ConvertBoolArrayToUInt(data.Mask);

                var val = ((int)DigitalArgument.ConvertBoolArrayToUInt(data.Value)) << 16;
                val = val | (int)mask;

                PLCCommandTelegram pl = new PLCCommandTelegram(PLCCommandId.SetDigitalOutputs, val);
                PLCCommandTelegram ct = SendAndReceive<PLCCommandTelegram>(_controlSocket, pl.SwapByteOrder(), true).SwapByteOrder();
                if (!ct.IsAcknowledged)
                {
                    throw new PositioningException(string.Format("Write on digital output channel {0} was not acknowledged.".Localize(), Name));
                }
            }
        }

        /// <summary>
        /// Sends GetDigitalOutputs with int.MaxValue as parameter and decodes the 16 low bits of
        /// the reply as in ReadDigitalIns.
        /// </summary>
        public DigitalChannelData ReadDigitalOuts(int deviceIndex)
        {
            lock (_setPathLock)
            {
                PLCCommandTelegram pl = new PLCCommandTelegram(PLCCommandId.GetDigitalOutputs, int.MaxValue);
                PLCCommandTelegram ct = SendAndReceive<PLCCommandTelegram>(_controlSocket, pl.SwapByteOrder(), true).SwapByteOrder();
                var data = ct.CommandParameter;
                var stamp = GetTimeStamp(_plcStatus.TimeStamp);

                BitArray dataBits = new BitArray(new[] { data });
                bool[] bits = new bool[16];
                for (int i = 0; i < bits.Length; i++)
                {
                    bits[i] = dataBits[i];
                }

                return new DigitalChannelData(UniqueID, Name, stamp, new DigitalArgument(bits));
            }
        }

        /// <summary>
        /// Before the first sync the reference is zero and the current UTC time is returned.
        /// Afterwards the controller's millisecond counter is offset from the reference: ref 1000
        /// and stamp 1500 give the reference time plus 500 ms.
        /// </summary>
        private DateTime GetTimeStamp(uint plcTimeStamp)
        {
            if (_refPlcTimeStamp == 0)
            {
                return CalrefenDateTime.UtcNow;
            }
            var diff = plcTimeStamp - _refPlcTimeStamp;
            return _refTimeStamp.AddMilliseconds(diff);
        }

        /// <summary>
        /// Returns true or throws DataServiceException; each failing step disconnects first, so no
        /// threads or sockets outlive a failed init.
        /// </summary>
        private bool InititializeService()
        {
            Logger.Information(Occasion, "Init()");

            try
            {
                ConnectToPLC();
            }
            catch (Exception ex)
            {
                DisconnectFromPLC();
                throw new DataServiceException("Error connecting to the PLC: ".Localize() + ex.GetWellFormatedExceptionTree(), UniqueID, ex);
            }

            try
            {
                InitTraverse();
                SyncTimeStamp();
                return true;
            }
            catch (Exception ex)
            {
                DisconnectFromPLC();
                throw new DataServiceException("Failed to initialize the PLC: ".Localize() + ex.Message, UniqueID, ex);
            }
        }

        /// <summary>
        /// JoinThreads also runs when DisconnectFromPLC returns early because the connection was
        /// already down.
        /// </summary>
        private void DeInititializeService()
        {
            DisconnectFromPLC();
            JoinThreads();
        }

        #endregion

        #region Private Fields

        // The CECX sends and receives events on its own socket. State changes, measurements, time syncs and errors are also distributed via that socket.  
        private Socket _controlSocket;
        private Socket _eventSocket;
        private Socket _watchDogSocket;
        
        /// <summary>
        /// Written by connect and disconnect and read by every worker loop and by IsInitialized.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Copied from each status telegram and used by IsReadyToMove.
        /// </summary>
        private bool _isTraverseInitialized;
        private CECXState _cecxState;
        private bool _stateRefreshedOnce;
        /// <summary>
        /// Taken from the first control telegram after connecting; drives the watchdog and
        /// controller-type decisions.
        /// </summary>
        private int _plcFirmwareVersion;
        private Path _path = new Path();
        /// <summary>
        /// Last error count from the controller, compared with each new status to detect new
        /// errors.
        /// </summary>
        private short _lastErrorCount;
        private PLCStatus _plcStatus;
        /// <summary>
        /// Controller counter from the last sync; zero means no sync yet.
        /// </summary>
        private uint _refPlcTimeStamp;
        /// <summary>
        /// Local UTC time taken just before the sync request, paired with _refPlcTimeStamp.
        /// </summary>
        private DateTime _refTimeStamp;

        private Thread _eventGrabThread;
        private Thread _eventThrower;
        private Thread _watchDogThread;

        /// <summary>
        /// Taken by every public I/O method and around path writes, so control requests from these
        /// callers do not interleave with a path transfer.
        /// </summary>
        private readonly object _setPathLock = new object();
        /// <summary>
        /// Held for the span of one request and its reply on the control socket.
        /// </summary>
        private readonly object _sendAndReceiveLock = new object();
        
        /// <summary>
        /// Set by the grab thread after every status telegram, reset only in InitTraverse.
        /// </summary>
        private readonly ManualResetEvent _statusUpdated = new ManualResetEvent(false);

        // Signals start of motion.
        private readonly ManualResetEvent _runStarted = new ManualResetEvent(false);

        // Used to await events 
        private readonly AutoResetEvent _eventQueued = new AutoResetEvent(false);

        /// <summary>
        /// Built and sent during connect; its axis types filter CurrentPositions.
        /// </summary>
        private PLCConfigurationTelegram _configTelegram;

        /// <summary>
        /// Filled by the grab thread and drained by the thrower, both under _eventQueueLock.
        /// </summary>
        private readonly Queue<PLCStatusTelegram> _eventQueue = new Queue<PLCStatusTelegram>();
        private readonly object _eventQueueLock = new object();

        /// <summary>
        /// Shared by Run, Abort and SetPathInternal so that starting, stopping and path writing
        /// exclude each other.
        /// </summary>
        private readonly object _threadSafetyLock = new object();

        /// <summary>
        /// Once set, the Status and CECXState setters stop raising PropertyChanged.
        /// </summary>
        private bool _isDisposing;

        /// <summary>
        /// Is thrown when an event is raised.
        /// </summary>
        public event EventHandler<ActionPositionReachedEventArguments> ActionPositionReached;

        /// <summary>
        /// Is thrown when an axis position is reached.
        /// </summary>
        public event EventHandler<AxisPositionReachedEventArguments> AxisPositionReached;

        /// <summary>
        /// Is thrown when the running path is aborted.
        /// </summary>
        public event EventHandler<PositioningRunAbortedEventArguments> RunAborted;

        /// <summary>
        /// Is thrown when the running path is finished.
        /// </summary>
        public event EventHandler<PositioningRunFinishedEventArguments> RunFinished;

        /// <summary>
        /// Is thrown when the running path category is started.
        /// </summary>
        public event EventHandler<PositioningRunStartedEventArguments> RunStarted;

        /// <summary>
        /// Is thrown when something unexpected happens in the positioning service.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// CurrentPattern is assigned before the path is written, so it stays set even if SetPath
        /// throws.
        /// </summary>
        public void SetPattern(Pattern pattern)
        {
            CurrentPattern = pattern;
            SetPath(pattern.ConvertToLegacyPath());
        }

        public void SetLegacyPath(Path path)
        {
            CurrentPattern = null;
            SetPath(path);
        }

        public override void PreSubcomponentsInit()
        {
        }

        public override bool PostSubcomponentsInit()
        {
            // Returns true or throws; all connection work happens here, after the subcomponents
            // are initialized.
            return InititializeService();
        }

        public override void PreSubcomponentsDeInit()
        {
            DeInititializeService();
        }

        public bool UseLocalTime
        {
            get { return false; }
            // Only the controller time base is supported: setting true throws, setting false does
            // nothing.
            set { if(value) throw new NotImplementedException("Sync to local time not implemented.".Localize()); }
        }

        public bool SynchronizeTime()
        {
            // Holding _setPathLock keeps the sync request from interleaving with a path transfer
            // or I/O request; returns true or throws.
            lock (_setPathLock)
            {
                SyncTimeStamp();
            }
            return true;
        }

        /// <summary>
        /// Reflects only the connection state; IsReadyToMove adds the traverse and error checks.
        /// </summary>
        public bool IsInitialized => _isConnected;

        public bool IsEmergenyStopPressed()
        {
            // Workaround: One of the few thing the CECX considers serious enough to set the 
            // CECX state to error is if you press the emergency stop button and override all axes
            return _plcStatus.CECXState == CECXState.ERROR && _plcStatus.LastErrorCode == 105;
        }

        public Pattern CurrentPattern { get; private set; }

        public bool IsReadyToMove => IsInitialized && _isTraverseInitialized && _cecxState != CECXState.ERROR;

        public Path LegacyPath => _path;

        public new void Run()
        {
            // The whole start sequence is retried up to the count given to Retry.Action, each
            // attempt taking _threadSafetyLock anew.
            Action starter = () =>
            {
                lock (_threadSafetyLock)
                {
                    Logger.Information(Occasion, "Run()");

                    if (!IsInitialized)
                    {
                        throw new PositioningException("The service is not initialized. Call Init() before making a call to Run().".Localize());
                    }

                    // An empty path raises RunStarted and RunFinished synchronously on the
                    // caller's thread without contacting the controller.
                    if (Path.IsNullOrEmpty(_path))
                    {
                        //[patch 151217] Start/Stop without patterns shall work (e.g. for cleaning purposes)
                        Logger.Warning(Occasion,
                            "Run() was called on an empty path! However RunStarted and RunFinished events will be invoked.");
                        RunStarted?.Invoke(this,
                            new PositioningRunStartedEventArguments(CalrefenDateTime.UtcNow, UniqueID));
                        RunFinished?.Invoke(this,
                            new PositioningRunFinishedEventArguments(CalrefenDateTime.UtcNow, UniqueID));
                        return;
                    }

                    _runStarted.Reset();
                    SetState(CECXStateRequest.UPDATE_POSITIONSET_DONE_START);

                    // _runStarted is reset before the start request, so this wait needs a
                    // RunStarted status that follows the request.
                    if (!_runStarted.WaitOne(2000))
                    {
                        Logger.Error(Occasion,
                            "Positioning run could not be started! Timeout waiting for state AUTOMATIC_MODE!");
                        throw new PositioningException(
                            "Positioning run could not be started! Timeout waiting for state AUTOMATIC_MODE!"
                                .Localize());
                    }
                }
            };
            Retry.Action(starter, 3, null);
        }

        /// <summary>
        /// Aborts a running path.
        /// </summary>
        public void Abort()
        {
            lock (_threadSafetyLock)
            {
                Logger.Information(Occasion, "Abort()");

                try
                {
                    // Already stopped, in error or disconnected counts as aborted: RunAborted is
                    // raised at once and no request is sent.
                    bool isPLCInStoppedState = _cecxState == CECXState.STOPPED || _cecxState == CECXState.ERROR || !_isConnected;
                    if (isPLCInStoppedState)
                    {
                        //Already in abort position, no need to send the PLC to crazy
                        RunAborted?.Invoke(this, new PositioningRunAbortedEventArguments(CalrefenDateTime.UtcNow, UniqueID));
                        return;
                    }

                    // STOP must lead to STOPPED within 2 s; a timeout or any request failure is
                    // rethrown as a PositioningException.
                    var succ = SetState(CECXStateRequest.STOP, CECXState.STOPPED, 2000);
                    if (!succ)
                    {
                        throw new PositioningException("Wait for state CECXState.STOPPED timed out.".Localize());
                    }
                }
                catch (Exception ex)
                {
                    throw new PositioningException("Abort() failed: ".Localize() + ex.Message, ex);
                }
            }
        }

        ~CECXPositioningService()
        {
            // The finalizer runs the same teardown as an explicit Dispose.
            Dispose(false);
        }

        public override void Dispose()
        {
            // The base class is disposed before this class tears down its threads and sockets.
            base.Dispose();
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool explicitCall)
        {
            // Set before the teardown so the state and status setters stop notifying while threads
            // are stopped.
            _isDisposing = true;
            DeInititializeService();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the calling thread, which for Status and CECXState is the grab thread.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
