/*
 * Drives up to three axes over a Profibus link and runs a path of moves on a background worker
 * thread, raising events as axis and action positions are reached. Initialization copies the
 * per-axis settings into dictionaries keyed 0 to 2, initializes the bus device, creates, enables
 * and homes a controller for each axis configured as SECAC, and starts the worker. Run signals the
 * worker, which takes each move in turn: it works out each axis's direction of travel, starts the
 * controllers, then polls about every millisecond until every non-null controller has reported
 * motion complete and every action position has reached state 1000. Action positions move through
 * a small integer state machine (0, 10, 20, 100, 101, 1000) that sets digital outputs, waits on
 * timers or digital inputs, and then raises ActionPositionReached. Abort sets a flag that the
 * worker polls, and stops the controllers.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data.Positioning;

namespace CALREFEN.Driver.PositioningChannel.SECAC
{
    /// <summary>
    /// Registered as the "SECAC" traversing service; it implements the positioning interface and a
    /// time-stamp interface whose SynchronizeTime returns true without doing any work.
    /// </summary>
    [ComposableType(ComposableKind.TraversingService, "SECAC")]
    public class SECACPositioningService : InitializableComposableBase, Data.Positioning.IPositioningService, ITimeStampSynchronize
    {
        #region [Nested Types]

        /// <summary>
        /// Running is set by the worker when a run starts. Stopped is set when the run ends, by
        /// Abort, and when Run fails. Run ignores calls and SetPath throws while the status is
        /// Running.
        /// </summary>
        internal enum ServiceStatus
        {
            Running,
            Stopped
        }

        #endregion

        #region [Fields]

        /// <summary>
        /// Number of axes in _axisTypes that are not Disabled. Only DetermineNumberOfAxes sets it,
        /// and SetPath calls that, so it stays 0 until a path has been set; it sizes the per-move
        /// buckets and bounds every per-axis loop.
        /// </summary>
        int _noOfAxes;
        Thread _runPathWorkerThread = null;
        /// <summary>
        /// Manual-reset event that the worker blocks on; Run sets it and the worker resets it at
        /// the start of each run.
        /// </summary>
        readonly ManualResetEvent _runPath = new ManualResetEvent(false);
        /// <summary>
        /// Path that the worker iterates; it starts empty and is replaced only by SetPath after
        /// validation.
        /// </summary>
        Path _currentPath = new Path();
        /// <summary>
        /// Move currently executing; DoMove sets it, and the action-position and error code read
        /// it.
        /// </summary>
        Data.Positioning.Move _currentMove = null;
        /// <summary>
        /// Target of the last move that completed; StartMotionTask uses it instead of the live
        /// position to derive direction. It is kept across runs, so the first move of a later run
        /// is compared with the previous run's final target.
        /// </summary>
        Data.Positioning.Move _lastMove = null;
        /// <summary>
        /// Controllers keyed by axis index 0 to 2. The value is null for Passive and Disabled axes,
        /// so every key exists and each use must check for null.
        /// </summary>
        Dictionary<int, SECACDevice> _controllers = new Dictionary<int, SECACDevice>();
        /// <summary>
        /// Axis type per index 0 to 2, copied from the AxisType properties at init and cleared at
        /// de-init.
        /// </summary>
        Dictionary<int, SECACAxisType> _axisTypes = new Dictionary<int, SECACAxisType>();
        Dictionary<int, int> _pbOffsets = new Dictionary<int, int>();
        Dictionary<int, double> _epsilon = new Dictionary<int, double>();
        /// <summary>
        /// Index into the current move's ActionPositions of the one position whose reach is being
        /// tested; positions are detected strictly in order.
        /// </summary>
        int _currentActionPosIdx = 0;
        private ServiceStatus _serviceStatus = ServiceStatus.Stopped;
        /// <summary>
        /// Set by Abort and AbortRunProc and cleared by the worker at the start of each run;
        /// DoMove's poll loop and the loop over moves check it.
        /// </summary>
        bool _abort = false;
        /// <summary>
        /// Zero-based index of the move; error texts show it plus one.
        /// </summary>
        int _currentMoveIdx = 0;
        /// <summary>
        /// One slot per axis. A slot stays null until that controller's MotionComplete args are
        /// stored in it. OnMotionComplete and IsMotionComplete share it under _mcSyncObject.
        /// </summary>
        Dictionary<int, AxisPositionReachedEventArguments> _motionComplete = new Dictionary<int, AxisPositionReachedEventArguments>();
        /// <summary>
        /// Direction of travel per axis for the current move: +1, -1, or 0 for no change or a
        /// non-SECAC axis.
        /// </summary>
        Dictionary<int, int> _moveDiretion = new Dictionary<int, int>();
        object _mcSyncObject = new object();
        /// <summary>
        /// Axis index -&gt; (action position hash code -&gt; clone recorded when that axis first
        /// reached it).
        /// </summary>
        Dictionary<int, Dictionary<int, ActionPosition>> _actionPosReached = new Dictionary<int, Dictionary<int, ActionPosition>>();
        /// <summary>
        /// Action position hash code -&gt; state. A key is added only after every axis has reached
        /// the position; 1000 means done.
        /// </summary>
        Dictionary<int, int> _actionPosState = new Dictionary<int, int>();
        /// <summary>
        /// Action position hash code -&gt; Stopwatch that times a digital-out pulse; cleared at the
        /// end of each run.
        /// </summary>
        Dictionary<int, object> _actionPosContainer = new Dictionary<int, object>();
        /// <summary>
        /// Serializes the direct digital I/O calls ReadDigitalIns, ReadDigitalOuts and
        /// WriteDigitalOut.
        /// </summary>
        private object _readDignInLock = new object();

        #endregion

        #region [Properties]

        /// <summary>
        /// Only the first linked device is used, through the ProfibusDevice property.
        /// </summary>
        [ComposableLink(ComposableKind.HardwareInterface, new[] { "FNL Ethernet Profibus Gateway", "Hilscher CIF 50-PB", "Mockup PB Interface" }, 0, 1, 1)]
        public IComposableCollection<IProfibusDevice> ProfibusDevices { get; set; }

        /// <summary>
        /// When false, FireActionPositionReached replaces the nominal values with the controller
        /// positions captured at the moment each axis reached the position.
        /// </summary>
        [Property("UseNomimalPositions", "UseNomimalPositions", "General", "Defines if the position actual sampled measurement positions or the nominal position values shall be returned for each axis.", false)]
        public bool UseNomimalPositions { get; set; }

        /// <summary>
        /// The three axis-type settings are copied into _axisTypes at init; InitControllers creates
        /// a device only for axes set to SECAC.
        /// </summary>
        [Property("axis_type_1", "Axis Type (1)", "Axis 1 configuration", "Defines the type of the first axis", SECACAxisType.SECAC)]
        public SECACAxisType AxisType1 { get; set; }

        [Property("axis_type_2", "Axis Type (2)", "Axis 2 configuration", "Defines the type of the second axis", SECACAxisType.Passive)]
        public SECACAxisType AxisType2 { get; set; }

        [Property("axis_type_3", "Axis Type (3)", "Axis 3 configuration", "Defines the type of the third axis", SECACAxisType.Disabled)]
        public SECACAxisType AxisType3 { get; set; }

        /// <summary>
        /// Passed to the SECACDevice constructor for the matching axis when it is created.
        /// </summary>
        [Property("pboffset_1", "Bus Address Offset (1)", "Axis 1 configuration", "PROFIBUS Slave ID of Axis 1", 0)]
        public int PBOffset1 { get; set; }

        [Property("pboffset_2", "Bus Address Offset (2)", "Axis 2 configuration", "PROFIBUS Slave ID of Axis 2", 32)]
        public int PBOffset2 { get; set; }

        [Property("pboffset_3", "Bus Address Offset (3)", "Axis 3 configuration", "PROFIBUS Slave ID of Axis 3", 0)]
        public int PBOffset3 { get; set; }

        /// <summary>
        /// Tolerance that CheckForActionPositionReached applies around the target in the direction
        /// of travel, so a position counts as reached slightly early.
        /// </summary>
        [Property("epsilon_1", "Epsilon (1)", "Axis 1 configuration", "Accuracy window applied to measurement positions", 1, -1000.00, 1000.00, IsVisible = false)]
        public double Epsilon1 { get; set; }

        [Property("epsilon_2", "Epsilon (2)", "Axis 2 configuration", "Accuracy window applied to measurement positions", 1, -1000.00, 1000.00, IsVisible = false)]
        public double Epsilon2 { get; set; }

        [Property("epsilon_3", "Epsilon (3)", "Axis 3 configuration", "Accuracy window applied to measurement positions", 1, -1000.00, 1000.00, IsVisible = false)]
        public double Epsilon3 { get; set; }

        /// <summary>
        /// The Home* settings for each axis are copied into the device's initializer in
        /// InitControllers.
        /// </summary>
        [Property("HomeMethod_1", "Home Method (1)", "Axis 1 configuration", "Homing method", 0x11, IsVisible = false)]
        public int HomeMethod1 { get; set; }

        [Property("HomeMethod_2", "Home Method (2)", "Axis 2 configuration", "Homing method", 0x11, IsVisible = false)]
        public int HomeMethod2 { get; set; }

        [Property("HomeMethod_3", "Home Method (3)", "Axis 3 configuration", "Homing method", 0x11, IsVisible = false)]
        public int HomeMethod3 { get; set; }

        [Property("HomeAcceleration_1", "Homing Acceleration (1)", "Axis 1 configuration", "Homing acceleration", 1000, IsVisible = false)]
        public int HomeAcceleration1 { get; set; }

        [Property("HomeAcceleration_2", "Homing Acceleration (2)", "Axis 2 configuration", "Homing acceleration", 1000, IsVisible = false)]
        public int HomeAcceleration2 { get; set; }

        [Property("HomeAcceleration_3", "Homing Acceleration (3)", "Axis 3 configuration", "Homing acceleration", 1000, IsVisible = false)]
        public int HomeAcceleration3 { get; set; }

        [Property("HomeOffset_1", "Homing Offset (1)", "Axis 1 configuration", "Homing Offset", 0, IsVisible = false)]
        public int HomeOffset1 { get; set; }

        [Property("HomeOffset_2", "Homing Offset (2)", "Axis 2 configuration", "Homing Offset", 0, IsVisible = false)]
        public int HomeOffset2 { get; set; }

        [Property("HomeOffset_3", "Homing Offset (3)", "Axis 3 configuration", "Homing Offset", 0, IsVisible = false)]
        public int HomeOffset3 { get; set; }

        /// <summary>
        /// Seconds passed to Home once the controllers have been created.
        /// </summary>
        [Property("HomingTimeout", "Homing Timeout [s]", "General", "Defines the timeout in seconds for the traverse to finish homing", 30, IsVisible = true, MinValue = 10, MaxValue = 120)]
        public int HomingTimeout { get; set; }

        [Property("HomeSpeed_1", "Homing Speed [mm/s]", "Axis 1 configuration", "Homing Speed", 100, IsVisible = true, MinValue = 50, MaxValue = 500)]
        public int HomeSpeed1 { get; set; }

        [Property("HomeSpeed_2", "Homing Speed [mm/s]", "Axis 2 configuration", "Homing Speed", 100, IsVisible = true, MinValue = 50, MaxValue = 500)]
        public int HomeSpeed2 { get; set; }

        [Property("HomeSpeed_3", "Homing Speed [mm/s]", "Axis 3 configuration", "Homing Speed", 100, IsVisible = true, MinValue = 50, MaxValue = 500)]
        public int HomeSpeed3 { get; set; }

        [Property("HomeCrawlSpeed_1", "Homing Crawl Speed (1)", "Axis 1 configuration", "Homing Crawl Speed", 10, IsVisible = false)]
        public int HomeCrawlSpeed1 { get; set; }

        [Property("HomeCrawlSpeed_2", "Homing Crawl Speed (2)", "Axis 2 configuration", "Homing Crawl Speed", 10, IsVisible = false)]
        public int HomeCrawlSpeed2 { get; set; }

        [Property("HomeCrawlSpeed_3", "Homing Crawl Speed (3)", "Axis 3 configuration", "Homing Crawl Speed", 10, IsVisible = false)]
        public int HomeCrawlSpeed3 { get; set; }

        [Property("slaveid_1", "Bus Slave ID (1)", "Axis 1 configuration", "PROFIBUS Slave ID", 2, -1, 127, IsVisible = false)]
        public int SlaveId1 { get; set; }

        [Property("slaveid_2", "Bus Slave ID (2)", "Axis 2 configuration", "PROFIBUS Slave ID", 2, -1, 127, IsVisible = false)]
        public int SlaveId2 { get; set; }

        [Property("slaveid_3", "Bus Slave ID (3)", "Axis 3 configuration", "PROFIBUS Slave ID", 2, -1, 127, IsVisible = false)]
        public int SlaveId3 { get; set; }

        /// <summary>
        /// First linked bus device; First throws InvalidOperationException when the collection is
        /// empty.
        /// </summary>
        private IProfibusDevice ProfibusDevice
        {
            get
            {
                return ProfibusDevices.First();
            }
        }

        public Dictionary<int, SECACDevice> Devices
        {
            get
            {
                return _controllers;
            }
        }

        /// <summary>
        /// Returns one entry per non-disabled axis in enumeration order: the controller's position
        /// for SECAC and 0 for Passive. Disabled axes add nothing, so list indices shift; for
        /// example SECAC, Disabled, Passive gives [position of axis 0, 0].
        /// </summary>
        public List<int> CurrentPositions
        {
            get
            {
                Logger.Information("CalraLin.Positioning.SECAC.Trace", "Getting current positions from controllers...");
                Logger.Information("CalraLin.Positioning.SECAC.Trace", Devices.ToString());

                List<int> currentPositions = new List<int>();
                // i counts the entries alongside the enumeration, so Devices[i] is read for the
                // axis being visited.
                int i = 0;
                foreach (KeyValuePair<int, SECACAxisType> axisTypeEntry in _axisTypes)
                {
                    if (axisTypeEntry.Value == SECACAxisType.SECAC)
                    {
                        currentPositions.Add(Devices[i].CurrentPositionValue);
                    }
                    if (axisTypeEntry.Value == SECACAxisType.Passive)
                    {
                        currentPositions.Add(0);
                    }
                    i++;
                }
                Logger.Information("CalraLin.Positioning.SECAC.Trace", "GetCurrentPositions: " + currentPositions);
                return currentPositions;
            }
        }

        #endregion

        #region [Private Methods]

        /// <summary>
        /// Maps a string property value, ignoring case: containing "sec" gives SECAC, otherwise
        /// containing "passive" gives Passive, otherwise Disabled; "SECAC" gives SECAC and "Passive
        /// Axis" gives Passive. A non-string value throws InvalidCastException at the cast.
        /// </summary>
        static SECACAxisType TranslateAxisTypeProperty(IProperty ep)
        {
            string sValue = ((string)ep.Value).ToLower();

            if (sValue.Contains("sec"))
            {
                return SECACAxisType.SECAC;
            }
            else
            {
                if (sValue.Contains("passive"))
                {
                    return SECACAxisType.Passive;
                }
                else
                {
                    return SECACAxisType.Disabled;
                }
            }
        }

        /// <summary>
        /// Counts the entries that are not Disabled and caches the count in _noOfAxes; the defaults
        /// (SECAC, Passive, Disabled) give 2, and an empty dictionary before init gives 0.
        /// </summary>
        int DetermineNumberOfAxes()
        {
            int counter = 0;
            foreach (KeyValuePair<int, SECACAxisType> axisTypeEntry in _axisTypes)
            {
                if (axisTypeEntry.Value != SECACAxisType.Disabled)
                {
                    counter++;
                }
            }
            _noOfAxes = counter;

            return counter;
        }

        /// <summary>
        /// Disables each existing controller and detaches the motion handler. The catch logs the
        /// first failure and ends the loop. finally still clears Devices, so the next
        /// InitControllers recreates all three entries.
        /// </summary>
        void DeInitControllers()
        {
            try
            {
                foreach (KeyValuePair<int, SECACDevice> deviceEntry in Devices)
                {
                    if (deviceEntry.Value != null)
                    {
                        deviceEntry.Value.Disable();
                        deviceEntry.Value.MotionComplete -= OnMotionComplete;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CalraLin.Positioning.SECAC.Trace", "Error while deinitializing controller(s): " + ex.Message);
            }
            finally
            {
                Devices.Clear();
            }
        }

        /// <summary>
        /// Creates a worker only when there is none or the previous one has ended; both init and
        /// Run call it, so a worker removed by AbortRunProc is rebuilt on the next Run.
        /// </summary>
        void StartRunProc()
        {
            if (_runPathWorkerThread == null || !_runPathWorkerThread.IsAlive)
            {
                _runPathWorkerThread = new Thread(RunProc) { IsBackground = true };
                _runPathWorkerThread.Start();
            }
        }

        /// <summary>
        /// Worker loop: it blocks on _runPath, resets the event, runs the whole path and waits
        /// again. It runs until the thread is aborted.
        /// </summary>
        private void RunProc()
        {
            try
            {
                while (true)
                {
                    _runPath.WaitOne();
                    // The event is reset as soon as the run starts, so a Run that comes while this
                    // run is still finishing (after an Abort, or from a finish or abort handler)
                    // starts a fresh run.
                    _runPath.Reset();
                    _currentMoveIdx = 0;
                    _serviceStatus = ServiceStatus.Running;
                    _abort = false;

                    Logger.Information("CalraLin.Positioning.SECAC.Trace", "Starting positioning run...");

                    if (RunStarted != null)
                    {
                        RunStarted(this, new PositioningRunStartedEventArguments(DateTime.Now, UniqueID));
                    }

                    // The path cannot be replaced in the middle of this loop by a SetPath made
                    // while the status is Running.
                    foreach (Move move in _currentPath.PositioningTargets)
                    {
                        DoMove(move);

                        if (_abort)
                        {
                            break;
                        }
                    }
                    // The status goes back to Stopped before the finish or abort events, so a
                    // handler can call Run again; that Set is consumed on the next pass of the
                    // loop.
                    _serviceStatus = ServiceStatus.Stopped;

                    Logger.Information("CalraLin.Positioning.SECAC.Trace", ((_abort) ? "Aborted" : "Finished") + " positioning run...");

                    // Positioning run is finished, remove action position containers/stopwatches
                    _actionPosContainer.Clear();
                    _actionPosReached.Clear();

                    // Exactly one of RunFinished or RunAborted is raised per run, chosen by
                    // _abort.
                    if (!_abort && RunFinished != null)
                    {
                        RunFinished(this, new PositioningRunFinishedEventArguments(DateTime.Now, UniqueID));
                    }

                    if (_abort)
                    {
                        if (RunAborted != null)
                        {
                            RunAborted(this, new PositioningRunAbortedEventArguments(DateTime.Now, UniqueID));
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Raised by Thread.Abort in AbortRunProc. The runtime rethrows it after this
                // catch, and finally clears the reference so StartRunProc builds a new worker.
                Logger.Information("CalraLin.Positioning.SECAC.Trace", "RunProc aborted...");
            }
            finally
            {
                _serviceStatus = ServiceStatus.Stopped;
                _runPathWorkerThread = null;
            }
        }

        /// <summary>
        /// Raises the abort flag and then gives the worker one second to end. An idle worker is
        /// blocked in WaitOne and nothing sets the event, so in that case Join times out and
        /// Thread.Abort ends it.
        /// </summary>
        void AbortRunProc()
        {
            _abort = true;

            if (_runPathWorkerThread != null && _runPathWorkerThread.IsAlive)
            {
                if (!_runPathWorkerThread.Join(1000))
                {
                    _runPathWorkerThread.Abort();
                }
                _runPathWorkerThread = null;
            }
        }

        /// <summary>
        /// True when every non-null controller reports Homed, and also when there are none.
        /// </summary>
        bool AllHomed()
        {
            bool allhomed = true;
            foreach (KeyValuePair<int, SECACDevice> deviceEntry in Devices)
            {
                if (deviceEntry.Value != null && !deviceEntry.Value.Homed)
                {
                    allhomed = false;
                }
            }

            return allhomed;
        }

        /// <summary>
        /// Starts homing on all controllers at once and polls every 100 ms. Integer division means
        /// it throws only once elapsed/1000 exceeds the timeout; with 30 s, 30999 ms gives 30 and
        /// goes on, while 31000 ms gives 31 and throws.
        /// </summary>
        void Home(int timeOutSec)
        {
            foreach (KeyValuePair<int, SECACDevice> deviceEntry in Devices)
            {
                if (deviceEntry.Value != null)
                {
                    deviceEntry.Value.Home();
                }
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();

            while (!AllHomed())
            {
                if (sw.ElapsedMilliseconds / 1000 > timeOutSec)
                {
                    throw new PositioningException("Unable to complete homing for all devices.".Localize());
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Tears down first when already initialized. The order is: copy configuration, initialize
        /// the bus, create and home controllers, start the worker. IsInitialized is set only after
        /// all of them succeed; any exception is wrapped in a PositioningException that keeps the
        /// original as inner exception.
        /// </summary>
        bool InitializeService()
        {
            try
            {
                Logger.Information("CalraLin.Positioning.SECAC.Trace", "Init()");

                if (IsInitialized)
                {
                    DeInitializeService();
                }

                Logger.Information("CalraLin.Positioning.SECAC.Trace", "Initializing SECAC Positioning service");

                _axisTypes[0] = AxisType1;
                _axisTypes[1] = AxisType2;
                _axisTypes[2] = AxisType3;
                _pbOffsets[0] = PBOffset1;
                _pbOffsets[1] = PBOffset2;
                _pbOffsets[2] = PBOffset3;
                _epsilon[0] = Epsilon1;
                _epsilon[1] = Epsilon2;
                _epsilon[2] = Epsilon3;

                // The bus is initialized only when it is not already, so a re-init reuses the
                // existing bus state.
                if (!ProfibusDevice.IsInitialized)
                {
                    ProfibusDevice.Init();
                }

                Logger.Information("CalraLin.Positioning.SECAC.Trace", "Initializing Controllers");
                InitControllers();

                StartRunProc();

                IsInitialized = true;
                return true;
            }
            catch (Exception ex)
            {
                throw new PositioningException("Unable to initialize SECACPositioningService. Error: ".Localize() + ex.Message, ex);
            }
        }

        /// <summary>
        /// Clears the configuration, stops the worker, then disables and removes the controllers;
        /// it does not change IsInitialized itself.
        /// </summary>
        void DeInitializeService()
        {
            // Clear the dictionaries for next init call
            _axisTypes.Clear();
            _pbOffsets.Clear();
            _epsilon.Clear();

            // Kill threads
            AbortRunProc();

            // Clear our local objects
            DeInitControllers();
        }

        /// <summary>
        /// Creates one null slot for each axis index below _noOfAxes; IsMotionComplete waits only
        /// on the keys present here.
        /// </summary>
        void ResetMotionCompleteBucket()
        {
            _motionComplete = new Dictionary<int, AxisPositionReachedEventArguments>(_noOfAxes);
            for (int i = 0; i < _noOfAxes; i++)
            {
                _motionComplete.Add(i, null);
            }
        }

        /// <summary>
        /// Must be replaced before each move because StartMotionTask uses Add, which would throw on
        /// a key left over from the previous move.
        /// </summary>
        void ResetMoveDirectionBucket()
        {
            _moveDiretion = new Dictionary<int, int>(_noOfAxes);
        }

        /// <summary>
        /// One inner dictionary per axis, so CheckForActionPositionReached can index
        /// _actionPosReached[i] without a missing-key error; the capacities are only sizing hints.
        /// </summary>
        void ResetActionPosBuckets()
        {
            _actionPosReached = new Dictionary<int, Dictionary<int, Data.Positioning.ActionPosition>>(_noOfAxes);
            _actionPosState = new Dictionary<int, int>(_currentMove.ActionPositions.Length);

            for (int i = 0; i < _noOfAxes; i++)
            {
                _actionPosReached.Add(i, new Dictionary<int, Data.Positioning.ActionPosition>(_currentMove.ActionPositions.Length));
            }
        }

        /// <summary>
        /// Returns false while any slot whose controller is non-null is still null; Passive axes
        /// have null controllers and therefore count as complete at once.
        /// </summary>
        bool IsMotionComplete()
        {
            lock (_mcSyncObject)
            {
                foreach (KeyValuePair<int, Data.Positioning.AxisPositionReachedEventArguments> axisMotionCompleteEntry in _motionComplete)
                {
                    if (_controllers[axisMotionCompleteEntry.Key] != null && axisMotionCompleteEntry.Value == null)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Stores the args under the sender's AxisIndex through the indexer, so a repeated event
        /// overwrites the slot and an unknown index adds a new key.
        /// </summary>
        void OnMotionComplete(object sender, Data.Positioning.AxisPositionReachedEventArguments e)
        {
            lock (_mcSyncObject)
            {
                _motionComplete[(sender as SECACDevice).AxisIndex] = e;
            }
        }

        /// <summary>
        /// The buckets are reset before StartMotionTask because it fills _moveDiretion and starts
        /// motion. An abort returns without updating _lastMove or raising AxisPositionReached. An
        /// exception is turned into an Error event and not rethrown, so RunProc goes on to the next
        /// move.
        /// </summary>
        void DoMove(Move move)
        {
            try
            {
                Logger.Information("CalraLin.Positioning.SECAC.Trace", "Starting move..." + move);

                _currentMove = move;
                _currentActionPosIdx = 0;

                ResetMotionCompleteBucket();
                ResetActionPosBuckets();
                ResetMoveDirectionBucket();

                StartMotionTask(move);

                // CheckActionPositions also drives the action state machine, so pulses and input
                // waits only advance while this loop is polling.
                while (!IsMotionComplete() || !ActionPosComplete())
                {
                    CheckActionPositions();

                    if (_abort)
                    {
                        return;
                    }
                    Thread.Sleep(1);
                }

                // _lastMove is updated only when the move completes, so the next move's direction
                // is measured from this move's target.
                _lastMove = _currentMove;
                _currentMoveIdx++;

                // Move finished
                FireAxisPositionReached();

                Logger.Information("CalraLin.Positioning.SECAC.Trace", "Move finished.");

            }
            catch (Exception ex)
            {
                if (Error != null)
                {
                    Error(this, new ErrorEventArgs(-1, $"Exception while executing move #{_currentMoveIdx + 1}. Check path for correctness. Message was: {ex.Message}", _currentMove.AxisPositions[0]));
                }
                return;
            }
        }

        /// <summary>
        /// Requires a state entry for every action position, each at 1000 or above. A move with no
        /// action positions passes at once because 0 equals 0.
        /// </summary>
        bool ActionPosComplete()
        {
            if (_actionPosState.Count != _currentMove.ActionPositions.Length)
            {
                return false;
            }

            foreach (KeyValuePair<int, int> state in _actionPosState)
            {
                if (state.Value < 1000)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tests reach only for the position at _currentActionPosIdx. Once every axis has recorded
        /// it, the position gets state 0 and the index moves on. Then every position that has a
        /// state is stepped through HandleActionPosition.
        /// </summary>
        void CheckActionPositions()
        {
            if (_currentMove.ActionPositions.Length == 0)
                return;

            // The clamp holds the index on the last position after all of them have been detected;
            // for 3 positions an index of 3 becomes 2, and the ContainsKey test below stops it
            // being added again.
            _currentActionPosIdx = Math.Min(_currentActionPosIdx, _currentMove.ActionPositions.Length - 1);
            ActionPosition nextPosition = _currentMove.ActionPositions[_currentActionPosIdx];

            CheckForActionPositionReached(nextPosition);

            bool haveToCheckNextpos = true;
            // Every axis, Passive ones included, must have recorded the position before its
            // actions may start.
            for (int i = 0; i < _noOfAxes; i++)
            {
                if (!_actionPosReached[i].ContainsKey(nextPosition.GetHashCode()))
                {
                    haveToCheckNextpos = false;
                }
            }

            if (haveToCheckNextpos && !_actionPosState.ContainsKey(nextPosition.GetHashCode()))
            {
                _currentActionPosIdx++;
                _actionPosState.Add(nextPosition.GetHashCode(), 0);
            }

            foreach (var actPosition in _currentMove.ActionPositions)
            {
                HandleActionPosition(actPosition);
            }
        }

        /// <summary>
        /// A SECAC axis counts as reached when moving up (direction 0 or above) and position +
        /// epsilon &gt;= target, or when moving down and position - epsilon &lt;= target. With
        /// target 500, epsilon 1 and direction +1, position 499 gives 500 &gt;= 500 and counts as
        /// reached, while 498 does not. Only the first reach per axis is recorded.
        /// </summary>
        void CheckForActionPositionReached(ActionPosition ap)
        {
            for (int i = 0; i < _noOfAxes; i++)
            {
                if (_axisTypes[i] == SECACAxisType.SECAC)
                {
                    if (!_actionPosReached[i].ContainsKey(ap.GetHashCode()))
                    {
                        if ((_controllers[i].CurrentPositionValue + _epsilon[i] >= ap.PositionValues[i] && _moveDiretion[i] >= 0) ||
                            (_controllers[i].CurrentPositionValue - _epsilon[i] <= ap.PositionValues[i] && _moveDiretion[i] < 0))
                        {
                            // Postition reached! Store this position (without timing), mark axis complete!
                            // We have to clone the position first, because it is a static object and could be modified by the presenter
                            // And we have to do this only once here, because it is possible that a single ap is reached two times consecutivly
                            Data.Positioning.ActionPosition tmpap = (Data.Positioning.ActionPosition)ap.Clone();
                            tmpap.PositionValues[i] = _controllers[i].CurrentPositionValue;
                            tmpap.TimeStamp = DateTime.Now;
                            _actionPosReached[i][ap.GetHashCode()] = tmpap;
                        }
                    }
                }
                if (_axisTypes[i] == SECACAxisType.Passive)
                {
                    // Passive axis: mark the position as reached right away
                    if (!_actionPosReached[i].ContainsKey(ap.GetHashCode()))
                    {
                        // Passive axes keep the nominal position value in the clone; only the time
                        // stamp is set.
                        Data.Positioning.ActionPosition tmpap = (Data.Positioning.ActionPosition)ap.Clone();

                        tmpap.TimeStamp = DateTime.Now;
                        _actionPosReached[i][ap.GetHashCode()] = tmpap;
                    }
                }
            }
        }

        void HandleActionPosition(ActionPosition position)
        {
            int id = position.GetHashCode();

            // Return immediatly, if the position was not reached yet
            if (!_actionPosState.ContainsKey(id))
            {
                return;
            }

            // States below 1000 are handled by doAction, 100 and 101 are complete
            if (_actionPosState[id] >= 0 && _actionPosState[id] < 1000)
            {
                _actionPosState[id] = DoAction(position, _actionPosState[id]);
            }

            // States 100 and 101 fire in the same poll that produced them, and
            // FireActionPositionReached then sets 1000, so each position fires once per run.
            if (_actionPosState[id] == 100 || _actionPosState[id] == 101)
            {
                FireActionPositionReached(position, id);
            }
        }

        /// <summary>
        /// IsHandled is true for 100, where an action ran, and false for 101, where no known action
        /// flag was set, the stopwatch was missing, or the state was unexpected.
        /// </summary>
        void FireActionPositionReached(Data.Positioning.ActionPosition position, int id)
        {
            // Check for instances with 100 (Handled) and mark it.
            var eArgs = new Data.Positioning.ActionPositionReachedEventArguments((Data.Positioning.ActionPosition)position.Clone(), DateTime.Now)
            {
                IsHandled = (_actionPosState[id] == 100)
            };

            // For each axis the actual reached value may replace the nominal one, and axis index 1
            // is shifted by ConveyorOffsetMm; an actual 200 with an offset of 1500 gives 1700. The
            // time stamp is overwritten on each pass, so the highest axis index's reach time is
            // the one kept.
            for (int i = 0; i < _noOfAxes; i++)
            {
                if (!UseNomimalPositions)
                {
                    // overwrite position value by real controller position value
                    eArgs.ActionPosition.PositionValues[i] = _actionPosReached[i][id].PositionValues[i];
                }

                if (i == 1)
                {
                    //  move conveyor position offset to reference position, e.g. axis2 position = axis2 offset + axis3 position
                    eArgs.ActionPosition.PositionValues[i] += LegacyPath.ConveyorOffsetMm;
                }


                eArgs.ActionPosition.TimeStamp = _actionPosReached[i][id].TimeStamp;
            }

            // The state is set to done before the handlers run, so a handler already sees the
            // position as finished.
            _actionPosState[id] = 1000; // set state done for this ap

            if (ActionPositionReached != null)
            {
                Logger.Information("CalraLin.Positioning.SECAC.Trace", string.Format("Firing action position with MP {0} {1}/{2} [{3}]",
                    eArgs.ActionPosition.MeasPointIndex,
                    eArgs.ActionPosition.PositionValues[0],
                    eArgs.ActionPosition.PositionValues[1],
                    eArgs.ActionPosition.MeasurementUnitMask));

                ActionPositionReached?.Invoke(this, eArgs);
            }
        }

        /// <summary>
        /// State 0 checks the flags in this order: SetDigitalOut, then WaitForDigitalIn, then Wait,
        /// and the first match decides the next state. State 10 continues a pulse, state 20
        /// continues an input wait, and any other state ends as 101.
        /// </summary>
        private int DoAction(ActionPosition position, int currentState)
        {
            int id = position.GetHashCode();

            switch (currentState)
            {
                case 0:
                    // HasFlag uses boxing/unboxing...
                    if ((position.ActionId & (int)Data.Positioning.ActionPosition.ActionIdentifier.SetDigitalOut) == (int)Data.Positioning.ActionPosition.ActionIdentifier.SetDigitalOut)
                    {
                        // Fill stopwatch object
                        ActionSetDigitalOut(position, false);

                        if (!_actionPosContainer.ContainsKey(id))
                        {
                            _actionPosContainer.Add(id, new Stopwatch());
                        }

                        (_actionPosContainer[id] as Stopwatch).Reset();
                        (_actionPosContainer[id] as Stopwatch).Start();

                        // Return peek on next state
                        return 10;
                    }
                    else if ((position.ActionId & (int)Data.Positioning.ActionPosition.ActionIdentifier.WaitForDigitalIn) == (int)Data.Positioning.ActionPosition.ActionIdentifier.WaitForDigitalIn)
                    {
                        // Wait for Digital In with expected value
                        // Goto state 100 or start wait for ms

                        // This step is async and will take some time

                        return WaitForDigitalInAsync(position);
                    }
                    else if ((position.ActionId & (int)Data.Positioning.ActionPosition.ActionIdentifier.Wait) == (int)Data.Positioning.ActionPosition.ActionIdentifier.Wait)
                    {
                        // This step BLOCKS the positioning run for a fixed time
                        int timems = 0;
                        // An int parameter is used as given and a string is parsed; any other type
                        // leaves 0 ms. A null parameter makes GetType throw, and DoMove reports
                        // that through Error.
                        if (position.ActionParameter.GetType() == typeof(int))
                        {
                            timems = (int)position.ActionParameter;
                        }
                        if (position.ActionParameter.GetType() == typeof(string) && !(int.TryParse((string)position.ActionParameter, out timems)))
                        {
                            throw new PositioningException("Unable to parse action paramter in move #".Localize() + (_currentMoveIdx + 1) + " action position #" + _currentActionPosIdx + ". Waiting was skipped.");
                        }
                        // Sleeping blocks the worker, so motion-complete checks, other action
                        // positions and the abort flag are not polled until it returns.
                        System.Threading.Thread.Sleep(timems);
                        return 100;
                    }
                    // No recognised action flag: the position is reported as unhandled.
                    return 101;

                case 10:
                    // Wait for delay and reset do
                    return WaitForMilisecondsAsync(position, currentState);

                case 20:
                    // Wait for Digital In with expected value
                    // Goto State 100 or start wait for ms

                    // This step is async and will take some time
                    return WaitForDigitalInAsync(position);

                default:
                    return 101;
            }
        }

        /// <summary>
        /// Polled on each cycle rather than awaited. Durations below 16 ms are raised to 16, so 5
        /// becomes 16 and 50 stays 50. When the time is up, the output is cleared only if
        /// ResetDigitalOut is flagged; either way the state becomes 100.
        /// </summary>
        int WaitForMilisecondsAsync(ActionPosition position, int currentState)
        {
            int id = position.GetHashCode();

            // Get stopwatch handle
            Stopwatch sw = _actionPosContainer[id] as Stopwatch;
            // The as-cast yields null when the stored object is not a Stopwatch, which leads to
            // the 101 path below.
            if (sw == null)
            {
                Logger.Error("CalraLin.Positioning.SECAC.Trace", "Failed to handle action position. No Stopwatch handle in current state " + currentState);
                if (Error != null)
                {
                    Error(this, new ErrorEventArgs(-1, "Failed to handle action position. No Stopwatch handle in current state " + currentState, _currentMove.AxisPositions[0]));
                }
                return 101;
            }

            // Set a timeout of 16ms, if no timeout is given
            int timems = position.DurationMs;
            if (timems < 16)
            {
                timems = 16;
            }
            if (sw.ElapsedMilliseconds >= timems)
            {
                // Wait is over, stop it and reset Digital Out
                if ((position.ActionId & (int)Data.Positioning.ActionPosition.ActionIdentifier.ResetDigitalOut) ==
                    (int)Data.Positioning.ActionPosition.ActionIdentifier.ResetDigitalOut)
                {
                    ActionSetDigitalOut(position, true);
                }
                // Stop and reset stopwatch
                sw.Stop();
                sw.Reset();

                // Do not wait for digital in state
                return 100;
            }
            else
            {
                // Keep current state and run method again, until timeout was reached
                return 10;
            }
        }

        /// <summary>
        /// Not awaited; each call reads the inputs once. The parameter may be a uint or a numeric
        /// string, and any other type leaves 0. The unpacked axis index picks the controller whose
        /// inputs are read.
        /// </summary>
        int WaitForDigitalInAsync(ActionPosition position)
        {
            uint waitvalue = 0;
            if (position.ActionParameter.GetType() == typeof(uint))
            {
                waitvalue = (uint)position.ActionParameter;
            }
            if (position.ActionParameter.GetType() == typeof(string) && !(uint.TryParse((string)position.ActionParameter, out waitvalue)))
            {
                throw new PositioningException("Unable to parse action paramter in move #".Localize() + (_currentMoveIdx + 1) + " action position #" + _currentActionPosIdx + ". Waiting was skipped.");
            }

            byte setmask = 0;
            byte setvalue = 0;
            byte digitalOutAxis = 0;
            byte pbMask = 0;

            // Unpack, discard setmask
            Path.UnpackActionParameter(waitvalue, ref setmask, ref setvalue, ref digitalOutAxis, ref pbMask);

            // A Passive or Disabled axis has a null controller here, and an index above 2 is a
            // missing key; both throw and end up in DoMove's catch.
            int result = (int)_controllers[digitalOutAxis].ReadDigitalIn();

            result = result & pbMask;

            // Only the masked bits are compared. With mask 0b0101 and set value 0b0001, input
            // 0b0111 gives 0b0101, which does not match, so the state stays 20; input 0b0011 gives
            // 0b0001, which matches, so the state becomes 100.
            return ((setvalue & pbMask) == result) ? 100 : 20;
        }

        /// <summary>
        /// Reads the inputs of the controller at index 0, whatever the position argument is; a
        /// missing key 0 becomes a PositioningException.
        /// </summary>
        uint ActionReadDigitalIn(ActionPosition position)
        {
            try
            {
                return _controllers[0].ReadDigitalIn();
            }
            catch (KeyNotFoundException)
            {
                throw new PositioningException("Unable to set digital out on desired axis 0. Check your path's action parameter for correctness.".Localize());
            }
        }

        /// <summary>
        /// A numeric string or a uint parameter is accepted, and any other type leaves 0. The
        /// unpacked axis index picks the controller, which gets pbMask together with either
        /// setvalue or, when reset, 0.
        /// </summary>
        void ActionSetDigitalOut(ActionPosition position, bool reset)
        {

            uint actionParameter = 0;

            if (position.ActionParameter.GetType() == typeof(string) && !(uint.TryParse((string)position.ActionParameter, out actionParameter)))
            {
                throw new PositioningException("Unable to parse action paramter in move #".Localize() + (_currentMoveIdx + 1) + " action position #" + _currentActionPosIdx + ". Set Digital Out was skipped.");
            }

            if (position.ActionParameter.GetType() == typeof(uint))
            {
                actionParameter = (uint)position.ActionParameter;
            }

            byte setmask = 0;
            byte setvalue = 0;
            byte digitalOutAxis = 0;
            byte pbMask = 0;

            // Unpack, discard setmask
            Path.UnpackActionParameter(actionParameter, ref setmask, ref setvalue, ref digitalOutAxis, ref pbMask);

            try
            {
                _controllers[digitalOutAxis].SetDigitalOut(pbMask, (reset) ? (byte)0 : setvalue);

            }
            catch (KeyNotFoundException)
            {
                // An axis index outside the keys 0 to 2 is reported as a PositioningException that
                // names the index.
                throw new PositioningException("Unable to set digital out on desired axis ".Localize() + digitalOutAxis + ". Check your path's action parameter for correctness.");
            }
        }

        /// <summary>
        /// For each non-disabled axis, raises the controller's own args if they arrived, or
        /// otherwise args built from the move's nominal target for that axis, which covers Passive
        /// axes.
        /// </summary>
        void FireAxisPositionReached()
        {
            foreach (KeyValuePair<int, SECACAxisType> axisTypeEntry in _axisTypes)
            {
                if (axisTypeEntry.Value != SECACAxisType.Disabled)
                {
                    if (_motionComplete[axisTypeEntry.Key] != null && AxisPositionReached != null)
                    {
                        // Fire position reached event
                        AxisPositionReached(this, _motionComplete[axisTypeEntry.Key]);
                    }

                    if (_motionComplete[axisTypeEntry.Key] == null && AxisPositionReached != null)
                    {
                        // Fire simulated position reached event for passive axis
                        AxisPositionReached(this, new AxisPositionReachedEventArguments(_currentMove.AxisPositions[axisTypeEntry.Key]));
                    }
                }
            }
        }

        /// <summary>
        /// Direction is the sign of target minus the previous position, using the live controller
        /// position before any move has completed and the last target after that. With a last
        /// target of 100 and a new target of 40 the difference is -60, giving -1. Positions are
        /// cast to int before the subtraction. Each SECAC controller is started right after its
        /// direction is stored.
        /// </summary>
        void StartMotionTask(Data.Positioning.Move move)
        {
            // Get moving direction for each axis
            foreach (KeyValuePair<int, SECACAxisType> axisTypeEntry in _axisTypes)
            {
                if (axisTypeEntry.Value == SECACAxisType.SECAC)
                {
                    int lastPos = 0;

                    if (_lastMove == null)
                    {
                        lastPos = _controllers[axisTypeEntry.Key].CurrentPositionValue;
                    }
                    else
                    {
                        lastPos = (int)_lastMove.AxisPositions[axisTypeEntry.Key].PositionValue;
                    }

                    int sum = (int)_currentMove.AxisPositions[axisTypeEntry.Key].PositionValue - lastPos;

                    if (sum != 0)
                    {
                        sum = sum / (Math.Abs(sum));
                    }
                    // Add is used, so the bucket must have been emptied by
                    // ResetMoveDirectionBucket first.
                    _moveDiretion.Add(axisTypeEntry.Key, sum);
                    _controllers[axisTypeEntry.Key].MoveToPosition(move.AxisPositions[axisTypeEntry.Key]);
                }
                else
                {
                    _moveDiretion.Add(axisTypeEntry.Key, 0);
                }
            }
        }

        #endregion

        #region [IPositioningService]

        /// <summary>
        /// ActionPositionReached, AxisPositionReached and the Run events are raised on the worker
        /// thread; Error can also come from the caller's thread in Run and Abort.
        /// </summary>
        public event EventHandler<ActionPositionReachedEventArguments> ActionPositionReached;

        public event EventHandler<Data.Positioning.AxisPositionReachedEventArguments> AxisPositionReached;

        public event EventHandler<PositioningRunAbortedEventArguments> RunAborted;

        public event EventHandler<PositioningRunFinishedEventArguments> RunFinished;

        public event EventHandler<PositioningRunStartedEventArguments> RunStarted;

        public event EventHandler<Data.Positioning.ErrorEventArgs> Error;

        /// <summary>
        /// read the digital in of one SEC-AC controller
        /// </summary>
        /// <param name="deviceIndex"></param>
        /// <returns></returns>
        public DigitalChannelData ReadDigitalIns(int deviceIndex)
        {
            lock (_readDignInLock)
            {
                Logger.Information("CalraLin.Positioning.SECAC.Trace", "ReadDigitalIns()");

                // The Devices indexer throws KeyNotFoundException for an index outside 0 to 2
                // before this null check is reached.
                if (Devices[deviceIndex] == null)
                    throw new NullReferenceException("No SEC-AC device defined or not yet initialized for index: ".Localize() + deviceIndex);

                uint digitalin = Devices[deviceIndex].ReadDigitalIn();
                // The cast keeps the low 8 bits and only bits 0 to 2 are reported; input 0x0D
                // gives [true, false, true].
                BitArray ba = new BitArray(new byte[] { (byte)digitalin });
                return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, new DigitalArgument(new[] { ba[0], ba[1], ba[2] }));
            }
        }

        /// <summary>
        /// read the digital out of one SEC-AC controller
        /// </summary>
        /// <param name="deviceIndex"></param>
        /// <returns></returns>
        public DigitalChannelData ReadDigitalOuts(int deviceIndex)
        {
            lock (_readDignInLock)
            {
                Logger.Information("CalraLin.Positioning.SECAC.Trace", "ReadDigitalOuts()");

                if (Devices[deviceIndex] == null)
                    throw new NullReferenceException("No SEC-AC device defined or not yet initialized for index: ".Localize() + deviceIndex);

                // Uses the same input read, byte cast and three-bit conversion as ReadDigitalIns.
                uint digitalin = Devices[deviceIndex].ReadDigitalIn();
                BitArray ba = new BitArray(new byte[] { (byte)digitalin });
                return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, new DigitalArgument(new[] { ba[0], ba[1], ba[2] }));
            }
        }

        /// <summary>
        /// Sets the abort flag first so the worker's poll loop exits even if a stopped controller
        /// never reports motion complete. A failure while stopping is reported through Error, and
        /// the status is forced to Stopped in finally in every case.
        /// </summary>
        public void Abort()
        {
            try
            {
                Logger.Information("CalraLin.Positioning.SECAC.Trace", "Aborting positioning run...");

                _abort = true;

                foreach (KeyValuePair<int, SECACDevice> deviceEntry in Devices)
                {
                    if (deviceEntry.Value != null)
                    {
                        deviceEntry.Value.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                if (Error != null)
                {
                    Error(this, new Data.Positioning.ErrorEventArgs(-1, string.Format("Error while stopping controller: {0}", ex.Message), new AxisPosition()));
                }
            }
            finally
            {
                _serviceStatus = ServiceStatus.Stopped;
            }
        }

        public CALREFEN.Driver.Data.PositioningSystem.Pattern CurrentPattern { get; private set; }

        /// <summary>
        /// Reflects initialization only; it does not look at the run status or the homing state.
        /// </summary>
        public bool IsReadyToMove
        {
            get
            {
                return IsInitialized;
            }
        }

        /// <summary>
        /// Ignored while Running, and requires a path with at least one target. StartRunProc
        /// rebuilds the worker if it has ended before the event wakes it. Only a
        /// PositioningException is turned into an Error event; other exceptions propagate to the
        /// caller.
        /// </summary>
        public void Run()
        {
            try
            {
                Logger.Information("CalraLin.Positioning.SECAC.Trace", "Run()");

                if (_serviceStatus == ServiceStatus.Running)
                {
                    Logger.Warning("CalraLin.Positioning.SECAC.Trace", "SECACPositioningService already running path. Call ignored! ");
                    return;
                }
                if (LegacyPath == null)
                {
                    throw new PositioningException("Unable to start run. No Path set.".Localize());
                }
                if (LegacyPath.PositioningTargets.Length == 0)
                {
                    throw new PositioningException("Unable to start run. No Path set.".Localize());
                }

                StartRunProc();
                _runPath.Set();
            }
            catch (PositioningException ex)
            {
                if (Error != null)
                {
                    Error(this, new Data.Positioning.ErrorEventArgs(-1, string.Format("Error while running path: {0}".Localize(), ex.Message), new AxisPosition()));
                }
                _serviceStatus = ServiceStatus.Stopped;
            }
        }

        public override void PreSubcomponentsInit()
        {
        }

        /// <summary>
        /// Returns the result of InitializeService, which throws a PositioningException on failure
        /// rather than returning false.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {

            Logger.Information("CalraLin.Positioning.SECAC.Trace", "Initializing " + Name);

            return InitializeService();
        }

        public override void PreSubcomponentsDeInit()
        {
            // Stops the worker and disables the controllers during the pre-de-init phase.
            DeInitializeService();
        }

        /// <summary>
        /// The setter goes through SetPath, so validation, the axis-count check and the running
        /// check all apply.
        /// </summary>
        public Path LegacyPath
        {
            get
            {
                return _currentPath;
            }
            set
            {
                SetPath(value);
            }
        }

        /// <summary>
        /// Validates the path first, then requires its axis count to equal the number of
        /// non-disabled axes, which also refreshes _noOfAxes. With the defaults (SECAC, Passive,
        /// Disabled) a path must have 2 axes, and before init _axisTypes is empty, so the expected
        /// count is 0. A path is rejected while a run is in progress.
        /// </summary>
        void SetPath(Path value)
        {
            Logger.Information("CalraLin.Positioning.SECAC.Trace", "Setting path " + value);

            PathValidatorResult validationResult = PathValidator.ValidatePath(value);

            if (validationResult != null)
            {
                throw new PositioningException(validationResult.ErrorText);
            }

            if ((UInt32)value.GetAxisCount() != DetermineNumberOfAxes())
            {
                throw new PositioningException(String.Format("SECAC Positioning Service currently is set to control {0} dimension(s)  but the path contains {1} dimension(s). Change either path or BLC configuration!".Localize(), _noOfAxes, value.PositioningTargets[0].AxisPositions.Length));
            }

            if (_serviceStatus == ServiceStatus.Running)
            {
                throw new PositioningException("Cannot set path while moving.".Localize());
            }
            else
            {
                _currentPath = value;
            }
        }

        /// <summary>
        /// CurrentPattern is assigned before the conversion and validation in SetPath.
        /// </summary>
        public void SetPattern(Driver.Data.PositioningSystem.Pattern pattern)
        {
            CurrentPattern = pattern;
            SetPath(pattern.ConvertToLegacyPath());
        }

        /// <summary>
        /// Clears CurrentPattern so that it no longer describes the active path.
        /// </summary>
        public void SetLegacyPath(Path path)
        {
            CurrentPattern = null;
            SetPath(path);
        }

        /// <summary>
        /// Fills only the keys that are missing. A SECAC axis gets a device built with its bus
        /// offset and homing settings, which is then enabled, stored and subscribed to
        /// MotionComplete. Every other axis gets a null placeholder, so keys 0 to 2 always exist
        /// afterwards. Homing runs last with HomingTimeout.
        /// </summary>
        void InitControllers()
        {
            if (!Devices.ContainsKey(0))
            {
                if (AxisType1 == SECACAxisType.SECAC)
                {
                    SECACDevice _sec = new SECACDevice(ProfibusDevice, PBOffset1, 0) { HomeAcceleration = HomeAcceleration1, HomeCrawlSpeed = HomeCrawlSpeed1, HomeMethod = HomeMethod1, HomeOffset = HomeOffset1, HomeSpeed = HomeSpeed1 };

                    _sec.Enable();

                    Devices.Add(0, _sec);

                    _sec.MotionComplete += OnMotionComplete;
                }
                else
                {
                    Devices.Add(0, null);
                }
            }

            if (!Devices.ContainsKey(1))
            {
                if (AxisType2 == SECACAxisType.SECAC)
                {
                    SECACDevice _sec = new SECACDevice(ProfibusDevice, PBOffset2, 0) { HomeAcceleration = HomeAcceleration2, HomeCrawlSpeed = HomeCrawlSpeed2, HomeMethod = HomeMethod2, HomeOffset = HomeOffset2, HomeSpeed = HomeSpeed2 };

                    _sec.Enable();

                    Devices.Add(1, _sec);

                    _sec.MotionComplete += OnMotionComplete;
                }
                else
                {
                    Devices.Add(1, null);
                }
            }

            if (!Devices.ContainsKey(2))
            {
                if (AxisType3 == SECACAxisType.SECAC)
                {
                    SECACDevice _sec = new SECACDevice(ProfibusDevice, PBOffset3, 0) { HomeAcceleration = HomeAcceleration3, HomeCrawlSpeed = HomeCrawlSpeed3, HomeMethod = HomeMethod3, HomeOffset = HomeOffset3, HomeSpeed = HomeSpeed3 };

                    _sec.Enable();

                    Devices.Add(2, _sec);

                    _sec.MotionComplete += OnMotionComplete;
                }
                else
                {
                    Devices.Add(2, null);
                }
            }

            Home(HomingTimeout);
        }

        public void WriteDigitalOut(int deviceIndex, DigitalArgument data)
        {
            lock (_readDignInLock)
            {
                if (Devices[deviceIndex] == null)
                    throw new NullReferenceException("No SEC-AC device defined or not yet initialized for index: ".Localize() + deviceIndex);


                // The bool arrays are converted to integers and cast to byte, so only the low 8
                // bits of the mask and value reach the controller.
                byte mask = (byte)DigitalArgument.ConvertBoolArrayToUInt(data.Mask);
                byte value = (byte)DigitalArgument.ConvertBoolArrayToUInt(data.Value);
                Logger.Information("CalraLin.Positioning.SECAC.Trace", string.Format("WriteDigitalOut() Mask: {0} Value: {1}", mask, value));
                Devices[deviceIndex].SetDigitalOut(mask, value);
            }
        }

        public CALREFEN.Common.Data.NumericalChannelData ReadLinespeed()
        {
            // Reports a constant line speed of 0.0 with the current time stamp.
            return new NumericalChannelData(this.UniqueID, this.Name, CALREFEN.Driver.Constants.NumericalMeasurementType.Linespeed, CalrefenDateTime.Now, 0.0);
        }

        /// <summary>
        /// The value is accepted and ignored.
        /// </summary>
        public void WriteLineSpeed(double value)
        {
        }

        #endregion

        #region [ITimeStampSynchronize]

        /// <summary>
        /// Plain auto-property; nothing else in this class reads it.
        /// </summary>
        public bool UseLocalTime
        {
            get;
            set;
        }


        /// <summary>
        /// Returns true without synchronizing anything.
        /// </summary>
        public bool SynchronizeTime()
        {
            return true;
        }

        #endregion
    }
}
