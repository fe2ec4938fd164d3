namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using CALREFEN.Common;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Common.Logging;
    using CALREFEN.Common.Utility;
    using CALREFEN.Composables;
    using CALREFEN.Driver.Exceptions;

    [ComposableType(ComposableKind.SpectrometerMultiplexer, "Cen Revolver Multiplexer")]
    public class CenSpectrometerRevolverMultiplexer : CenSpectrometerMultiplexerBase
    {
        private readonly SolvoTia.Commands.RevolverMux.RevolverMuxInitCmd _initCmd = new SolvoTia.Commands.RevolverMux.RevolverMuxInitCmd();
        private readonly SolvoTia.Commands.RevolverMux.RevolverMuxPositionCmd _positionCmd = new SolvoTia.Commands.RevolverMux.RevolverMuxPositionCmd();
        private readonly SolvoTia.Commands.RevolverMux.RevolverMuxStatusCmd _statusCmd = new SolvoTia.Commands.RevolverMux.RevolverMuxStatusCmd();
        private readonly SolvoTia.Commands.DeviceManagement.ModuleResetCmd _resetCmd = new SolvoTia.Commands.DeviceManagement.ModuleResetCmd();

        #region Properties
        /// <summary>
        /// List of frames embedded in this <see cref="CenRevolverMultiplexerFrame"/>
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFrame, new string[] { "Cen Revolver Frame" }, 0, 1, 1)]
        public IComposableCollection<ICenFrame> Frames { get; set; }

        /// <summary>
        /// The frame that can be used to send data over CAN to different devices.
        /// </summary>
        public override ICenFrame Frame
        {
            get
            {
                return this.Frames.FirstOrDefault();
            }
        }

        /// <summary>
        /// Number of available channels
        /// </summary>
        [Property("channelcount", "Channel count", "Hardware Reference", "Number of channels", (uint)6, IsVisible = false)]
        public override uint MuxChannelCount { get; set; }

        /// <summary>
        /// Identify if the multiplexer is able to make a darkmeasurement with closed sub-channel
        /// </summary>
        [Property("candark", "Can dark", "Hardware Reference", "Can close a channel", false, IsVisible = true)]
        public override Boolean MuxCanDark { get; set; }

        /// <summary>
        /// Gets or sets the index of multiplexer.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        [Property("index", "Index", "Hardware Reference", "Index of multiplexer", 1u, 1u, 10u, IsVisible = false)]
        public override uint Index { get; set; }

        #endregion

        /// <summary>
        /// Initialize all sub-components that have this object as parent.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();

            // fixed dest addr for revolver mux
            _initCmd.DeviceId = 1;
            _positionCmd.DeviceId = 1;
            _statusCmd.DeviceId = 1;

        }

        /// <summary>
        /// Initialize this object after all sub-components have been initialized.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this object can be marked as fully initialized, <c>false</c> otherwise.
        /// </returns>
        public override bool PostSubcomponentsInit()
        {
            if (!base.PostSubcomponentsInit())
            {
                return false;
            }

            // A 1 s limit for the init command; a failure is only logged and the mux is still
            // marked initialised.
            _initCmd.TimeoutMs = 1000;
            if (!Frame.ExecuteCmd(_initCmd))
            {
                Logger.Information(Name, "CenRevolverMultiplexer returns false during init (search for null position too long?)", false);
            }

            IsInitialized = true;
            return true;
        }

        /// <summary>
        /// Switch the physical mux (when needed).
        /// </summary>
        /// <param name="channel">Target channel</param>
        protected override void Switch(uint channel)
        {
            int cnt = 0;

            // Up to three retries are allowed for each status query; a query that still fails
            // throws at once instead of waiting out the loop.
            _statusCmd.MaxRetryCount = 3;

            do
            {
                Int64 start = CalrefenDateTime.UtcNow.Ticks;

                // Wait until the multiplexer is switched to None position
                int statusCnt = 1;
                _statusCmd.TimeoutMs = 1000;
                do
                {
                    if (!Frame.ExecuteCmd(_statusCmd))
                    {
                        throw new DataServiceException(this.UniqueID, string.Format("Error getting status of revolver multiplexer ({0})", statusCnt), this.Name);
                    }
                    else if ((_statusCmd.MuxStatus & 0x0F00) == 0x0B00)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(50);
                    statusCnt++;
                } while ((CalrefenDateTime.UtcNow.Ticks - start) < 100000000);


                // Convert.ToUInt16 throws OverflowException for a channel above 65535.
                _positionCmd.Position = Convert.ToUInt16(channel);
                if (!Frame.ExecuteCmd(_positionCmd))
                {
                    throw new DataServiceException(this.UniqueID, string.Format("Error switching revolver multiplexer {0:X}", _positionCmd.DestAddr), this.Name);
                }

                cnt++;

                // The position read back after the command must equal the target; one mismatch
                // triggers a single reset and init, and a second mismatch throws.
                if (_positionCmd.Position != channel)
                {
                    if (cnt < 2)
                    {
                        Logger.Warning(string.Format("Error switching revolver multiplexer to position {1} ({0:X}, try {2})", _positionCmd.DestAddr, channel, cnt));

                        // retry with reinit
                        if (!Frame.ExecuteCmd(_resetCmd))
                        {
                            throw new DataServiceException(this.UniqueID, string.Format("Error resetting revolver multiplexer ({0:X})", _resetCmd.DestAddr), this.Name);
                        }

                        // The pause after reset gives the module time to come back before init;
                        // the init result is ignored and the next pass checks the position.
                        System.Threading.Thread.Sleep(2000);
                        Frame.ExecuteCmd(_initCmd);
                    }
                    else
                    {
                        throw new DataServiceException(this.UniqueID, string.Format("Error switching revolver multiplexer after reset ({0:X})", _positionCmd.DestAddr), this.Name);
                    }
                }
            } while (_positionCmd.Position != channel && cnt < 2);
        }

        /// <inheritdoc />
        public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
        {
            if (this.Frame is CenRevolverMultiplexerFrame frame)
            {
                ini.WriteIniValue(section, "CAN-address", _initCmd.DestAddr.ToString("X"));
                ini.WriteIniValue(section, "FW-version", frame.FwVersion);
                ini.WriteIniValue(section, "FW-Name", frame.FwName);
                ini.WriteIniValue(section, "FW-Date", frame.FwDate);
            }
        }

        /// <inheritdoc />
        public override uint GetDefaultChannel(CALREFEN.Common.Constants.SpectralOperationBehavior behavior)
        {
            // The defaults are built once, on the first call, and only when nothing has set
            // DefaultChannels before; the base class then picks the entry for the behaviour.
            if (DefaultChannels == null)
            {
                DefaultChannels = new Dictionary<CALREFEN.Common.Constants.SpectralOperationBehavior, uint>();
                DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.Light, 6);
                DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.DarkMeasurementBehaviour, 3);
                DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.Carrier, 5);
            }

            return base.GetDefaultChannel(behavior);
        }
    }


    [ComposableType(ComposableKind.SpectrometerMultiplexer, "Cen Combined with lamp Revolver Multiplexer")]
    public class CenSpectrometerRevolverMultiplexerA10 : CenSpectrometerRevolverMultiplexerOss
    {
        /// <summary>
        /// List of frames embedded in this <see cref="ICenFrame"/>
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFrame, new string[] { "Cen Combined LampMuxLed Frame" }, 0, 1, 1)]
        public override IComposableCollection<ICenFrame> Frames { get; set; }
    }

    [ComposableType(ComposableKind.SpectrometerMultiplexer, "Cen OSS Revolver Multiplexer")]
    public class CenSpectrometerRevolverMultiplexerOss : CenSpectrometerMultiplexerBase, IMultiplexerPosition
    {
        /// <summary>
        /// First factory default position (4 normal and first light position is fifth)
        /// </summary>
        private readonly uint _firstFactoryDefaultPosition = 5;   // 4 normal factory default

        private readonly SolvoTia.Commands.MotorOss.MotorOssInitCmd _initOssCmd = new SolvoTia.Commands.MotorOss.MotorOssInitCmd();
        private readonly SolvoTia.Commands.MotorOss.MotorOssPositionSyncCmd _positionOssSyncCmd = new SolvoTia.Commands.MotorOss.MotorOssPositionSyncCmd();
        private readonly SolvoTia.Commands.RevolverMuxOss.MotorOssPositionAsyncCmd _positionOssAsyncCmd = new SolvoTia.Commands.RevolverMuxOss.MotorOssPositionAsyncCmd();
        private readonly SolvoTia.Commands.MotorOss.MotorOssIncrementsSyncCmd _incrementsSyncOssCmd = new SolvoTia.Commands.MotorOss.MotorOssIncrementsSyncCmd();
        private readonly SolvoTia.Commands.RevolverMuxOss.MotorOssIncrementsAsyncCmd _incrementsAsyncOssCmd = new SolvoTia.Commands.RevolverMuxOss.MotorOssIncrementsAsyncCmd();
        private readonly SolvoTia.Commands.MotorOss.MotorOssTempInternCmd _tempinternOssCmd = new SolvoTia.Commands.MotorOss.MotorOssTempInternCmd();
        private readonly SolvoTia.Commands.MotorOss.MotorOssCurrentCmd _currentOssCmd = new SolvoTia.Commands.MotorOss.MotorOssCurrentCmd();
        private readonly SolvoTia.Commands.MotorOss.MotorOssControlLockCmd _controllockOssCmd = new SolvoTia.Commands.MotorOss.MotorOssControlLockCmd();
        private readonly SolvoTia.Commands.MotorOss.MotorOssDefaultPositionCmd _defaultpositionOssCmd = new SolvoTia.Commands.MotorOss.MotorOssDefaultPositionCmd();
        private readonly SolvoTia.Commands.RevolverMuxOss.MotorOssStatusCmd _motorStatusCmd = new SolvoTia.Commands.RevolverMuxOss.MotorOssStatusCmd();
        private readonly SolvoTia.Commands.LampControl.LampStateCmd _lampStateCmd = new SolvoTia.Commands.LampControl.LampStateCmd();

        private bool _positionReached;
        private bool _ignoreSwitchingTime;
        private bool _isPossibleCombiBoard;
        protected Int64 _switchingTimeoutInTicks;
        private UInt32 _bundleNo;

        #region Properties
        /// <summary>
        /// List of frames embedded in this <see cref="CenRevolverMultiplexerOssFrame"/>
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFrame, new string[] { "Cen OSS Revolver Frame" }, 0, 1, 1)]
        public virtual IComposableCollection<ICenFrame> Frames { get; set; }

        /// <summary>
        /// The frame that can be used to send data over CAN to different devices.
        /// </summary>
        public override ICenFrame Frame
        {
            get
            {
                return this.Frames.FirstOrDefault();
            }
        }

        /// <summary>
        /// Number of available channels
        /// </summary>
        [Property("channelcount", "Channel count", "Hardware Reference", "Number of channels", (uint)10, IsVisible = false)]
        public override uint MuxChannelCount { get; set; }

        /// <summary>
        /// Identify if the multiplexer is able to make a darkmeasurement with closed sub-channel
        /// </summary>
        [Property("candark", "Can dark", "Hardware Reference", "Can close a channel", false, IsVisible = true)]
        public override Boolean MuxCanDark { get; set; }

        /// <summary>
        /// Gets or sets the index of multiplexer.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        [Property("index", "Index", "Hardware Reference", "Index of multiplexer", 1u, AvailableValues = new object[] { 1u, 2u }, EditorType = CALREFEN.Common.Constants.EditorType.ComboBox)]
        public override uint Index { get; set; }

        /// <summary>
        /// Gets the serial number of the embedded hardware.
        /// </summary>
        public string SerialNo { get; private set; }

        /// <summary>
        /// Gets to hardware to be an A8.
        /// </summary>
        public Boolean IsA8 { get; private set; }

        /// <summary>
        /// Gets to hardware to be an A10 (2183-938).
        /// </summary>
        public bool IsA10 { get; private set; }

        /// <summary>
        /// Gets to hardware to be an A10c (2312-490).
        /// </summary>
        public bool IsA10c { get; private set; }



        #endregion

        /// <summary>
        /// Initialize all sub-components that have this object as parent.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();
            // LastOrDefault takes the outermost matching parent, assuming the recursive search
            // lists nearer parents first.
            var corona = this.FindParentComponentsOfTypeRecursive<Devices.CoronaProcessDevice>().LastOrDefault();
            if (corona != null && Index == 2)
            {
                // OSS2 may be combined with the white led board. In this case use A-Compensator to perform a dark/laser shutter measurement.
                // Unfortunatly the dark/shutter measurement for corona does not really use the (configured) mux but instead checks if it "hast" an A-Compensation.
                // Therefore I am using the MUX-Configuration to set the shutter flag without checking anything ...
                this.MuxCanDark = true;
            }

            // Every command addresses the board by Index, so Index (1 or 2) must be final before
            // this point; two muxes on one frame with the same Index clash in
            // AdvertiseAndCheckInternal.
            _initOssCmd.DeviceId = (byte)Index;
            _positionOssSyncCmd.DeviceId = (byte)Index;
            _positionOssAsyncCmd.DeviceId = (byte)Index;
            _incrementsSyncOssCmd.DeviceId = (byte)Index;
            _incrementsAsyncOssCmd.DeviceId = (byte)Index;
            _tempinternOssCmd.DeviceId = (byte)Index;
            _currentOssCmd.DeviceId = (byte)Index;
            _controllockOssCmd.DeviceId = (byte)Index;
            _defaultpositionOssCmd.DeviceId = (byte)Index;
            _motorStatusCmd.DeviceId = (byte)Index;
            _lampStateCmd.DeviceId = (byte)Index;

            // Starting the deadline at now means a check before any switch counts as already timed
            // out.
            _switchingTimeoutInTicks = CalrefenDateTime.UtcNow.Ticks;
            _positionReached = false;
            MarkPositionAsUndefined();
            _isPossibleCombiBoard = false;
        }

        /// <summary>
        /// Initialize this object after all sub-components have been initialized.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this object can be marked as fully initialized, <c>false</c> otherwise.
        /// </returns>
        public override bool PostSubcomponentsInit()
        {
            if (!base.PostSubcomponentsInit())
            {
                return false;
            }

            // The SAP number selects the hardware flags; each is an exact ordinal match, so any
            // other number leaves all three false. IsA8 must be set before FindZeroIncrement,
            // which depends on it.
            string sapNumber = this.ReadSapNo();
            this.IsA8 = sapNumber.CompareTo("2206-975") == 0; // micro
            this.IsA10 = sapNumber.CompareTo("2183-938") == 0; // typ1
            this.IsA10c = sapNumber.CompareTo("2312-490") == 0;
            // The bundle version must also be read before FindZeroIncrement, which sends the init
            // twice on A8 below bundle 105.
            _bundleNo = _descriptorAndDevicePropertyHandling.ReadFirmwareBundleVersion();

            this.SerialNo = this.ReadSerialNo();

            // Search possible combi-board (has RevolverMux-OSS and LampMux on the same address (but different frame)
            _isPossibleCombiBoard = ((IComposable)this.Frame).ParentComponents.Any(parent => (parent.Value) is ISpectralContinuousLampControl);

            // A failed zero search leaves the object uninitialised and throws, unlike the plain
            // revolver, which only logs a failed init.
            if (!this.FindZeroIncrement())
            {
                throw new NotInitializedException(this.UniqueID, "Error initializing revolver multiplexer (power supply available ?)", this.Name, "CALREFEN-0001");
            }

            IsInitialized = true;
            return true;
        }

        /// <summary>
        /// Switch the physical mux (when needed).
        /// </summary>
        /// <param name="channel">Target channel</param>
        protected override void Switch(uint channel)
        {
            uint multiplexerState = this.MultiplexerState;

            // Already at the target and stable means the mirror is not moved at all, so no drive
            // command can time out; the switching state is still settled by CheckSwitchingState.
            _positionReached = (multiplexerState == channel) && (_runtimeState == SpectralMultiplexerRuntimeState.Stable);
            // When nothing was moved, CheckSwitchingState marks the position stable at once
            // instead of waiting out SwitchDelayMs after arrival.
            _ignoreSwitchingTime = _positionReached;
            if (_positionReached)
            {
                // Already on position. No need for further action!
                // This approach ensures that the mirror is not moved or even a timeout could occur! The switching state is also checked and possibly fixed!
                return;
            }

            DriveToPositionSync(channel);
            // The timeout deadline is the sync command's timeout in ticks: a tick is 100 ns, so 1
            // ms is 10000 ticks; a 2000 ms timeout gives 20,000,000 ticks past now.
            _switchingTimeoutInTicks = CalrefenDateTime.UtcNow.Ticks + (_positionOssSyncCmd.TimeoutMs * 10000);
        }

        protected override void CheckSwitchingState()
        {
            // Polls the hardware only until the first report of arrival; after that the settle
            // timer runs and the flag stops further status queries.
            if (!_positionReached && this.PositionReached())
            {
                // The settle end is SwitchDelayMs after arrival, in ticks; for example, 200 ms
                // adds 2,000,000 ticks.
                _switchingEndTimeInTicks = CalrefenDateTime.UtcNow.Ticks + (SwitchDelayMs * 10000);
                _positionReached = true;
            }

            if (_positionReached)
            {
                // wait some time after we reached position to avoid miss-readings
                if (_ignoreSwitchingTime || CalrefenDateTime.UtcNow.Ticks >= _switchingEndTimeInTicks)
                {
                    // An Unknown runtime state is never promoted to stable here, even after the
                    // settle time.
                    if (_runtimeState != SpectralMultiplexerRuntimeState.Unknown)
                    {
                        this.MarkPositionAsStable(_switchingMultiplexerState);
                    }
                }
            }
            else if (_runtimeState == SpectralMultiplexerRuntimeState.Switching)
            {
                // see if we have a timeout
                if (CalrefenDateTime.UtcNow.Ticks >= _switchingTimeoutInTicks)
                {
                    throw new DataServiceException(this.UniqueID, "Position not reached", this.Name);
                }
            }
        }

        /// <inheritdoc />
        public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
        {
            if (this.Frame is CenRevolverMultiplexerOssFrame frame)
            {
                try
                {
                    ini.WriteIniValue(section, "CAN-address", _initOssCmd.DestAddr.ToString("X"));
                    ini.WriteIniValue(section, "BoardSerial", this.SerialNo);
                    ini.WriteIniValue(section, "Index", this.Index.ToString());
                    ini.WriteIniValue(section, "FW-version", frame.FwVersion);
                    ini.WriteIniValue(section, "FW-Name", frame.FwName);
                    ini.WriteIniValue(section, "FW-Date", frame.FwDate);

                    ini.WriteIniValue(section, "SAP number", this.ReadSapNo());
                    // Slots 0 to 9 are read raw, factory slots included; one failing read stops
                    // the loop, and the catch below drops every entry after it.
                    for (uint nPosition = 0; nPosition < 10; nPosition++)
                    {
                        int nIncrement = this.GetIncrementsForPosition(nPosition, false);
                        ini.WriteIniValue(section, string.Format("Position {0} Motor {1}", nPosition, Index), nIncrement.ToString());
                    }
                }
                catch (Exception)
                {
                    // ignore!
                }
            }
        }

        /// <summary>
        /// Checks if the mirror is still movingg or already reached its position
        /// </summary>
        /// <returns>True if position has been reached</returns>
        protected bool PositionReached()
        {
            _motorStatusCmd.MaxRetryCount = 3;
            if (!Frame.ExecuteCmd(_motorStatusCmd))
            {
                // A nonzero status means the board answered with an error; zero means no answer
                // came in time.
                if (_motorStatusCmd.Status != 0)
                {
                    throw new DataServiceException(this.UniqueID, string.Format("Error get position reached information ({0:X}): 0x{1:X} ({2})",
                        _motorStatusCmd.DestAddr, _motorStatusCmd.Status, _motorStatusCmd.StatusAsEnum), this.Name);
                }

                throw new DataServiceException(this.UniqueID, string.Format("Error get position reached information ({0:X}). Timeout: {1} ms",
                    _motorStatusCmd.DestAddr, _motorStatusCmd.TimeoutMs), this.Name);
            }

            // A MotorStatus of 1 means arrival; any other value is taken as still moving.
            bool reached = _motorStatusCmd.MotorStatus == 1;
            if (!reached)
            {
                // give the mirror some time to move ...
                System.Threading.Thread.Sleep(50);
            }
            return reached;
        }

        /// <summary>
        /// Moves the mirror synchrone to a predefined position
        /// </summary>
        /// <param name="position">The position.</param>
        public void DriveToPositionSync(uint position)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            _positionOssSyncCmd.IsSetCmd = true;
            _positionOssSyncCmd.Position = Convert.ToByte(position);
            if (!Frame.ExecuteCmd(_positionOssSyncCmd))
            {
                if (_positionOssSyncCmd.Status != 0)
                {
                    throw new DataServiceException(this.UniqueID, string.Format("Error DriveToPositionSync {0:X}, Error: 0x{1:X} ({2})", _positionOssSyncCmd.DestAddr,
                        _positionOssSyncCmd.Status, _positionOssSyncCmd.StatusAsEnum), this.Name);
                }

                throw new DataServiceException(this.UniqueID, string.Format("Error DriveToPositionSync {0:X}, Timeout: {1} ms", _positionOssSyncCmd.DestAddr, _positionOssSyncCmd.TimeoutMs), this.Name);
            }

            // The elapsed time is measured but not used.
            long elapsed = sw.ElapsedMilliseconds;

            // The sync command returns only after the move, so the position is marked stable
            // straight away with no settle delay.
            this.MarkPositionAsStable(position);
            _positionReached = true;
        }

        /// <summary>
        /// Driving to position asynchronously.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <exception cref="DataServiceException">
        /// </exception>
        public void DriveToPositionAsync(uint position)
        {
            _positionOssAsyncCmd.IsSetCmd = true;
            _positionOssAsyncCmd.Position = Convert.ToByte(position);
            if (!Frame.ExecuteCmd(_positionOssAsyncCmd))
            {
                throw new DataServiceException(this.UniqueID, string.Format("Error DriveToPositionAsync {0:X}", _positionOssAsyncCmd.DestAddr), this.Name);
            }

            // give microprocessor some time to create busy-flag
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Gets the position as a call to the synchronous method.
        /// </summary>
        /// <returns>The actual position</returns>
        public uint GetCurrentPosition()
        {
            _positionOssSyncCmd.IsSetCmd = false;
            if (!Frame.ExecuteCmd(_positionOssSyncCmd))
            {
                throw new DataServiceException(this.UniqueID, string.Format("Error GetCurrentPosition {0:X}", _positionOssSyncCmd.DestAddr), this.Name);
            }

            return _positionOssSyncCmd.Position;
        }

        /// <summary>
        /// Driving to a predefined increment synchron.
        /// </summary>
        /// <param name="increment">The increment.</param>
        public void DriveToIncrementSync(int increment)
        {
            _incrementsSyncOssCmd.IsSetCmd = true;
            _incrementsSyncOssCmd.Increments = increment;
            if (!Frame.ExecuteCmd(_incrementsSyncOssCmd))
            {
                throw new DataServiceException(this.UniqueID, string.Format("Error DriveToIncrementSync {0:X}", _incrementsSyncOssCmd.DestAddr), this.Name);
            }
        }

        /// <summary>
        /// Drvies to increment asynchron.
        /// </summary>
        /// <param name="increment">The increment.</param>
        /// <exception cref="DataServiceException">
        /// </exception>
        public void DriveToIncrementAsync(int increment)
        {
            _incrementsAsyncOssCmd.IsSetCmd = true;
            _incrementsAsyncOssCmd.Increments = increment;
            if (!Frame.ExecuteCmd(_incrementsAsyncOssCmd))
            {
                throw new DataServiceException(this.UniqueID, string.Format("Error DriveToIncrementAsync {0:X}", _incrementsAsyncOssCmd.DestAddr), this.Name);
            }
        }

        /// <summary>
        /// Gets the Current increment as a call of the syncronous method.
        /// </summary>
        /// <returns>Actual increment</returns>
        public int GetCurrentIncrement()
        {
            _incrementsSyncOssCmd.IsSetCmd = false;
            if (!Frame.ExecuteCmd(_incrementsSyncOssCmd))
            {
                throw new DataServiceException(this.UniqueID, string.Format("Error GetCurrentIncrement {0:X}", _incrementsSyncOssCmd.DestAddr), this.Name);
            }

            return _incrementsSyncOssCmd.Increments;
        }

        /// <summary>
        /// Gets the Increments for position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="factoryDefault">if set to <c>true</c> use factory defaults.</param>
        /// <returns>Returns increments for the positioning</returns>
        /// <exception cref="ArgumentOutOfRangeException">position</exception>
        public int GetIncrementsForPosition(uint position, bool factoryDefault)
        {
            // Factory defaults live in the slots from 5 up, so only positions 0 to 4 are allowed;
            // factory position 2 reads slot 7.
            if (factoryDefault && position >= _firstFactoryDefaultPosition)
            {
                throw new ArgumentOutOfRangeException("position");
            }

            if (factoryDefault)
            {
                position += _firstFactoryDefaultPosition;
            }

            // Convert.ToByte throws OverflowException for a position above 255.
            _defaultpositionOssCmd.Position = Convert.ToByte(position);
            _defaultpositionOssCmd.IsSetCmd = false;
            if (!Frame.ExecuteCmd(_defaultpositionOssCmd))
            {
                if (_defaultpositionOssCmd.Status != 0)
                {
                    throw new DataServiceException(string.Format("Error GetIncrementsForPosition {0:X}. Error: 0x{1:X} ({2})", _defaultpositionOssCmd.DestAddr,
                        _defaultpositionOssCmd.Status, _defaultpositionOssCmd.StatusAsEnum));
                }

                throw new DataServiceException(string.Format("Error GetIncrementsForPosition {0:X}. Timeout: {1} ms", _defaultpositionOssCmd.DestAddr,
                    _defaultpositionOssCmd.TimeoutMs));
            }

            return _defaultpositionOssCmd.Increments;
        }

        /// <summary>
        /// Saves the increments for position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="increment">The increment.</param>
        /// <param name="persist">if set to <c>true</c> [persist].</param>
        /// <param name="factoryDefault">if set to <c>true</c> [factory default].</param>
        /// <exception cref="ArgumentOutOfRangeException">position</exception>
        public void SaveIncrementsForPosition(uint position, int increment, bool persist, bool factoryDefault)
        {
            // Same slot mapping as GetIncrementsForPosition: factory position 0 to 4 is written to
            // slot 5 to 9.
            if (factoryDefault && position >= _firstFactoryDefaultPosition)
            {
                throw new ArgumentOutOfRangeException("position");
            }

            if (factoryDefault)
            {
                position += _firstFactoryDefaultPosition;
            }

            _defaultpositionOssCmd.Position = Convert.ToByte(position);
            _defaultpositionOssCmd.Increments = increment;
            _defaultpositionOssCmd.IsSetCmd = true;
            if (!Frame.ExecuteCmd(_defaultpositionOssCmd))
            {
                throw new DataServiceException(this.UniqueID, string.Format("Error SaveIncrementsForPosition {0:X}", _defaultpositionOssCmd.DestAddr), this.Name);
            }

            // Persisting reinitialises with Mode 0x00; the increments are set on the board in
            // either case.
            if (persist)
            {
                _initOssCmd.Mode = 0x00;
                if (!Frame.ExecuteCmd(_initOssCmd))
                {
                    throw new NotInitializedException(this.UniqueID, string.Format("Error Reinit after SaveIncrementsForPosition {0:X}", _initOssCmd.DestAddr), this.Name);
                }
            }
        }

        /// <summary>
        /// Sets the state of the communication lock for the mirror id to<br/>
        /// .
        /// </summary>
        /// <param name="on">if set to <c>true</c> [on].</param>
        public void SetLockState(bool on)
        {
            _controllockOssCmd.IsSetCmd = true;
            _controllockOssCmd.Automatic = (byte)(on ? 1 : 0);

            if (!Frame.ExecuteCmd(_controllockOssCmd))
            {
                throw new DataServiceException(this.UniqueID, string.Format("Error SetLockState {0:X}", _controllockOssCmd.DestAddr), this.Name);
            }
        }

        /// <summary>
        /// Gets the current state of the communication lock.
        /// </summary>
        /// <returns>State of the communication lock. Lock or not</returns>
        public bool GetCurrentLockState()
        {
            _controllockOssCmd.IsSetCmd = false;

            if (!Frame.ExecuteCmd(_controllockOssCmd))
            {
                throw new DataServiceException(this.UniqueID, string.Format("Error GetCurrentLockState {0:X}", _controllockOssCmd.DestAddr), this.Name);
            }

            return _controllockOssCmd.Automatic != 0;
        }

        /// <summary>
        /// Gets the max increment.
        /// </summary>
        /// <returns>The max. increment value</returns>
        public int GetMaxIncrement()
        {
            // Zero or a negative value from the descriptor counts as a read failure.
            int max = _descriptorAndDevicePropertyHandling.ReadMaxIncrement();
            if (max > 0)
            {
                return max;
            }

            throw new DataServiceException(this.UniqueID, string.Format("Error GetMaxIncrement {0:X}", _descriptorAndDevicePropertyHandling.DestAddressCan), this.Name);
        }

        /// <summary>
        /// Finds the initial position of the mirror.
        /// </summary>
        /// <returns>
        /// Boolean that shows success
        /// </returns>
        public bool FindZeroIncrement()
        {
            if (CalrefenTestContext.Instance.FailFindZeroIncrement)
            {
                return false;
            }

            // Lamps must be off during findZeroIncrement revolver multiplexers are combined with white led
            _lampStateCmd.State = 0; // 0 = all lamps off, bit 0 = lamp 1, bit 1 = lamp 2
            _lampStateCmd.IsSetCmd = false;
            _lampStateCmd.MaxRetryCount = 1;
            // The lamp state is read only on a possible combi-board; && skips the command
            // otherwise, so lampStateRead stays false and the lamp is never touched later. The
            // value 0 set above is replaced when the read succeeds.
            bool lampStateRead = _isPossibleCombiBoard && this.Frame.ExecuteCmd(_lampStateCmd);
            byte lampState = _lampStateCmd.State;
            bool lampWasOn = lampStateRead && lampState != 0;
            if (lampWasOn)
            {
                _lampStateCmd.State = 0;
                _lampStateCmd.IsSetCmd = true;
                this.Frame.ExecuteCmd(_lampStateCmd);
            }


            // Mode 0x01 is the init used for zero search; SaveIncrementsForPosition sends the same
            // command with Mode 0x00.
            _initOssCmd.Mode = 0x01;
            this._initOssCmd.MaxRetryCount = 1;
            bool result = this.Frame.ExecuteCmd(_initOssCmd);

            // On A8 hardware with a firmware bundle below 105 the init is sent a second time after
            // a first success, and only the second result counts.
            if (result && IsA8 && _bundleNo < 105)
            {
                // INIT is sometimes not good enough (first step is to far to the wall which causes an I^2C error)
                // Do the INIT once again
                result = this.Frame.ExecuteCmd(_initOssCmd);
            }

            // The lamp is switched back only when the read succeeded and reported a lamp on
            // (nonzero); the set command writes the state read before.
            if (lampWasOn)
            {
                // was on earlier (when 'lampStateRead' was successful
                _lampStateCmd.State = lampState;
                _lampStateCmd.IsSetCmd = true;
                this.Frame.ExecuteCmd(_lampStateCmd); // command needs no timeout; fire and for get
            }

            return result;
        }

        /// <inheritdoc />
        public override uint GetDefaultChannel(CALREFEN.Common.Constants.SpectralOperationBehavior behavior)
        {
            if (DefaultChannels == null)
            {
                DefaultChannels = new Dictionary<CALREFEN.Common.Constants.SpectralOperationBehavior, uint>();
                DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.Light, 6);
                DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.DarkMeasurementBehaviour, 3);
                DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.Carrier, 5);
            }

            return base.GetDefaultChannel(behavior);
        }

        /// <inheritdoc />
        /// <exception cref="DuplicateObjectException">Duplicate OSS revolver multiplexer(base class) with IP/node address='{1}' detected on device '{2}'</exception>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            if (!(composable is CenSpectrometerRevolverMultiplexerOss revolverMux))
            {
                return;
            }

            // Instances on different frames never clash, whatever their Index.
            if (this.Frame != revolverMux.Frame)
            {
                // parent frames differ. thus no conflict (obviously different instances)
                return;
            }

            // A clash needs the same frame and the same Index, with both parent devices enabled; a
            // disabled duplicate is tolerated.
            var clash = this.Index == revolverMux.Index && this.IsParentDeviceEnabled() && composable.IsParentDeviceEnabled();
            if (clash)
            {
                throw new DuplicateObjectException(this.UniqueID, composable.UniqueID, "OSS revolver multiplexer", this.Name, composable.Name);
            }
        }
    }
}
