namespace CALREFEN.Driver.Positioning
{
    using CALREFEN.Common;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Composables;
    using CALREFEN.Driver.Data.Positioning;
    using CALREFEN.Driver.Data.PositioningSystem;
    using CALREFEN.Math;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;

    /// <summary>
    /// Provides the base logic for an axis.
    /// </summary>
    public abstract class AxisBase : InitializableComposableBase, IAxis, IManualAxisOperation, IAutomaticAxisOperation, IAxisReferencing
    {
        /// <summary>
        /// Serialises moves and referencing so one cannot start while the other runs.
        /// </summary>
        private object MoveSyncRoot = new object();

        private AxisStateMachine _stateMachine;

        /// <summary>
        /// Initializes a new instance of the <see cref="AxisBase"/> class.
        /// </summary>
        protected AxisBase()
        {
            // Both timeouts are 60000, which reads as 60 s if the unit is milliseconds.
            this.ReferencingTimeout = 60000;
            this.PositioningTimeout = 60000;

            // These defaults match the Property attribute defaults below.
            this.DefaultAcceleration = 1000;
            this.DefaultDeceleration = 1000;
            this.DefaultVelocity = 500;

            this.Unit = LengthUnit.Millimeter;
            this._stateMachine = new AxisStateMachine();
        }

        /// <summary>
        /// Its return value is ignored; PostSubcomponentsInit moves to Initialized either way.
        /// </summary>
        internal abstract bool InitInternal();

        internal abstract bool DeInitInternal();

        internal abstract bool ReferenceInternal();

        internal abstract void MoveToPositionInternal(PositioningTask positioningTask);

        internal abstract void ExecuteInternal();

        internal abstract void StopInternal();

        /// <summary>
        /// Gets a value indicating whether the axis can be controlled.
        /// </summary>
        public abstract bool IsControllable { get; }

        /// <inheritdoc/>
        public virtual int ReferencingTimeout
        {
            get;
            set;
        }

        /// <inheritdoc/>
        public virtual int AxisIndex
        {
            get;
            set;
        }

        /// <inheritdoc/>
        public virtual AxisState State
        {
            get
            {
                return _stateMachine.State;
            }
        }

        /// <inheritdoc/>
        public virtual Pattern Pattern { get; protected set; }

        /// <inheritdoc/>
        public virtual int PositioningTimeout
        {
            get;
            set;
        }

        /// <inheritdoc/>
        [Property("Flip", "Flip", "General", "Defines if the axis is flipped", false)]
        public virtual bool Flip
        {
            get;
            set;
        }

        /// <inheritdoc/>
        public virtual bool IsReferenced
        {
            get
            {
                // Relies on the numeric order of AxisState; every state valued at or above
                // Ready counts as referenced.
                return (int)State >= (int)AxisState.Ready;
            }
        }

        /// <inheritdoc/>
        public PositioningSystemError ErrorCode { get; protected set; }

        /// <inheritdoc/>
        public string ErrorMessage { get; protected set; }

        /// <inheritdoc/>
        public virtual LengthUnit Unit
        {
            get;
            set;
        }

        /// <inheritdoc/>
        public double CurrentPosition { get; protected set; }

        /// <inheritdoc/>
        public virtual double Length
        {
            get;
            set;
        }

        /// <inheritdoc/>
        public virtual double Offset
        {
            get;
            set;
        }

        /// <inheritdoc/>
        [Property("PositionReachedWindow", "Position Reached Window", "General", "Defines the width of the matching-window around the desired target position", 0d)]
        public virtual double PositionReachedWindow
        {
            get;
            set;
        }

        /// <inheritdoc/>
        [Property("DefaultVelocity", "Default Velocity", "General", "Sets the default velocity of the axis", 500d)]
        public virtual double DefaultVelocity
        {
            get;
            set;
        }

        /// <inheritdoc/>
        public virtual double MinimumVelocity { get; protected set; }

        /// <inheritdoc/>
        public virtual double MaximumVelocity { get; protected set; }

        /// <inheritdoc/>
        [Property("DefaultAcceleration", "Default Acceleration", "General", "Sets the default acceleration of the axis", 1000d)]
        public virtual double DefaultAcceleration
        {
            get;
            set;
        }

        /// <inheritdoc/>
        public virtual double MinimumAcceleration { get; protected set; }

        /// <inheritdoc/>
        public virtual double MaximumAcceleration { get; protected set; }

        /// <inheritdoc/>
        [Property("DefaultDeceleration", "Default Deceleration", "General", "Sets the default deceleration of the axis", 1000d)]
        public virtual double DefaultDeceleration
        {
            get;
            set;
        }

        /// <inheritdoc/>
        public virtual double MinimumDeceleration { get; protected set; }

        /// <inheritdoc/>
        public virtual double MaximumDeceleration { get; protected set; }

        /// <inheritdoc/>
        public override void PreSubcomponentsInit()
        {
        }

        /// <inheritdoc/>
        public override bool PostSubcomponentsInit()
        {
            // SetState throws if the current state has no link to Initialized. The state is set
            // first: worker threads that InitInternal starts run only while it is not NotInitialized.
            this.SetState(AxisState.Initialized);
            this.InitInternal();

            return true;
        }

        /// <inheritdoc/>
        public override void PreSubcomponentsDeInit()
        {
            // The state is lowered before the hardware is de-initialised, so moves are refused
            // meanwhile; from Moving this throws, as no such link exists.
            this.SetState(AxisState.NotInitialized);
            this.DeInitInternal();
        }

        /// <inheritdoc/>
        public void MoveToPosition(double position)
        {
            // Uses the Default values; they must lie within the Minimum and Maximum limits, which
            // default to 0, or the move is refused with an Error event.
            this.MoveToPosition(position, this.DefaultAcceleration, this.DefaultDeceleration, this.DefaultVelocity);
        }

        /// <inheritdoc/>
        public void MoveToPosition(double position, double acceleration, double deceleration, double velocity)
        {
            // The checks and the start of the move happen under one lock, so two callers cannot
            // both pass the Moving check.
            lock (this.MoveSyncRoot)
            {
                if (!this.CheckBasicMovePreConditions(position, acceleration, deceleration, velocity))
                {
                    return;
                }

                this.MoveToPositionInternal(new PositioningTask(position, velocity, acceleration, deceleration));
            }
        }

        /// <inheritdoc/>
        public virtual bool SetPattern(Pattern pattern)
        {
            // Cleared first so a rejected pattern never leaves the previous one active.
            this.Pattern = null;
            if (!PatternValidator.Validate(pattern, this))
            {
                this.OnError(
                    new AxisErrorEventArgs(
                        PositioningSystemError.PatternAxisMismatch,
                        PositioningSystemErrors.GetMessageFromErrorCode(
                            PositioningSystemError.PatternAxisMismatch),
                        null));
                return false;
            }

            this.Pattern = pattern;
            return true;
        }

        /// <inheritdoc/>
        public void Execute()
        {
            // Without a valid pattern only the Error event is raised; nothing throws.
            if (this.Pattern == null)
            {
                this.OnError(new AxisErrorEventArgs(PositioningSystemError.NoPatternSet, PositioningSystemErrors.GetMessageFromErrorCode(PositioningSystemError.NoPatternSet), null));
                return;
            }

            this.ExecuteInternal();
        }

        /// <inheritdoc/>
        public void Stop()
        {
            // Not under the move lock, so a stop can interrupt a running move or referencing.
            this.StopInternal();
        }

        /// <inheritdoc/>
        public void Reference()
        {
            // Referencing is refused once the axis is Ready, Moving or Faulted.
            if (State != AxisState.NotInitialized && State != AxisState.Initialized)
            {
                this.OnError(new AxisErrorEventArgs(PositioningSystemError.ReferencingError, "The axis is in a state in which it cannot be referenced.", null));
                return;
            }

            lock (this.MoveSyncRoot)
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                bool result = this.ReferenceInternal();

                // Ready is set only when ReferenceInternal succeeds; a failed referencing leaves the
                // axis unreferenced and shows in the event result.
                if (result)
                {
                    this.SetState(AxisState.Ready);
                }

                stopwatch.Stop();

                // Raised inside the lock, so handlers that start a move on this axis on another
                // thread wait until they return.
                this.OnReferencingFinished(new ReferencingEventArgs(this.CurrentPosition, result, stopwatch.Elapsed));
            }
        }

        /// <summary>
        /// Sets the state of the axis.
        /// </summary>
        /// <param name="state">The new state.</param>
        /// <returns>True, if succeeded.</returns>
        protected bool SetState(AxisState state)
        {
            // Throws on any transition the state machine does not allow.
            if (!this._stateMachine.CanChangeTo(state))
            {
                throw new Exception();
            }

            this._stateMachine.ChangeTo(state);
            return true;
        }

        /// <summary>
        /// Determines the current direction the axis is moving.
        /// </summary>
        /// <param name="currentPosition">The current position.</param>
        /// <param name="targetPosition">The target position.</param>
        protected static MovementDirection DetermineMovementDirection(double currentPosition, double targetPosition)
        {
            // Equal positions give None, so no direction is reported for a zero-length move.
            if (currentPosition > targetPosition)
            {
                return MovementDirection.Decreasing;
            }

            if (currentPosition < targetPosition)
            {
                return MovementDirection.Increasing;
            }

            return MovementDirection.None;
        }

        #region Axis and Pattern Events ------------------------------------------------------------------------------

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <inheritdoc/>
        public event PositioningTaskFinishedEventHandler PositioningTaskFinished;

        /// <summary>
        /// Raises the <see cref="PositioningTaskFinished"/> event.
        /// </summary>
        /// <param name="args">The <see cref="PositioningTaskFinishedEventArgs"/> object containig event arguments.</param>
        protected void OnPositioningTaskFinished(PositioningTaskFinishedEventArgs args)
        {
            var handler = PositioningTaskFinished;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <inheritdoc/>
        public event CurrentPositionChangedEventHandler CurrentPositionChanged;

        /// <summary>
        /// Raises the <see cref="CurrentPositionChanged"/> event.
        /// </summary>
        /// <param name="position">The new current position.</param>
        protected void OnCurrentPositionChanged(double position)
        {
            var handler = this.CurrentPositionChanged;
            if (handler != null)
            {
                handler(this, position);
            }
        }

        /// <inheritdoc/>
        public event MeasurementPositionReachedEventHandler MeasurementPositionReached;

        /// <summary>
        /// Raises the <see cref="MeasurementPositionReached"/> event.
        /// </summary>
        /// <param name="args">The <see cref="MeasurementPositionReachEventArgs"/> object containig event arguments.</param>
        protected void OnMeasurementPositionReached(MeasurementPositionReachEventArgs args)
        {
            var handler = this.MeasurementPositionReached;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <inheritdoc/>
        public event ReferencingFinishedEventHandler ReferencingFinished;

        /// <summary>
        /// Raises the <see cref="ReferencingFinished"/> event.
        /// </summary>
        /// <param name="args">The <see cref="ReferencingEventArgs"/> object containig event arguments.</param>
        protected void OnReferencingFinished(ReferencingEventArgs args)
        {
            var handler = this.ReferencingFinished;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <inheritdoc/>
        public event AxisErrorEventHandler Error;

        /// <summary>
        /// Raises the <see cref="Error"/> event.
        /// </summary>
        /// <param name="args">The <see cref="AxisErrorEventArgs"/> object containig event arguments.</param>
        protected void OnError(AxisErrorEventArgs args)
        {
            // ErrorCode and ErrorMessage are stored before handlers run, so handlers can read them
            // from the axis.
            this.ErrorCode = args.ErrorCode;
            this.ErrorMessage = args.ErrorMessage;

            var handler = this.Error;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <inheritdoc/>
        public event AxisWarningEventHandler Warning;

        /// <summary>
        /// Raises the <see cref="Warning"/> event.
        /// </summary>
        /// <param name="args">The <see cref="AxisWarningEventArgs"/> object containig event arguments.</param>
        protected void OnWarning(AxisWarningEventArgs args)
        {
            var handler = this.Warning;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <inheritdoc/>
        public event PatternFinishedEventHandler PatternFinished;

        /// <summary>
        /// Raises the <see cref="PatternFinished"/> event.
        /// </summary>
        /// <param name="args">The <see cref="PatternFinishedEventArgs"/> object containig event arguments.</param>
        protected void OnPatternFinished(PatternFinishedEventArgs args)
        {
            var handler = this.PatternFinished;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <inheritdoc/>
        public event MoveFinishedEventHandler MoveFinished;

        /// <summary>
        /// Raises the <see cref="MoveFinished"/> event.
        /// </summary>
        /// <param name="args">The <see cref="MoveFinishedEventArgs"/> object containig event arguments.</param>
        protected void OnMoveFinished(MoveFinishedEventArgs args)
        {
            var handler = MoveFinished;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion

        #region Move Validation --------------------------------------------------------------------------------------
        /// <summary>
        /// Order matters: the first failing check raises its error and the rest are skipped.
        /// </summary>
        private bool CheckBasicMovePreConditions(double position, double acceleration, double decceleration, double velocity)
        {
            if (!this.CheckIsReferenced())
            {
                return false;
            }

            if (!this.CheckLimits(position))
            {
                return false;
            }

            if (!this.CheckPositioningTaskFinished())
            {
                return false;
            }

            if (!this.CheckAxisCapabilities(acceleration, decceleration, velocity))
            {
                this.OnError(new AxisErrorEventArgs(PositioningSystemError.SoftwareLimitError, "The acceleration, deceleration or velocity is outside the limits of the axis.", null));
                return false;
            }

            return true;
        }

        private bool CheckIsReferenced()
        {
            if (!this.IsReferenced)
            {
                this.OnError(new AxisErrorEventArgs(PositioningSystemError.ReferencingError, PositioningSystemErrors.GetMessageFromErrorCode(PositioningSystemError.ReferencingError), null));
                return false;
            }

            return true;
        }

        private bool CheckLimits(double position)
        {
            // Valid positions are 0 to Length inclusive; with Length left at 0 only position 0
            // passes.
            if (position > this.Length || position < 0)
            {
                this.OnError(new AxisErrorEventArgs(PositioningSystemError.SoftwareLimitError, PositioningSystemErrors.GetMessageFromErrorCode(PositioningSystemError.SoftwareLimitError), null));
                return false;
            }

            return true;
        }

        private bool CheckPositioningTaskFinished()
        {
            if (this.State == AxisState.Moving)
            {
                this.OnError(new AxisErrorEventArgs(PositioningSystemError.MoveNotFinished, PositioningSystemErrors.GetMessageFromErrorCode(PositioningSystemError.MoveNotFinished), null));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the other checks this raises no Error event itself; its caller raises it, so an
        /// out-of-range move is not rejected without notice.
        /// </summary>
        private bool CheckAxisCapabilities(double acceleration, double deceleration, double velocity)
        {
            if (acceleration > this.MaximumAcceleration || acceleration < this.MinimumAcceleration)
            {
                return false;
            }

            if (deceleration > this.MaximumDeceleration || deceleration < this.MinimumDeceleration)
            {
                return false;
            }

            if (velocity > this.MaximumVelocity || velocity < this.MinimumVelocity)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
