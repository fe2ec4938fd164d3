/*
 * Drives a PLC positioning controller over up to three TCP connections. The control socket carries
 * request and reply command telegrams. The event socket carries status telegrams pushed by the
 * PLC. The watchdog socket carries telegrams that must be echoed back. Connecting reads the
 * firmware version, compares it with the version in an embedded resource name, uploads boot files
 * and restarts the controller on a mismatch, then sends a configuration built from the properties.
 * Background threads keep `Status` and `CurrentState` current, queue event notifications and raise
 * the run and position events, and path writing, runs and aborts move the PLC through `SetState`
 * requests and poll that state. For non-Cecx types every telegram is byte-swapped in both
 * directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.PositioningChannel.Plc.TelegramMembers;
using CALREFEN.Driver.PositioningChannel.Plc.TelegramTypes;
using CALREFEN.Driver.Data.PositioningSystem;
using Move = CALREFEN.Driver.Data.Positioning.Move;

using Logger = CALREFEN.Common.Logging.Logger;
    
namespace CALREFEN.Driver.PositioningChannel.Plc
{
  /// <summary>
  /// Registered as a traversing composable; its connection lifecycle is driven by
  /// `PostSubcomponentsInit` and `PreSubcomponentsDeInit` further down.
  /// </summary>
  [ComposableType(ComposableKind.TraversingService, "CECX")]
  public class PlcPositioningService: ParameterizableBase, IPositioningService, ITimeStampSynchronize, System.ComponentModel.INotifyPropertyChanged
  {
    #region Private members
    /// <summary>
    /// Taken from `CommandParameter` of the first telegram read on the control socket after
    /// connecting. It is compared with the required version, selects the firmware type and gates
    /// watchdog support (2100 or higher).
    /// </summary>
    private int                      _plcFirmwareVersion;
    private Socket                   _controlSocket = null;
    private Socket                   _eventSocket = null;
    private Socket                   _watchDogSocket = null;
    /// <summary>
    /// Set to true only after the sockets are open and the firmware version has been read.
    /// `DisconnectFromPLC` clears it first, which ends the reader, thrower and watchdog loops;
    /// `IsInitialized` returns it directly.
    /// </summary>
    private bool                     _isConnected;
    /// <summary>
    /// Copied from `IsInitialized` of each status telegram by the reader thread; used only by
    /// `IsReadyToMove`.
    /// </summary>
    private bool                     _isTraverseInitialized;
    private PlcState                 _plcState;
    /// <summary>
    /// Makes the first assignment to `CurrentState` raise a notification even when the new value
    /// equals the field's default.
    /// </summary>
    private bool                     _stateRefreshedOnce;
    private readonly object          _disconnectLock = new object();
    private readonly object          _connectLock = new object();
    private Thread                   _eventGrabThread;
    private Thread                   _watchDogThread;
    /// <summary>
    /// Error counter from the previous status telegram. `Error` is raised only when the counter
    /// rises while the PLC reports ERROR. A disconnect resets it to 0, so the first error after a
    /// reconnect is reported.
    /// </summary>
    private short                    _lastErrorCount;
    private readonly object          _setPathLock = new object();
    private PlcStatus                _plcStatus;
    /// <summary>
    /// Held across a send and its reply, so request and reply pairs from different threads on the
    /// control socket cannot interleave. The reader thread also takes it when it requests
    /// reinitialization after an error.
    /// </summary>
    private readonly object          _sendAndReceiveLock = new object();
    /// <summary>
    /// Configuration built locally at connect. `CurrentPositions` and `HasSecondaryDigitalIOModule`
    /// read this object; the PLC's reply to it is not kept.
    /// </summary>
    private PLCConfigurationTelegram _configTelegram;
    private bool                     _isDisposing;
    /// <summary>
    /// Last path written completely by `SetPathInternal`. The event methods look up moves, axis
    /// positions and action positions in it by the indices the PLC reports in status telegrams.
    /// </summary>
    private Path                     _path = new Path();
    
    /// <summary>
    /// Set by the reader thread after every status telegram and never reset there; only
    /// `InitTraverse` resets it.
    /// </summary>
    private readonly ManualResetEvent _statusUpdated = new ManualResetEvent(false);// Waiting for status telegram answer from PLC!
    /// <summary>
    /// Set only when a status telegram carries a RunStarted event id; `RunInternal` resets it
    /// before requesting automatic mode.
    /// </summary>
    private readonly ManualResetEvent _runStarted = new ManualResetEvent(false);// Waiting for run start when starting a run!

    /// <summary>
    /// PLC counter value paired with `_refTimeStamp` by `SyncTimeStamp`. While it is 0,
    /// `GetTimeStamp` returns the current UTC time instead of converting.
    /// </summary>
    private uint              _refPlcTimeStamp = 0;
    private DateTime          _refTimeStamp;

    /// <summary>
    /// Hand-off from the reader thread to the thrower thread. The queue is guarded by
    /// `_eventQueueLock`; the signal is also set on disconnect and on socket errors to wake the
    /// thrower.
    /// </summary>
    private readonly AutoResetEvent _eventQueued = new AutoResetEvent(false);
    private readonly Queue<PLCStatusTelegram> _eventQueue = new Queue<PLCStatusTelegram>();
    private readonly object _eventQueueLock = new object();
    private Thread          _eventThrower;

    /// <summary>
    /// Serializes `SetPathInternal`, `RunInternal` and `Abort` against each other.
    /// </summary>
    private readonly object          _threadSafetyLock = new object();

    #endregion

    #region Public properties
    /// <summary>
    /// The hardware and PLC parameters below are read only by `BuildPlcConfiguration` during
    /// `ConnectToPLC`, so changes reach the PLC on the next connection. `PlcType` also decides
    /// whether telegrams are byte-swapped and whether firmware checks and updates run.
    /// </summary>
    [Property("PlcType", "PLC Type", "Hardware Settings", "PlcType_Description", IsPersisted = true, SortOrder = 100,
      DefaultValue = PlcPositioningDevice.PlcTypeEnum.Cecx)]
    public PlcPositioningDevice.PlcTypeEnum PlcType { get; set; }

    /// <summary>
    /// Parsed with `IPAddress.Parse` at connect; a host name or malformed string throws
    /// `FormatException`, which counts as a failed connection attempt.
    /// </summary>
    [Property("IPAddress", "IP Address", "Hardware Settings", "The IP address of the CECX C1 module", "192.168.0.20", SortOrder = 101)]
    public string IPAddress { get; set; }

    [Property("LoopPath", "Auto repeat", "PLC parameters", "Indicates if controller shall restart positioning runs automatically", false, SortOrder = 1020, IsVisible = false)]
    public bool LoopPath { get; set; }
      
    /// <summary>
    /// Cast to `ushort` when the configuration is built, so only the low 16 bits are kept; for
    /// example 70000 becomes 4464.
    /// </summary>
    [Property("TriggerHoldTimeMs", "Trigger Hold Time in ms", "PLC parameters", "The time in ms that the trigger will be active", 3, SortOrder = 1010)]
    public int TriggerHoldTimeMs { get; set; }

    [Property("TriggerRingMask", "GlassPresentBitMask", "PLC parameters", "Bit mask that defines which bits are used for digital glass presence validation", (byte)3, SortOrder = 1501, IsVisible = false)]
    public byte TriggerRingMask { get; set; }

    [Property("OutputBitsFlipMask", "Inverted Output Bits 1", "PLC parameters", "Bit mask that defines which digital out bits shall be logically flipped", (byte)243, SortOrder = 1510)]
    public byte OutputBitsFlipMask { get; set; }

    [Property("OutputBitsFlipMask2", "Inverted Output Bits 2", "PLC parameters", "Bit mask that defines which digital out bits shall be logically flipped", (byte)255, SortOrder = 1511)]
    public byte OutputBitsFlipMask2 { get; set; }

    [Property("InputBitsFlipMask", "Inverted Input Bits 1", "PLC parameters", "Bit mask that defines which digital in bits shall be logically flipped", (byte)0, SortOrder = 1520)]
    public byte InputBitsFlipMask { get; set; }

    [Property("InputBitsFlipMask2", "Inverted Input Bits 2", "PLC parameters", "Bit mask that defines which digital in bits shall be logically flipped", (byte)0, SortOrder = 1521)]
    public byte InputBitsFlipMask2 { get; set; }
    
    /// <summary>
    /// Protected but persisted; passed unchanged into the configuration sent at connect.
    /// </summary>
    [Property("Accuracy", "Accuracy", "PLC parameters", "The accuracy in distance units to determine hit action position", 0, SortOrder = 1500)]
    protected int Accuracy { get; set; }

    [Property("ConveyorFeedConstant", "Conveyor feed constant", "PLC parameters", "Defines the feed constant for the conveyor", 0.0, MinValue = 0.0, SortOrder = 1001, IsVisible = false)]
    public double ConveyorFeedConstant { get; set; }

    /// <summary>
    /// Becomes the axis type at index 1 of the configuration. Because `MayAffectOtherProperties` is
    /// set, `UpdateComposableProperties` re-evaluates whether `ConveyorFeedConstant` is shown when
    /// this changes.
    /// </summary>
    [Property("LongitudinalPositionCalculation", "Longitudinal position calculation", "PLC parameters",
      "LongitudinalPositionCalculation_Description ", PlcPositioningDevice.PlcAxisType.CalculateLongitudinalPositionFromLineSpeed, SortOrder = 1000, AvailableValues = new object[]
    {
      PlcPositioningDevice.PlcAxisType.CalculateLongitudinalPositionWithIncrementalEncoder,
      PlcPositioningDevice.PlcAxisType.CalculateLongitudinalPositionFromLineSpeed,
      PlcPositioningDevice.PlcAxisType.Passive
    }, EditorType = EditorType.Enumeration, MayAffectOtherProperties = true)]
    public PlcPositioningDevice.PlcAxisType LongitudinalPositionCalculation { get; set; }

    /// <summary>
    /// Walks the configured axis types with a running index and takes `Positions[index]` only for
    /// types whose numeric value is non-zero. Zero-valued slots are dropped while the indices stay
    /// aligned; with values nonzero, 0, nonzero the list is Positions[0], Positions[2]. Returns an
    /// empty list while not connected.
    /// </summary>
    public List<int> CurrentPositions
    {
      get
      {
        if (!IsInitialized)
          return new List<int>();
        List<int> values = new List<int> { };
        int index = 0;
        foreach (PlcPositioningDevice.PlcAxisType type in _configTelegram.Configuration.AxisTypes)
        {
          if ((int)type != 0)
          {
            values.Add(_plcStatus.Positions[index]);
          }
          ++index;
        }
        return values;
      }
    }

    public bool HasSecondaryDigitalIOModule
    {
      // Reads the locally built configuration from connect, not a value reported back by the PLC.
      get { return _configTelegram.Configuration.HasSecondaryDigitalIOMOdule == 1; }
    }

    /// <summary>
    /// Assigned by the reader thread for every status telegram, so `PropertyChanged` handlers run
    /// on that thread. Notification is suppressed once disposal has started.
    /// </summary>
    public PlcStatus Status
    {
      get { return _plcStatus; }
      protected set
      {
        _plcStatus = value;
        if (!_isDisposing)
          OnPropertyChanged("Status");
      }
    }

    /// <summary>
    /// Notifies only on a change or on the first assignment. The notification uses the name
    /// "CECXState", not the property name, so listeners must match that string.
    /// </summary>
    public PlcState CurrentState
    {
      get { return _plcState; }
      protected set
      {
        if (value != _plcState || !_stateRefreshedOnce)
        {
          _stateRefreshedOnce = true;
          _plcState = value;
          if (!_isDisposing)
            OnPropertyChanged("CECXState");
        }
      }
    }


    #endregion

    #region Private methods

    #region Connect and disconnect
    /// <summary>
    /// Makes up to three attempts under `_connectLock`. Each attempt: an optional initial download,
    /// opening the control and event sockets, reading the firmware version, an optional watchdog
    /// socket, starting the threads, waiting for a status telegram, then either a firmware update
    /// or sending the configuration. A failed attempt disconnects, pauses 1 s and retries; the last
    /// error is rethrown. Setting `tries` to 3 before throwing stops further attempts.
    /// </summary>
    private void ConnectToPLC()
    {
      lock (_connectLock)
      {
        if (_isConnected)
          return;
        var tries = 0;
        Exception retError = null;
        // `GetCallingAssembly` is the assembly of the method that called `ConnectToPLC`. `First`
        // throws `InvalidOperationException` when no resource name contains "CMMP-AS-" and ends
        // with ".zip"; that exception is raised before the retry loop and is not retried.
        var assembly = Assembly.GetCallingAssembly();
        var bootprogramFile = assembly.GetManifestResourceNames().First(x => x.Contains("CMMP-AS-") && x.EndsWith(".zip"));
        while (!_isConnected && tries < 3)
        {
          tries++;
          try
          {
            Logger.Information("CALREFEN.Driver.Positioning", $"ConnectToPLC() at {IPAddress}...");
            // When the Cecx controller reports no downloaded firmware, boot files are uploaded,
            // the controller is restarted and the code pauses 30 s before opening sockets in the
            // same attempt. `DisconnectFromPLC` returns at once here unless already connected. Any
            // failure in this block ends all retries.
            if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx && !CecxUpdateUtility.HasFirmwareDownloaded(IPAddress))
            {
              try
              {
                DisconnectFromPLC();
                CecxUpdateUtility.UploadBootProgramFiles(IPAddress, bootprogramFile);
                CecxUpdateUtility.RestartController(IPAddress);
                Thread.Sleep(30000);
              }
              catch (Exception ex)
              {
                tries = 3;
                throw new LocalizableException("PLC_INITIAL_DOWNLOAD_FAILED {0:Error}", ex.GetLocalizableMessage());
              }
            }

            // In release builds the control socket gets a 2 s receive and 1 s send timeout; debug
            // builds use `int.MaxValue`. The connect itself is limited to 1000 ms.
            _controlSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            var ipAddress = System.Net.IPAddress.Parse(IPAddress);
            var controlAddress = new IPEndPoint(ipAddress, 30815);
            _controlSocket.SendBufferSize = 10024;
            _controlSocket.ConnectWithTimeout(controlAddress, 1000);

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

            _eventSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            var eventAddress = new IPEndPoint(ipAddress, 30816);
            _eventSocket.ConnectWithTimeout(eventAddress, 1000);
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

            // Takes the text between the last '-' and the last '.'; for a resource
            // "Res.CMMP-AS-1.2.3.zip" that is "1.2.3". Each part shifts by one decimal digit:
            // ((1*10+2)*10+3)=123, times 10 gives 1230. A part of 10 or more overlaps its
            // neighbour, e.g. "1.12.0" gives (10+12)*10*10=2200, and a non-numeric part throws
            // `FormatException`.
            var version = bootprogramFile.Substring(bootprogramFile.LastIndexOf('-') + 1,
              bootprogramFile.LastIndexOf('.') - (bootprogramFile.LastIndexOf('-') + 1));
            Logger.Trace("CALREFEN.Driver.Positioning", $"Required firmware version string: '{version}'");
            int requiredFw = version.Split('.').Select(int.Parse).Aggregate((a, x) => a * 10 + x) * 10;
            Logger.Trace("CALREFEN.Driver.Positioning", $"Required firmware version: {requiredFw}");

            try
            {
              // The PLC sends a command telegram on the control socket right after the connection,
              // and its parameter is the firmware version. A receive timeout is rethrown with a
              // message naming the required version.
              var status = Receive<PLCCommandTelegram>(_controlSocket);
              if (PlcType != PlcPositioningDevice.PlcTypeEnum.Cecx)
                status = status.SwapByteOrder();
              _plcFirmwareVersion = status.CommandParameter;
            }
            catch (TimeoutException)
            {
              throw new TimeoutException(
                "Unable to get PLC firmware. The PLC you are connecting to is not running the required firmware version (" + version + ").");
            }

            // The watchdog socket is opened only outside debug mode and for firmware 2100 or
            // higher. `StartThreads` applies the same test, so the watchdog thread never runs
            // without this socket.
            if (!ApplicationSettings.IsDebug() && PLCSupportsWatchdog())
            {
              Logger.Information("CALREFEN.Driver.Positioning", "The PLC supports WatchDog functionality! Connecting to watchdog...");
              _watchDogSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
              var watchDogAddress = new IPEndPoint(ipAddress, 30817);
              _watchDogSocket.ConnectWithTimeout(watchDogAddress, 1000);

              _watchDogSocket.ReceiveTimeout = 2000;
              _watchDogSocket.SendTimeout = 1000;
            }

            // Must be set before `StartThreads`, because each thread loop runs only while it is
            // true.
            _isConnected = true;

            StartThreads();
            // Gives the reader thread up to 2 s to deliver a first status telegram, so that
            // `_plcStatus.Version` is available for the type detection below. The result is
            // ignored; on timeout `_plcStatus` may still be null, and the null-conditional checks
            // then leave `ctl` null.
            _statusUpdated.WaitOne(2000);
            
            string ctl;
            // `&&` binds tighter than `||`. Firmware 2350 gives "P" whatever the version string
            // is, 2150 gives "S", and 2410 or higher depends on the reported version's suffix. A
            // value such as 2405 gives null, which leads to the "update not possible" exception
            // below.
            if (_plcFirmwareVersion >= 2410 && (_plcStatus?.Version.EndsWith("CMMP-AS") ?? false) ||
                _plcFirmwareVersion >= 2300 && _plcFirmwareVersion < 2400)
              ctl = "P";
            else if (_plcFirmwareVersion >= 2410 && (_plcStatus?.Version.EndsWith("CMMS-AS") ?? false) ||
                _plcFirmwareVersion >= 2100 && _plcFirmwareVersion < 2200)
              ctl = "S";
            else
              ctl = null;
            
            Logger.Trace("CALREFEN.Driver.Positioning", $"Detected FW type: '{ctl}'");

            // Only the Cecx type is checked and updated; other types continue to configuration
            // whatever their firmware version is.
            if (_plcFirmwareVersion != requiredFw && PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx )
            {
              Logger.Information("CALREFEN.Driver.Positioning",
                $"Firmware version ({_plcStatus?.Version}) does not match required version ({version}).");
              if (ctl != null)
              {
                if (ctl == "S")
                {
                  // For the "S" type the same resource name is used with the CMMS-AS- prefix.
                  bootprogramFile = bootprogramFile.Replace("CMMP-AS-", "CMMS-AS-");
                }
                try
                {
                  DisconnectFromPLC();
                  CecxUpdateUtility.UploadBootProgramFiles(IPAddress, bootprogramFile);
                  CecxUpdateUtility.RestartController(IPAddress);
                  Thread.Sleep(30000);
                  // After a successful update the counter restarts. With `_isConnected` now false,
                  // the loop reconnects for up to three more attempts and checks the firmware
                  // again.
                  tries = 0;
                }
                catch (Exception ex)
                {
                  tries = 3;
                  throw new LocalizableException("PLC_VERSION_MISMATCH_AUTOMATIC_UPDATE_FAILED {0:ActualVersion}{1:RequiredVersion}{2:Error}",
                    _plcStatus.Version, version, ex.GetLocalizableMessage());
                }
              }
              else
              {
                tries = 3;
                throw new LocalizableException("PLC_VERSION_MISMATCH_AUTOMATIC_UPDATE_NOT_POSSIBLE {0:ActualVersion}{1:RequiredVersion}",
                  _plcStatus.Version, version);
              }
            }
            else
            {
              Logger.Information("CALREFEN.Driver.Positioning", "PLC Firmware version is " + (_plcStatus != null ? _plcStatus.Version : "?"));
              // Writing basic configuration telegram to PLC
              _configTelegram = new PLCConfigurationTelegram(TelegramAccessType.Write, BuildPlcConfiguration());
              if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
                SendAndReceive<PLCConfigurationTelegram>(_controlSocket, _configTelegram);
              else
                SendAndReceive<PLCConfigurationTelegram>(_controlSocket, _configTelegram.SwapByteOrder()).SwapByteOrder();

              // Only after configuration is the control receive timeout shortened to 1 s; before
              // that the socket keeps its 2 s or debug timeouts.
              _controlSocket.ReceiveTimeout = 1000;
              // Cleared so that an error from an earlier attempt is not rethrown after a later
              // attempt succeeds.
              retError = null;
            }
          }
          catch (Exception ex)
          {
            // Disconnecting closes the sockets and joins the threads, so the next attempt starts
            // from nothing. The 1 s pause happens only when another attempt follows.
            retError = ex;
            Logger.Error("CALREFEN.Driver.Positioning", $"ConnectToPLC() failed on trial ({tries}): " + ex.GetWellFormatedExceptionTree());
            DisconnectFromPLC();
            
            if (tries < 3)
             Thread.Sleep(1000);
          }
        }
        if (retError != null)
          throw retError;
      }
    }

    private bool PLCSupportsWatchdog()
    {
      return _plcFirmwareVersion >= 2100;
    }

    /// <summary>
    /// All threads are background threads and do not keep the process alive. The watchdog thread
    /// uses the same debug and firmware test as its socket in `ConnectToPLC`.
    /// </summary>
    private void StartThreads()
    {
      _eventGrabThread = new Thread(EventGrabThreadProc) {IsBackground = true, Name = "PLC Event Collection"};
      _eventGrabThread.Start();

      _eventThrower = new Thread(EventThrowerThreadProc) {Name = "PLC Event Messaging", IsBackground = true};
      _eventThrower.Start();

      if (!ApplicationSettings.IsDebug())
      {
        if (PLCSupportsWatchdog())
        {
          _watchDogThread = new Thread(WatchDogThreadProc) { Name = "PLC Watchdog", IsBackground = true };
          _watchDogThread.Start();
        }
      }
    }

    /// <summary>
    /// Dedicated thread to receive and respond to watch dogs
    /// </summary>
    private void WatchDogThreadProc()
    {
      // Each received telegram is byte-swapped, marked acknowledged, swapped back again for
      // non-Cecx types only, and sent back on the watchdog socket, followed by a 100 ms pause. A
      // socket error or timeout raises `Error` with code 0 and disconnects. That clears
      // `_isConnected` and ends this loop; `JoinThreads` skips joining the thread it is running
      // on.
      try
      {
        while (_isConnected)
        {
          try
          {
            var watchDogTel = Receive<PLCCommandTelegram>(_watchDogSocket).SwapByteOrder();
            watchDogTel.IsAcknowledged = true;
            if (PlcType != PlcPositioningDevice.PlcTypeEnum.Cecx)
              watchDogTel = watchDogTel.SwapByteOrder();
            Send(_watchDogSocket, watchDogTel);
            Thread.Sleep(100);
          }
          catch (ThreadAbortException)
          {
            return;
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
      }
      finally
      {
        Logger.Information("CALREFEN.Driver.Positioning", "Exiting WatchDogThreadProc()... ");
      }
    }

    /// <summary>
    /// Waits up to 2 s for each thread. The thrower is then aborted, and the reader and watchdog
    /// are interrupted. The reader and watchdog are skipped when they are the calling thread,
    /// because `DisconnectFromPLC` can run on them and a thread cannot wait for itself. Each
    /// reference is set to null whatever the outcome.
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
              _eventThrower.Abort();
          }
        }
        catch (Exception exp)
        {
          Logger.Error(Name, "Exception while joining event thrower thread: " + exp.GetWellFormatedExceptionTree());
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
          if (_eventGrabThread.IsAlive && _eventGrabThread != Thread.CurrentThread)
          {
            if (!_eventGrabThread.Join(2000))
              _eventGrabThread.Interrupt();
          }
        }
        catch (Exception exp)
        {
          Logger.Error(Name, "Exception while joining event grabber thread: " + exp.GetWellFormatedExceptionTree());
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
              _watchDogThread.Interrupt();
          }
        }
        catch (Exception exp)
        {
          Logger.Error(Name, "Exception while joining watch dog thread: " + exp.GetWellFormatedExceptionTree());
        }
        finally
        {
          _watchDogThread = null;
        }
      }
    }



    /// <summary>
    /// Under `_disconnectLock`, and a no-op when not connected. Clearing `_isConnected` first makes
    /// the thread loops stop; the threads are joined before the sockets are closed.
    /// </summary>
    private void DisconnectFromPLC()
    {
      lock (_disconnectLock)
      {
        if (!_isConnected)
          return;
        Logger.Information("CALREFEN.Driver.Positioning", "DisconnectFromPLC()");
        _isConnected = false;
        // Wakes the thrower thread if it is blocked in `WaitOne`, so it re-checks `_isConnected`
        // and exits.
        _eventQueued.Set();
        JoinThreads();
        _lastErrorCount = 0;
        CloseSocket(_controlSocket);
        CloseSocket(_eventSocket);
        CloseSocket(_watchDogSocket);
      }
    }

    /// <summary>
    /// Shutdown and close run in separate try blocks, so a failed shutdown still closes the socket.
    /// A null socket, such as the watchdog socket when no watchdog is used, is skipped.
    /// </summary>
    private void CloseSocket(Socket socket)
    {
      try
      {
        if (socket != null)
          socket.Shutdown(SocketShutdown.Both);
      }
      catch (Exception)
      {
        //Ignore, shutdown may fail if other entity has already closed the socket.
      }

      try
      {
        if (socket != null)
          socket.Close();
      }
      catch (Exception)
      {
        // Ignore, this should anyway not fail.
      }
    }
    #endregion

    #region Set state
    /// <summary>
    /// Sends the request code as a `short` parameter and throws if the PLC does not acknowledge it.
    /// It does not wait for the state: the new state arrives later in status telegrams read by the
    /// reader thread.
    /// </summary>
    private void SetState(PlcStateRequest cecxStateRequest)
    {
      Logger.Information("CALREFEN.Driver.Positioning", $"Setting state: {cecxStateRequest} ");
      var commandTelegram = new PLCCommandTelegram(PLCCommandId.SetStateRequest, (short)cecxStateRequest);
      PLCCommandTelegram responseTelegram;
      if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
        responseTelegram = SendAndReceive<PLCCommandTelegram>(_controlSocket, commandTelegram);
      else
        responseTelegram = SendAndReceive<PLCCommandTelegram>(_controlSocket, commandTelegram.SwapByteOrder()).SwapByteOrder();
      if (!responseTelegram.IsAcknowledged)
        throw new PositioningException("SetStateRequest was not acknowledged by PLC.".Localize());
      Logger.Information("CALREFEN.Driver.Positioning", $"State set to: {cecxStateRequest}");
    }

    /// <summary>
    /// Returns false on timeout instead of throwing, so callers can repeat the request or build
    /// their own error.
    /// </summary>
    private bool SetState(PlcStateRequest cecxStateRequest, PlcState cecxState, int timeOutMs)
    {
      SetState(cecxStateRequest);
      return WaitForCECXState(cecxState, timeOutMs);
    }

    /// <summary>
    /// `_statusUpdated` is reset after the request returns. The wait therefore needs a status
    /// telegram that arrives after that point, and it throws if none comes within 1 s. The reported
    /// state itself is not checked.
    /// </summary>
    private void InitTraverse()
    {
      SetState(PlcStateRequest.GOTO_INITIALIZED);

      _statusUpdated.Reset();

      if (!_statusUpdated.WaitOne(1000))
        throw new PositioningException("Did not get status update while waiting for initialization.".Localize());
    }

    /// <summary>
    /// Polls `_plcState`, which only the reader thread writes, every 1 ms. It returns at once if
    /// the state already matches, and returns false once more than `timeoutMs` has elapsed, e.g.
    /// just after 500 ms for a 500 ms limit.
    /// </summary>
    private bool WaitForCECXState(PlcState requestedState, int timeoutMs)
    {
      if (_plcState == requestedState)
        return true;

      var sw = new Stopwatch();
      sw.Start();

      while (_plcState != requestedState)
      {
        if (sw.ElapsedMilliseconds > timeoutMs)
          return false;

        Thread.Sleep(1);
      }

      return true;
    }

    /// <summary>
    /// Same polling as `WaitForCECXState`, but any member of the array satisfies the wait.
    /// </summary>
    private bool WaitForCECXStates(PlcState[] requestedStates, int timeoutMs)
    {
      if (requestedStates.Contains(_plcState))
        return true;

      var sw = new Stopwatch();
      sw.Start();

      while (!requestedStates.Contains(_plcState))
      {
        if (sw.ElapsedMilliseconds > timeoutMs)
          return false;

        Thread.Sleep(1);
      }

      return true;
    }
    #endregion

    #region Helper functions

    /// <summary>
    /// Slot 0 is always CmmX, slot 1 comes from `LongitudinalPositionCalculation` and slot 2 is
    /// always Disabled. `ConveyorFeedConstant` is narrowed from double to float.
    /// </summary>
    private PlcConfiguration BuildPlcConfiguration()
    {
      var config = new PlcConfiguration
          {
            ConveyorFeed = (float)ConveyorFeedConstant,
            Accuracy = Accuracy,
            TriggerRingMask = TriggerRingMask,
            TriggerHoldTimeMs = (ushort) TriggerHoldTimeMs,
            LoopPath = LoopPath,
            OutputBitsFlipMask = OutputBitsFlipMask,
            InputBitsFlipMask = InputBitsFlipMask,
            OutputBitsFlipMask2 = OutputBitsFlipMask2,
            InputBitsFlipMask2 = InputBitsFlipMask2
      };
      config.AxisTypes[0] = PlcPositioningDevice.PlcAxisType.CmmX;
      config.AxisTypes[1] = LongitudinalPositionCalculation;
      config.AxisTypes[2] = PlcPositioningDevice.PlcAxisType.Disabled;
      return config;
    }

    #endregion

    #region Communication helper functions
    /// <summary>
    /// With `receive` false the telegram is sent and null is returned without reading; position
    /// telegrams are sent this way. The lock covers both steps, so no other thread's command can
    /// slip between a request and its reply.
    /// </summary>
    private R SendAndReceive<R>(Socket socket, object telegram, bool receive = true) where R: class
    {
      lock (_sendAndReceiveLock)
      {
        Send(socket, telegram);
        return receive ? Receive<R>(socket) : null;
      }
    }

    /// <summary>
    /// Reads exactly one marshalled telegram of `T1`, sized by `Marshal.SizeOf`. It peeks until the
    /// whole telegram is buffered, then reads it in one call. Locking on the socket serializes all
    /// reads and writes on it.
    /// </summary>
    private static T1 Receive<T1>(Socket socket) where T1 : class
    {
      lock (socket)
      {
        var sw = new Stopwatch();
        var bytesExpected = Marshal.SizeOf(typeof(T1));
        var buffer = new byte[bytesExpected];
        var bytesAvailable = 0;
        var retries = 0;

        while (bytesAvailable != bytesExpected)
        {
          sw.Start();

          // Only logs; with a 100-byte telegram the warning appears once more than 1000 bytes are
          // buffered.
          if (socket.Available > 10 * bytesExpected)
          {
            Logger.Warning("CALREFEN.Driver.Positioning", "Peek indicates buffer overflow, data available is " + socket.Available + ", buffer size is " + socket.ReceiveBufferSize + "bytes");
          }

          // A peek leaves the data in the socket buffer. If it sees 60 of 100 bytes, the loop
          // yields and peeks again until all 100 are there.
          bytesAvailable = socket.Receive(buffer, 0, bytesExpected, SocketFlags.Peek, out SocketError error);
          
          if (error != SocketError.Success)
          {
            // `WouldBlock` restarts the loop without counting against the error limit.
            if (error == SocketError.WouldBlock)
            {
              Logger.Warning("CALREFEN.Driver.Positioning", "Socket Error \"SocketError.WouldBlock\" while receiving telegram! Ignoring...");
              continue;
            }

            // The post-increment compares the old value. The first three other errors pause 5 ms
            // and continue; the fourth throws `SocketException`.
            if (retries++ == 3)
            {
              Logger.Error("CALREFEN.Driver.Positioning", "Error receiving telegram " + typeof(T1) + ": " + error.ToString(""));
              throw new SocketException((int) error);
            }
            Thread.Sleep(5);
          }
          
          // `Sleep(0)` only yields the thread. `Start` on a running stopwatch has no effect, so
          // the 2000 ms limit counts from the first peek; debug builds never time out here.
          if (bytesAvailable != bytesExpected && (ApplicationSettings.IsDebug() || sw.ElapsedMilliseconds <= 2000))
          {
            Thread.Sleep(0);
          }
          else if (!ApplicationSettings.IsDebug() && sw.ElapsedMilliseconds > 2000 && bytesAvailable != bytesExpected)
          {
            var msg =
              $"Error receiving telegram, did not receive {typeof(T1).Name} within 1000 ms. Bytes available: {bytesAvailable} Bytes expected: {bytesExpected}";
            Logger.Error("CALREFEN.Driver.Positioning", msg);
            throw new TimeoutException(msg);
          }
        }

        // `bytesExpected` is overwritten with the count actually read. If it differs from the
        // peeked count, or nothing was peeked, a warning is logged and null is returned; the event
        // reader skips null telegrams.
        bytesExpected = socket.Receive(buffer, 0, bytesExpected, SocketFlags.None, out SocketError err);

        if (bytesAvailable != bytesExpected || bytesAvailable == 0)
        {
          Logger.Warning("CALREFEN.Driver.Positioning", $"Partial message received! Got {bytesAvailable} of {bytesExpected} bytes.");
          return default(T1);
        }
        if (err != SocketError.Success)
        {
          Logger.Error("CALREFEN.Driver.Positioning", "Error receiving telegram " + typeof(T1) + ": " + err.ToString(""));
          throw new SocketException((int)err);
        }

        return InteropUtility.ByteArrayToStructure<T1>(buffer);
      }
    }

    /// <summary>
    /// Marshals the structure to bytes and sends it in a single call, throwing `SocketException` on
    /// any error. Locking on the socket keeps this write from overlapping a `Receive` on the same
    /// socket.
    /// </summary>
    private static void Send(Socket socket, object telegram)
    {
      lock (socket)
      {
        var buffer = InteropUtility.StructureToByteArray(telegram);
        socket.Send(buffer, 0, buffer.Length, SocketFlags.None, out SocketError error);
        if (error != SocketError.Success)
        {
          Logger.Error("CALREFEN.Driver.Positioning", "Error sending telegram "+telegram.GetType()+": "+error.ToString(""));
          throw new SocketException((int)error);
        }
      }
    }
    #endregion

    #region Events
    /// <summary>
    /// Dedicated thread to throw events asynchronously
    /// </summary>
    private void EventThrowerThreadProc()
    {
      // Waits for the reader's signal and moves all queued telegrams into a local list under the
      // lock. The reader is therefore never blocked while handlers run. Events are raised in queue
      // order on this thread.
      try
      {
        List<PLCStatusTelegram> telList = new List<PLCStatusTelegram>(20);
        while (_isConnected)
        {
          _eventQueued.WaitOne();
          lock (_eventQueueLock)
          {
            telList.AddRange(_eventQueue);
            _eventQueue.Clear();
          }
          foreach (var statusTel in telList)
          {
            // The run events use the status timestamp, converted once per telegram. The position
            // events convert `Position.TimeStamp` themselves.
            DateTime ts = GetTimeStamp(statusTel.Status.TimeStamp);
            if (statusTel.Status.EventId == PlcEventId.RunStarted)
            {
              if (RunStarted != null)
              {
                Logger.Information("CALREFEN.Driver.Positioning", "RunStarted...");
                RunStarted(this, new PositioningRunStartedEventArguments(ts, UniqueID));
              }
            }
            if (statusTel.Status.EventId == PlcEventId.RunAborted)
            {
              if (RunAborted != null)
              {
                Logger.Information("CALREFEN.Driver.Positioning", "RunAborted...");
                RunAborted(this, new PositioningRunAbortedEventArguments(ts, UniqueID));
              }
            }
            if (statusTel.Status.EventId == PlcEventId.RunFinished)
            {
              if (RunFinished != null)
              {
                Logger.Information("CALREFEN.Driver.Positioning", "RunFinished...");
                RunFinished(this, new PositioningRunFinishedEventArguments(ts, UniqueID));
              }
            }
            if (statusTel.Status.EventId == PlcEventId.ActionPositionReached)
            {
              if (ActionPositionReached != null)
              {
                FireActionPositionReached(statusTel);
              }
            }
            if (statusTel.Status.EventId == PlcEventId.AxisPositionReached)
            {
              if (AxisPositionReached != null)
                FireAxisPositionReached(statusTel);
            }
          }
          telList.Clear();
          Thread.Sleep(0);
        }
      }
      catch (ThreadAbortException)
      {
      }
      finally
      {
        Logger.Information("CALREFEN.Driver.Positioning", "Exiting EventThrowerThreadProc()...");
        // Telegrams still queued when the thread ends are dropped.
        _eventQueue.Clear();
      }
    }

    /// <summary>
    /// Dedicated thread to grab events from eventsocket
    /// </summary>
    private void EventGrabThreadProc()
    {
      // Reads status telegrams for as long as the connection is up. For each one it updates the
      // initialized flag, `CurrentState` and `Status`, reports new errors and signals a run start.
      // Telegrams that carry event ids go to the thrower's queue, and `_statusUpdated` is set
      // last, so waiters see the new state first.
      try
      {
        while (_isConnected)
        {
          PLCStatusTelegram statusTel = null;
          try
          {
            statusTel = Receive<PLCStatusTelegram>(_eventSocket);
            if (statusTel == null)
            {
              Logger.Warning("CALREFEN.Driver.Positioning", "Continuing on null-Telegram...");
              continue;
            }
              

            if (PlcType != PlcPositioningDevice.PlcTypeEnum.Cecx)
              statusTel = statusTel.SwapByteOrder();

            // `CurrentState` still holds the previous state here. When the PLC leaves ERROR, a
            // reinitialize request goes out on the control socket. A refusal is only logged;
            // socket errors or timeouts from it fall to the outer catch and disconnect.
            if (CurrentState == PlcState.ERROR && statusTel.Status.CECXState != PlcState.ERROR)
            {
              try
              {
                SetState(PlcStateRequest.GOTO_INITIALIZED);
              }
              catch (PositioningException ex)
              {
                Logger.Warning("CALREFEN.Driver.Positioning", "Initialize request after error state failed: " + ex.Message);
              }
            }

            _isTraverseInitialized = statusTel.Status.IsInitialized;
            CurrentState = statusTel.Status.CECXState;

            Status = statusTel.Status;

            // Example: with `_lastErrorCount` 2, a telegram with count 3 in ERROR raises `Error`
            // once. Further telegrams still at 3 do not raise it again.
            if (statusTel.Status.ErrorCount > _lastErrorCount && statusTel.Status.CECXState == PlcState.ERROR)
            {
              if (Error != null)
              {
                Logger.Error("CALREFEN.Driver.Positioning", $"Error {statusTel.Status.LastErrorCode}: {statusTel.Status.LastErrorString} ");
                // Runs the handler on a pool thread so the reader keeps receiving; the lambda
                // captures this iteration's telegram.
                Task.Run(() => Error((this), new ErrorEventArgs(statusTel.Status.LastErrorCode,
                  statusTel.Status.LastErrorString, new AxisPosition())));
              }
            }
            _lastErrorCount = statusTel.Status.ErrorCount;

            // Set here rather than by the thrower, so `RunInternal` can return before the
            // RunStarted event is raised on the thrower thread.
            if (statusTel.Status.EventId == PlcEventId.RunStarted)
            {
              _runStarted.Set();
            }

            if (StatusTelegramContainsEventNotification(statusTel))
            {
              lock (_eventQueueLock)
              {
                _eventQueue.Enqueue(statusTel);
                _eventQueued.Set();
              }
            }

            _statusUpdated.Set();

            Thread.Sleep(0);
          }
          catch (ThreadAbortException)
          {
            // We're exiting....
          }
          catch (Exception ex) when (ex is SocketException || ex is TimeoutException)
          {
            // Wakes the thrower, raises `Error` with code 0 on this thread, then disconnects. The
            // disconnect clears `_isConnected`, so the loop ends after this iteration.
            _eventQueued.Set();

            if (Error != null)
              Error(this, new ErrorEventArgs(0, "Error while communicating with PLC: " + ex.Message, new AxisPosition()));
            DisconnectFromPLC();
          }
        }
      }
      catch (ThreadAbortException)
      {
      }
      finally
      {
        Logger.Information("CALREFEN.Driver.Positioning", "Exiting EventGrabThreadProc()... ");
      }
    }

    /// <summary>
    /// Only these five event ids reach the thrower queue; telegrams with any other id only update
    /// state.
    /// </summary>
    private static bool StatusTelegramContainsEventNotification(PLCStatusTelegram statusTelegram)
    {
      if (statusTelegram.Status.EventId == PlcEventId.RunStarted)
        return true;
      if (statusTelegram.Status.EventId == PlcEventId.RunFinished)
        return true;
      if (statusTelegram.Status.EventId == PlcEventId.ActionPositionReached)
        return true;
      if (statusTelegram.Status.EventId == PlcEventId.AxisPositionReached)
        return true;
      if (statusTelegram.Status.EventId == PlcEventId.RunAborted)
        return true;
      return false;
    }

    /// <summary>
    /// Raises one event per axis of the stored path. Each axis position is cloned from the move at
    /// the reported `MoveIndex`, with its value taken from `PositionValuesStart[i]`. If the lookup
    /// fails, for example because the index is past the stored path, `Error` with code 600 is
    /// raised and the remaining axes are skipped.
    /// </summary>
    private void FireAxisPositionReached(PLCStatusTelegram statusTelegram)
    {
      for (var i = 0; i < _path.GetAxisCount(); i++)
      {
        AxisPosition ap;

        try
        {
          ap = (AxisPosition)_path.PositioningTargets[statusTelegram.Position.MoveIndex].AxisPositions[i].Clone();
        }
        catch (Exception exp)
        {
          var message = "Error handling axis position: " + exp.Message;
          Logger.Error("CALREFEN.Driver.Positioning", message);
          Error?.Invoke(this, new ErrorEventArgs(600, message, new AxisPosition()));
          break;
        }

        ap.PositionValue = statusTelegram.Position.PositionValuesStart[i];
        ap.TimeStamp = GetTimeStamp(statusTelegram.Position.TimeStamp);

        Logger.Information("CALREFEN.Driver.Positioning", $"AxisPositionReached: {ap}");
        var args = new AxisPositionReachedEventArguments(ap, GetTimeStamp(statusTelegram.Position.TimeStamp));
        AxisPositionReached?.Invoke(this, args);
      }
    }

    /// <summary>
    /// Clones the action position at the reported move and action indices; if that lookup fails,
    /// `Error` with code 600 is raised and no event follows. Digital inputs at begin and end are
    /// filled only for hardware-triggered positions, otherwise set to null. The actual-value arrays
    /// take their length from the nominal `PositionValues`, so the telegram arrays need at least
    /// that many entries.
    /// </summary>
    private void FireActionPositionReached(PLCStatusTelegram statusTelegram)
    {
      ActionPosition ap = null;
      Exception exp = null;

      try
      {
        ap = (ActionPosition)_path.PositioningTargets[statusTelegram.Position.MoveIndex].ActionPositions[statusTelegram.Position.ActionPositionIndex].Clone();
      }
      catch (Exception ex)
      {
        exp = ex;
      }

      if (exp != null)
      {
        var message = "Error handling action position: " + exp.Message;
        Logger.Error(message);
        Error?.Invoke(this, new ErrorEventArgs(600, message, new AxisPosition()));
        return;
      }
      ap.DigInT1 = ap.IsHardwareTriggered ? statusTelegram.Position.DigInBegin : (uint?)null;
      ap.DigInT2 = ap.IsHardwareTriggered ? statusTelegram.Position.DigInEnd : (uint?)null;
      ap.TimeStamp = GetTimeStamp(statusTelegram.Position.TimeStamp);
      ap.PositionValuesActual = new double[ap.PositionValues.Length];
      ap.BeginPositionValuesActual = new double[ap.PositionValues.Length];
      ap.EndPositionValuesActual = new double[ap.PositionValues.Length];
      
      for (var i = 0; i < ap.PositionValues.Length; i++)
      {
        // Half-time values become the main actual position; start and end values fill the begin
        // and end arrays.
        ap.PositionValuesActual[i] = statusTelegram.Position.PositionValuesHalfTime[i];
        ap.BeginPositionValuesActual[i] = statusTelegram.Position.PositionValuesStart[i];
        ap.EndPositionValuesActual[i] = statusTelegram.Position.PositionValuesEnd[i];
      }

      var args = new ActionPositionReachedEventArguments(ap, GetTimeStamp(statusTelegram.Position.TimeStamp))
      {
        IsHandled = statusTelegram.Position.IsHandled,
      };

      // The Y part is logged only when there is more than one axis. DELT is nominal minus actual,
      // e.g. NOM 100 and ACT 98 give 2.
      Logger.Information(
        $"Action position {ap.MeasPointIndex}; X: NOM={ap.PositionValues[0]} /ACT={ap.PositionValuesActual[0]} /DELT={ap.PositionValues[0] - ap.PositionValuesActual[0]}" + (ap.PositionValues.Length > 1 ? $"; Y=NOM={ap.PositionValues[1]} /ACT={ap.PositionValuesActual[1]} /DELT={ap.PositionValues[1] - ap.PositionValuesActual[1]}" : string.Empty));
      
      ActionPositionReached?.Invoke(this, args);
    }
    #endregion

    #region Setting path

    /// <summary>
    /// Each attempt runs the complete write sequence twice in a row. The retry callback records the
    /// attempt number as `i + 1`; when that reaches `retries`, e.g. 10 of 10, an error is logged
    /// after `Retry.Action` returns.
    /// </summary>
    private void SetPath(Path path, uint retries = 10)
    {
      var tries = 0u;
      
      Common.Retry.Action(
        () =>
        {
          SetPathInternal(path);
          SetPathInternal(path);
        },
        retries,
        (ex, i) =>
        {
          tries = i + 1;
          Logger.Warning($"Error while setting path on trial {tries} of {retries} trials: {ex.Message}");
        });
      
      if (tries >= retries)
        Logger.Error($"Error while setting path in {tries} trials.");
    }

    /// <summary>
    /// Takes `_threadSafetyLock` and then `_setPathLock`. The read and write I/O methods take only
    /// `_setPathLock`, so they wait while a path is being written.
    /// </summary>
    private void SetPathInternal(Path path)
    {
      lock (_threadSafetyLock)
      {
        lock (_setPathLock)
        {
          Logger.Information("CALREFEN.Driver.Positioning", "SetPath()");

          if (!IsInitialized)
            throw new NotInitializedException("Unable to set path. PLC is not initialized.".Localize());

          // In a moving state the code waits up to 5 s for INITIALIZED, POSITIONPROGRAMMING or
          // STOPPED, otherwise it throws with code 997. Any other state, ERROR included, goes
          // straight on to validation.
          if (CurrentState == PlcState.AUTOMATIC_MODE || CurrentState == PlcState.MANUAL_MODE)
          {
            if (!WaitForCECXStates(new[] { PlcState.INITIALIZED, PlcState.POSITIONPROGRAMMING, PlcState.STOPPED }, 5000))
              throw new PositioningException("Cannot set path while moving!".Localize(), 997);
          }

          var validatorResult = PathValidator.ValidatePath(path);
          if (validatorResult != null)
            throw new PositioningException(validatorResult.ErrorText);
          
          // Two attempts of 500 ms each to reach POSITIONPROGRAMMING; the error message reports
          // the current state and how many bytes wait on the event socket.
          var stateRequestSent = SetState(PlcStateRequest.GOTO_POSITIONPROGRAMMING, PlcState.POSITIONPROGRAMMING, 500);
          if (!stateRequestSent)
            stateRequestSent = SetState(PlcStateRequest.GOTO_POSITIONPROGRAMMING, PlcState.POSITIONPROGRAMMING, 500);

          if (!stateRequestSent)
            throw new PositioningException(($"Unable to set path. Timeout waiting for state POSITIONPROGRAMMING. Current state is {_plcState}. Event socket buffer size: {_eventSocket.Available}").Localize());

          // The axis count comes from the first move and is used for every move. Every telegram's
          // `Count` is the total of moves plus action positions.
          var noOfAxis = path.PositioningTargets[0].AxisPositions.Length;
          var noOfPos = GetPositionCount(path);
          var curPosIndex = 0;

          // The WritePosition command opens the transfer and must be acknowledged before any
          // position telegram is sent.
          var ct = new PLCCommandTelegram(PLCCommandId.WritePosition, 0);
          PLCCommandTelegram responseTelegram;
          if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
            responseTelegram = SendAndReceive<PLCCommandTelegram>(_controlSocket, ct);
          else
            responseTelegram = SendAndReceive<PLCCommandTelegram>(_controlSocket, ct.SwapByteOrder()).SwapByteOrder();
          if (!responseTelegram.IsAcknowledged)
            throw new PositioningException("WritePosition was not acknowledged.".Localize());


          // With two moves, the first having 2 action positions and the second 1, the axis
          // telegrams get `Index` 0 and 1, the move indices. The action telegrams get 2, 3 and 5
          // from the running counter, which the axis entries also advance.
          for (int moveIndex = 0; moveIndex < path.PositioningTargets.Length; moveIndex++)
          {
            curPosIndex++;
            var move = path.PositioningTargets[moveIndex];
            SendAxisPosition(moveIndex, noOfPos, noOfAxis, move, ct);
            curPosIndex = SendActionPositions(moveIndex, curPosIndex, noOfPos, noOfAxis, move, ref ct);
          }

          // Stored only after every position telegram has been sent. If anything earlier throws,
          // the previous path stays in place for event lookups.
          _path = path;

          // A telegram with `Index` -1 ends the position transfer; no reply is read for it.
          var tel = new PLCPositionTelegram {Index = -1};
          if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
            SendAndReceive<PLCPositionTelegram>(_controlSocket, tel, false);
          else
            SendAndReceive<PLCPositionTelegram>(_controlSocket, tel.SwapByteOrder(), false);

          var repeatcount = new PLCCommandTelegram(PLCCommandId.SetPatternRepeatCount, path.RepeatCount);
          if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
            responseTelegram = SendAndReceive<PLCCommandTelegram>(_controlSocket, repeatcount);
          else
            responseTelegram = SendAndReceive<PLCCommandTelegram>(_controlSocket, repeatcount.SwapByteOrder()).SwapByteOrder();
          if (!responseTelegram.IsAcknowledged)
            throw new PositioningException("SetPatternRepeatCount was not acknowledged.".Localize());

          // The cast applies before the multiplication, so 12.7 mm is sent as 12 * 100 = 1200.
          var conveyorOffsetCommand = new PLCCommandTelegram(PLCCommandId.SetConveyorOffset, (int)path.ConveyorOffsetMm * 100);
          if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
            responseTelegram = SendAndReceive<PLCCommandTelegram>(_controlSocket, conveyorOffsetCommand);
          else
            responseTelegram = SendAndReceive<PLCCommandTelegram>(_controlSocket, conveyorOffsetCommand.SwapByteOrder()).SwapByteOrder();
          if (!responseTelegram.IsAcknowledged)
            throw new PositioningException("SetConveyorOffset was not acknowledged.".Localize());

          // `WriteLineSpeed` takes `_setPathLock` again; the thread already holds it and Monitor
          // locks are reentrant, so this does not block.
          WriteLineSpeed(_path.LineSpeed);

          // Two attempts of 2000 ms each to return to INITIALIZED, so this can take about 4 s
          // before it throws.
          if (!(SetState(PlcStateRequest.GOTO_INITIALIZED, PlcState.INITIALIZED, 2000) || SetState(PlcStateRequest.GOTO_INITIALIZED, PlcState.INITIALIZED, 2000)))
            throw new PositioningException("Error while setting path. Timeout waiting for state INITIALIZED. Current state: ".Localize() + _plcState);
        }
      }
    }

    /// <summary>
    /// Sends one telegram per action position, filling every axis entry, and returns the advanced
    /// running index for the next move. Ramps and velocity are 0 for action entries.
    /// </summary>
    private int SendActionPositions(int moveIndex, int curPosIndex, int noOfPos, int noOfAxis, Move move, ref PLCCommandTelegram ct)
    {
      for (var actionIndex = 0; actionIndex < move.ActionPositions.Length; actionIndex++)
      {
        curPosIndex++;
        var actionPos = move.ActionPositions[actionIndex];
        var tel = new PLCPositionTelegram
        {
          Count = (short) noOfPos,
          Index = (short) curPosIndex
        };
        for (var j = 0; j < noOfAxis; j++)
        {
          // `Math.Round` rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4 before the cast
          // to int.
          tel.Value[j].PositionValue = (int) System.Math.Round(actionPos.PositionValues[j]);
          tel.Value[j].Acceleration = 0;
          tel.Value[j].Deceleration = 0;
          tel.Value[j].Velocity = 0;
          tel.Value[j].ActionID = actionPos.ActionId;
          tel.Value[j].MoveIndex = (short) moveIndex;
          tel.Value[j].AxisPositionIndex = (short) j;
          tel.Value[j].ActionPositionIndex = (short) actionIndex;
          // Cast to `short`, so durations above 32767 ms do not fit.
          tel.Value[j].DurationMs = (short) actionPos.DurationMs;
          tel.Value[j].BeginPositionValue = (int) System.Math.Round(actionPos.BeginPositionValues[j]);
          tel.Value[j].EndPositionValue = (int) System.Math.Round(actionPos.EndPositionValues[j]);
          
          // ActionParameter:
          // Post-Processor styles and colors are converted to double on managed site and marshalled to float by conversion to uint
          // This is by design because the original intention was to control the post-processors via parameter channels (eg. LUT0 and LUT1 for colors) widely controlled by double values.
          // CMMP does not really print float values but rather bits through as it is directly parsed by the hardwaretrigger (CTSS) of the post-processor PCB
          // Post-Processors may not accept standard float conversion due to missing minus sign bit
          if (actionPos.ActionParameter is double)
          {
            // `Convert.ToUInt32` on a double rounds half to even and throws `OverflowException`
            // for negative values or values above `uint.MaxValue`. The float produced carries the
            // integer's bits, not its value: 1.0 becomes the float whose bit pattern is 1, not
            // 1.0f.
            var dbl = Convert.ToUInt32(actionPos.ActionParameter);
            tel.Value[j].ActionParameter = BitConverter.ToSingle(BitConverter.GetBytes(dbl), 0);
          }
          if (actionPos.ActionParameter is uint )
          {
            var ui = Convert.ToUInt32(actionPos.ActionParameter);
            tel.Value[j].ActionParameter = BitConverter.ToSingle(BitConverter.GetBytes(ui), 0);
          }
          // An empty or whitespace-only string yields 0; any other string must be a decimal
          // unsigned number, or `Convert.ToUInt32` throws `FormatException`. Parameters of other
          // types leave `ActionParameter` unassigned in this loop.
          if (actionPos.ActionParameter is string)
          {
            uint ui = 0;
            if (actionPos.ActionParameter.ToString().Trim().Length != 0)
            {
              ui = Convert.ToUInt32(actionPos.ActionParameter);
            }
            tel.Value[j].ActionParameter = BitConverter.ToSingle(BitConverter.GetBytes(ui), 0);
          }
        }
        ct.CommandParameter = curPosIndex;
        ct.IsAcknowledged = false;
        if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
          SendAndReceive<PLCPositionTelegram>(_controlSocket, tel, false);
        else
          SendAndReceive<PLCPositionTelegram>(_controlSocket, tel.SwapByteOrder(), false);
      }
      return curPosIndex;
    }

    /// <summary>
    /// The telegram `Index` is the move index. `ActionID` and `ActionPositionIndex` set to -1 mark
    /// these entries as axis targets, and ramps and velocity are narrowed to float.
    /// </summary>
    private void SendAxisPosition(int i, int noOfPos, int noOfAxis, Move move, PLCCommandTelegram ct)
    {
      var tel = new PLCPositionTelegram
      {
        Count = (short) noOfPos,
        Index = (short) i
      };
      for (var j = 0; j < noOfAxis; j++)
      {
        tel.Value[j].PositionValue = (int) System.Math.Round(move.AxisPositions[j].PositionValue);
        tel.Value[j].Acceleration = (float) move.AxisPositions[j].AccRamp;
        tel.Value[j].Deceleration = (float) move.AxisPositions[j].DecRamp;
        tel.Value[j].Velocity = (float) move.AxisPositions[j].Velocity;
        tel.Value[j].ActionID = -1;
        tel.Value[j].ActionParameter = 0;
        tel.Value[j].MoveIndex = (short) i;
        tel.Value[j].AxisPositionIndex = (short) j;
        tel.Value[j].ActionPositionIndex = -1;
      }
      ct.CommandParameter = i;
      ct.IsAcknowledged = false;
      if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
        SendAndReceive<PLCPositionTelegram>(_controlSocket, tel, false);
      else
        SendAndReceive<PLCPositionTelegram>(_controlSocket, tel.SwapByteOrder(), false);
    }

    /// <summary>
    /// Counts one entry per move plus one per action position; two moves with 2 and 1 action
    /// positions give 5.
    /// </summary>
    private static int GetPositionCount(Path path)
    {
      var noOfPos = 0;
      foreach (var move in path.PositioningTargets)
      {
        noOfPos++;
        foreach (var ap in move.ActionPositions)
        {
          noOfPos++;
        }
      }
      return noOfPos;
    }

    #endregion

    #region Get and set parameters

    /// <summary>
    /// The local UTC time is taken just before the sync command is sent, and the PLC's counter
    /// comes back in `CommandParameter`. Together they form the reference pair used by
    /// `GetTimeStamp`. Any failure, a refusal included, is rethrown as `PositioningException`
    /// carrying the inner message.
    /// </summary>
    private void SyncTimeStamp()
    {
      if (!_isConnected)
        throw new PositioningException("Unable to sync timestamp, PLC is not connected.".Localize());
      try
      {
        var watch = new Stopwatch();
        watch.Start();
        var tel = new PLCCommandTelegram (PLCCommandId.SyncTimeStamp, 0);
        _refTimeStamp = CalrefenDateTime.UtcNow;
        PLCCommandTelegram cl;
        if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
          cl = SendAndReceive<PLCCommandTelegram>(_controlSocket, tel);
        else
          cl = SendAndReceive<PLCCommandTelegram>(_controlSocket, tel.SwapByteOrder()).SwapByteOrder();
        if (!cl.IsAcknowledged)
          throw new PositioningException("Unable to sync timestamp, telegram was not acknowledge.".Localize());
        _refPlcTimeStamp = (uint) cl.CommandParameter;
        watch.Stop();
        Logger.Information("CALREFEN.Driver.Positioning", $"SyncTimestamp() needed {watch.ElapsedMilliseconds} ms");
      }
      catch (Exception exp)
      {
        throw new PositioningException("Failed to sync timestamp: ".Localize() + exp.Message);
      }
    }

    /// <summary>
    /// The reply parameter is in hundredths, so 1234 becomes 12.34. The timestamp comes from the
    /// last status telegram, not from this reply.
    /// </summary>
    public NumericalChannelData ReadLinespeed()
    {
      if (!IsInitialized)
        throw new PositioningException("The service is not initialized. Call Init() before making a call to ReadDigitalIns().".Localize());
      lock (_setPathLock)
      {
        var cl = new PLCCommandTelegram(PLCCommandId.GetLineSpeed, int.MaxValue);
        PLCCommandTelegram rl;
        if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
          rl = SendAndReceive<PLCCommandTelegram>(_controlSocket, cl);
        else
          rl = SendAndReceive<PLCCommandTelegram>(_controlSocket, cl.SwapByteOrder()).SwapByteOrder();
        var bits = rl.CommandParameter;

        return new NumericalChannelData(UniqueID, Name, NumericalMeasurementType.Linespeed, GetTimeStamp(_plcStatus.TimeStamp), bits/100.0);

      }
    }

    /// <summary>
    /// Scaled by 100 and truncated toward zero, so 12.345 is sent as 1234. The PLC's reply is not
    /// checked.
    /// </summary>
    public void WriteLineSpeed(double decimalChannelScan)
    {
      if (!IsInitialized)
        throw new PositioningException("The service is not initialized. Call Init() before making a call to ReadDigitalIns().".Localize());

      lock (_setPathLock)
      {
        var bits = (int) (decimalChannelScan * 100);
        var command = new PLCCommandTelegram(PLCCommandId.SetLineSpeed, bits);
        if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
          SendAndReceive<PLCCommandTelegram>(_controlSocket, command);
        else
          SendAndReceive<PLCCommandTelegram>(_controlSocket, command.SwapByteOrder()).SwapByteOrder();
      }
    }

    /// <summary>
    /// Only the low 16 bits of the reply are used; `BitArray` over an int is least significant bit
    /// first. A raw value of 5 sets `data[0]` and `data[2]`.
    /// </summary>
    public DigitalChannelData ReadDigitalIns(int deviceIndex)
    {
      if (!IsInitialized)
        throw new PositioningException("The service is not initialized. Call Init() before making a call to ReadDigitalIns().".Localize());

      lock (_setPathLock)
      {
        var command = new PLCCommandTelegram(PLCCommandId.ReadDigitalIn, deviceIndex);
        PLCCommandTelegram response;
        if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
          response = SendAndReceive<PLCCommandTelegram>(_controlSocket, command);
        else
          response = SendAndReceive<PLCCommandTelegram>(_controlSocket, command.SwapByteOrder()).SwapByteOrder();
        
        var dataRaw = response.CommandParameter;
        var ts = GetTimeStamp(_plcStatus.TimeStamp);

        //Little endian bit order: LSB to MSB
        var arr = new BitArray(new[] { dataRaw });

        //Change data to byte array, and send it back to CALREFEN system.
        var data = new bool[16];
        for (var i = 0; i < data.Length; i++)
          data[i] = arr[i];

        return new DigitalChannelData(UniqueID, Name, ts, new DigitalArgument(data));
      }
    }

    public double ReadCurrentAxisPosition(int axisIndex)
    {

      if (!IsInitialized)
        throw new PositioningException("The service is not initialized. Call Init() before making a call to ReadDigitalIns().".Localize());

      lock (_setPathLock)
      {
        var command = new PLCCommandTelegram(PLCCommandId.ReadPosition, axisIndex);
        PLCCommandTelegram response;
        if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
          response = SendAndReceive<PLCCommandTelegram>(_controlSocket, command);
        else
          response = SendAndReceive<PLCCommandTelegram>(_controlSocket, command.SwapByteOrder()).SwapByteOrder();
        // A refused request is reported as `NotSupportedException` rather than
        // `PositioningException`.
        if (!response.IsAcknowledged)
          throw new NotSupportedException("ReadCurrentAxisPosition is not supported by the PLC!");

        // The value is also written into the shared status object, so `CurrentPositions` shows it
        // until the next status telegram replaces `Status`.
        var position = response.CommandParameter;
        var status = _plcStatus;
        if (status!=null)
          status.Positions[axisIndex] = position;

        return position;
      }
    }

    public void WriteDigitalOut(int deviceIndex, DigitalArgument data)
    {
      if (!IsInitialized)
        throw new PositioningException("The service is not initialized. Call Init() before making a call to ReadDigitalIns().".Localize());

      lock (_setPathLock)
      {
        // The mask goes in the low 16 bits and the values in the high 16 bits. A mask of bits 0
        // and 1 (3) with value bit 0 set (1) gives (1 << 16) | 3 = 65539.
        var pattern = DigitalArgument.ConvertBoolArrayToUInt(data.Mask);
        var writeData = (int)DigitalArgument.ConvertBoolArrayToUInt(data.Value) << 16;
        writeData |= (int)pattern; //Write Mask Pattern
        var command = new PLCCommandTelegram(PLCCommandId.WriteDigitalOut, writeData);
        PLCCommandTelegram response;
        if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
          response = SendAndReceive<PLCCommandTelegram>(_controlSocket, command);
        else
          response = SendAndReceive<PLCCommandTelegram>(_controlSocket, command.SwapByteOrder()).SwapByteOrder();
        if (!response.IsAcknowledged)
          throw new PositioningException(String.Format("Write on digital output channel {0} was not acknowledged.".Localize(), Name));
      }
    }

    public DigitalChannelData ReadDigitalOuts(int deviceIndex)
    {
      lock (_setPathLock)
      {
         var command = new PLCCommandTelegram(PLCCommandId.ReadDigitalOut, int.MaxValue);
         PLCCommandTelegram response;
         if (PlcType == PlcPositioningDevice.PlcTypeEnum.Cecx)
          response = SendAndReceive<PLCCommandTelegram>(_controlSocket, command);
         else
          response = SendAndReceive<PLCCommandTelegram>(_controlSocket, command.SwapByteOrder()).SwapByteOrder();
         // Decoded like `ReadDigitalIns`: low 16 bits of the reply, least significant bit first,
         // timestamped with the last status telegram.
         var dataRaw = response.CommandParameter;
         var ts = GetTimeStamp(_plcStatus.TimeStamp);
       
         //Little endian bit order: LSB to MSB
         var arr = new BitArray(new[] { dataRaw });

         //Change data to byte array, and send it back to CALREFEN system.
         var data = new bool[16];
         for (var i = 0; i < data.Length; i++)
           data[i] = arr[i];
  
         return new DigitalChannelData(UniqueID, Name, ts, new DigitalArgument(data));
       }
    }
    #endregion

    /// <summary>
    /// Adds the PLC counter difference, in milliseconds, to the local reference time. With
    /// reference 10,000 and a telegram stamp of 10,250, the result is `_refTimeStamp` plus 250 ms.
    /// </summary>
    private DateTime GetTimeStamp(uint plcTimeStamp)
    {
      if (_refPlcTimeStamp == 0)
        return CalrefenDateTime.UtcNow;

      var diffMs = plcTimeStamp - _refPlcTimeStamp;
      return _refTimeStamp.AddMilliseconds(diffMs);
    }

    /// <summary>
    /// Connects, waits for initialization and synchronizes timestamps, in that order. A failure in
    /// connecting is reported with its full exception tree; a failure in the other two steps is
    /// reported with the message only. Both disconnect before throwing `DataServiceException`.
    /// </summary>
    private bool InititializeService()
    {
      Logger.Information("CALREFEN.Driver.Positioning", "Init()");

      try
      {
        ConnectToPLC();
      }
      catch (Exception exp)
      {
        DisconnectFromPLC();
        throw new DataServiceException(("Error connecting to the PLC: ").Localize() + exp.GetWellFormatedExceptionTree() , UniqueID, exp);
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
    /// `DisconnectFromPLC` returns early when not connected, so the second `JoinThreads` still
    /// stops threads left over from an earlier failed connect.
    /// </summary>
    private void DeInititializeService()
    {
      DisconnectFromPLC();
      JoinThreads();
    }
    #endregion

    #region Public API

    /// <summary>
    /// Runs the path
    /// </summary>
    public void Run()
    {
      // `RunInternal` is handed to `Common.Retry.Action` with a count of 3.
      Common.Retry.Action((RunInternal), 3);
    }

    private void RunInternal()
    {
      lock (_threadSafetyLock)
      {
        Logger.Information("CALREFEN.Driver.Positioning", "Run()");
        
        if (!IsInitialized)
          throw new PositioningException("The service is not initialized. Call Init() before making a call to Run().".Localize());

        
        // An empty path sends nothing to the PLC. RunStarted and RunFinished are raised
        // immediately on the calling thread, stamped with the current time.
        if (Path.IsNullOrEmpty(_path))
        {
          Logger.Warning("CALREFEN.Driver.Positioning", "Run() was called on an empty path! However RunStarted and RunFinished events will be invoked.");
          RunStarted?.Invoke(this, new PositioningRunStartedEventArguments(CalrefenDateTime.UtcNow, UniqueID));
          RunFinished?.Invoke(this, new PositioningRunFinishedEventArguments(CalrefenDateTime.UtcNow, UniqueID));
          return;
        }

        // Resetting before the request means a RunStarted signal from an earlier run cannot
        // satisfy the 2 s wait below.
        _runStarted.Reset();
        SetState(PlcStateRequest.GOTO_AUTOMATIC_MODE);

        var runstarted = _runStarted.WaitOne(2000);
        if (!runstarted)
        {
          Logger.Error("CALREFEN.Driver.Positioning", "Positioning run could not be started! Timeout waiting for state AUTOMATIC_MODE!");
          throw new PositioningException("Positioning run could not be started! Timeout waiting for state AUTOMATIC_MODE!".Localize());
        }
      }
    }

    /// <summary>
    /// Aborts the current run in the PLC. Puts PLC back in the idle state.
    /// </summary>
    public void Abort()
    {
      // If the PLC is already STOPPED or in ERROR, or not connected, only RunAborted is raised
      // locally. Otherwise STOPPED is requested and awaited for up to 2 s. Every failure is
      // wrapped in `PositioningException`.
      lock (_threadSafetyLock)
      {
        Logger.Information("CALREFEN.Driver.Positioning", "Abort()");

        try
        {
          if (_plcState == PlcState.STOPPED || _plcState == PlcState.ERROR || !_isConnected)
          {
            RunAborted?.Invoke(this, new PositioningRunAbortedEventArguments(CalrefenDateTime.UtcNow, UniqueID));
          }
          else
          {
            var res = SetState(PlcStateRequest.GOTO_STOPPED, PlcState.STOPPED, 2000);
            if (!res)
              throw new PositioningException("Wait for state CECXState.STOPPED timed out.".Localize());
          }
        }
        catch (Exception exp)
        {
          throw new PositioningException("Abort() failed: ".Localize() + exp.Message, exp);
        }
      }
    }
    #endregion

    #region IDisposable implementation

    /// <summary>
    /// Disposes the instance
    /// </summary>
    /// <param name="disposing">If <c>true</c> it is called by user. <c>false</c> if it is called by garbage collector.</param>
    protected override void Dispose(bool disposing)
    {
      // The base disposal runs first. Teardown happens only for an explicit dispose;
      // `_isDisposing` suppresses property notifications from the setters while the threads stop.
      base.Dispose(disposing);

      if (!disposing)
        return;

      _isDisposing = true;
      DeInititializeService();
    }
    #endregion

    #region Implementing ITimeStampSynchronized
    /// <summary>
    /// Only PLC time is supported: the getter always returns false, and setting true throws.
    /// </summary>
    public bool UseLocalTime
    {
      get
      {
        return false;
      }
      set
      {
        if (value)
          throw new NotImplementedException("Sync to local time not implemented.".Localize());
      }
    }

    /// <summary>
    /// Runs under `_setPathLock`, so the sync exchange waits for path writes and I/O calls that
    /// hold that lock.
    /// </summary>
    public bool SynchronizeTime()
    {
      lock (_setPathLock)
      {
        SyncTimeStamp();
      }
      return true;
    }
    #endregion

    #region Overrides from ComposableBase
    protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
    {
      properties = base.UpdateComposableProperties(properties);
      // `ConveyorFeedConstant` is shown only when the longitudinal position comes from an
      // incremental encoder.
      ComposableBase.ShowConfigurationProperty(properties, "ConveyorFeedConstant", LongitudinalPositionCalculation==PlcPositioningDevice.PlcAxisType.CalculateLongitudinalPositionWithIncrementalEncoder);
      return properties;
    }
    #endregion

    #region IPositioningServce Implementation
    /// <summary>
    /// Reflects only the connection state, not whether the traverse itself is initialized.
    /// </summary>
    public bool IsInitialized => _isConnected;

    public Pattern CurrentPattern { get; private set; }

    /// <summary>
    /// Requires a connection, the initialized flag from the last status telegram, and a state other
    /// than ERROR.
    /// </summary>
    public bool IsReadyToMove => IsInitialized && _isTraverseInitialized && _plcState != PlcState.ERROR;

    public Path LegacyPath => _path;

    public event EventHandler<ActionPositionReachedEventArguments> ActionPositionReached;

    public event EventHandler<AxisPositionReachedEventArguments> AxisPositionReached;

    public event EventHandler<PositioningRunAbortedEventArguments> RunAborted;

    public event EventHandler<PositioningRunFinishedEventArguments> RunFinished;

    public event EventHandler<PositioningRunStartedEventArguments> RunStarted;

    public event EventHandler<ErrorEventArgs> Error;

    /// <summary>
    /// Stores the pattern, then writes the legacy path converted from it; `SetLegacyPath` clears
    /// the stored pattern instead.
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
    #endregion

    #region ComposableBase
    public override void PreSubcomponentsInit()
    {
    }

    public override bool PostSubcomponentsInit()
    {
      // Connects and initializes the PLC after the subcomponents are initialized; failures surface
      // as `DataServiceException`.
      return InititializeService();
    }

    public override void PreSubcomponentsDeInit()
    {
      DeInititializeService();
    }
    #endregion

    public bool IsEmergenyStopPressed()
    {
      // Reads the last status object received from the reader thread; no request is sent to the
      // PLC.
      return _plcStatus.CECXState == PlcState.ERROR && _plcStatus.LastErrorCode == 105;
    }
    #region INotifyPropertyChanged Members

    /// <summary>
    /// Event raised when a porperty has changed.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises the PropertyChanged event.
    /// </summary>
    /// <param name="propertyName">Name of the property, or empty for all.</param>
    protected void OnPropertyChanged(string propertyName)
    {
      // Handlers run on the thread that changed the property, which for `Status` and
      // `CurrentState` is the event reader thread.
      if (PropertyChanged != null)
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
    #endregion
  }
}
